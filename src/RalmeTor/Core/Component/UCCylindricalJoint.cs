/*
 * Bridges an XdeCylindricalJoint behaviour to the client cylindrical joint, which pairs one
 * rotation about an axis with one translation along it. ConfigureInternal writes geometry,
 * damping, friction, start state and limits into the client component. Runtime calls read or set
 * the joint's (angle, position) pair. Angles are in degrees on the Unity side and in radians on
 * the client, so each angle passes through Deg2Rad or Rad2Deg here. Outside play mode,
 * CreateInNoPlayModeAsync must run before ConfigureInNoPlayMode.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    class UCCylindricalJoint : UnityComponent<xde.client.core.CylindricalJoint, XdeCylindricalJoint>, IJointComponent
    {
        public override void Configure()
        {
            ConfigureInternal(true);
        }

        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // Without a configuration transform, the axis is used as is and the center is scaled
            // per component by the parent's lossy scale: center (1,2,0) with scale (2,2,2) becomes
            // (2,4,0).
            if (m_behaviour.configurationTransform == null)
            {
                m_icc.p_axis = m_behaviour.axis;
                if (m_behaviour.parentBody != null)
                {
                    m_icc.p_center = UnityEngine.Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_behaviour.center);
                }
                else
                {
                    m_icc.p_center = m_behaviour.center;
                }

            }
            else
            {
                // Here axis and center are given in the configuration transform's local space and
                // are moved to world space.
                var axis = m_behaviour.configurationTransform.TransformDirection(m_behaviour.axis);
                var center = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center);

                // With a parent body, the center goes into the parent's local space and is
                // rescaled by its lossy scale, and the axis is rotated by the inverse parent
                // rotation. Without a parent, world values are used.
                if (m_behaviour.parentBody != null)
                {
                    m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(center);
                    m_icc.p_center = UnityEngine.Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                    m_icc.p_axis = UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axis;
                }
                else
                {
                    m_icc.p_axis = axis;
                    m_icc.p_center = center;
                }
            }
            m_icc.p_use_damping = m_behaviour.useDamping;
            // These Vector2 pairs hold (rotation, translation) in that order.
            m_icc.p_damping = new Vector2(m_behaviour.rotationDamping,
                m_behaviour.translationDamping);
            m_icc.p_use_friction = m_behaviour.useDryFriction;
            m_icc.p_dry_friction_limit = new Vector2(m_behaviour.rotationDryFriction,
                m_behaviour.translationDryFriction);
            // Angles, angular velocity and hinge limits are converted from degrees to radians.
            // Positions, translational velocity and prismatic limits are passed unchanged.
            m_icc.p_reference_angle = Mathf.Deg2Rad * m_behaviour.referenceAngle;
            m_icc.p_reference_position = m_behaviour.referencePosition;
            m_icc.p_initial_angle = Mathf.Deg2Rad * m_behaviour.initialAngle;
            m_icc.p_initial_position = m_behaviour.initialPosition;
            m_icc.p_initial_rot_velocity = Mathf.Deg2Rad * m_behaviour.initialRotVelocity;
            m_icc.p_initial_trans_velocity = m_behaviour.initialTransVelocity;
            m_icc.p_limitsH.use_min_limit = m_behaviour.useMinHinge;
            m_icc.p_limitsH.min_limit = Mathf.Deg2Rad * m_behaviour.minValueHinge;
            m_icc.p_limitsH.use_max_limit = m_behaviour.useMaxHinge;
            m_icc.p_limitsH.max_limit = Mathf.Deg2Rad * m_behaviour.maxValueHinge;
            m_icc.p_limitsP.use_min_limit = m_behaviour.useMinPrismatic;
            m_icc.p_limitsP.min_limit = m_behaviour.minValuePrismatic;
            m_icc.p_limitsP.use_max_limit = m_behaviour.useMaxPrismatic;
            m_icc.p_limitsP.max_limit = m_behaviour.maxValuePrismatic;
        }

        /// <summary>
        /// Only x, the angle, is converted back to degrees: a client value of (π/2, 0.3) returns
        /// (90, 0.3).
        /// </summary>
        public async Task<Vector2> GetPosition()
        {
            if (m_icc == null)
            {
                return Vector2.zero;
            }

            var v = await m_icc.call_getPositionAsync();
            v.x *= Mathf.Rad2Deg;
            return v;
        }

        public async Task SetPosition(Vector2 value)
        {
            if (m_icc == null)
            {
                return;
            }

            // (180, 0.5) is sent as (π, 0.5). SetVelocity converts the same way.
            await m_icc.call_setPositionAsync(new Vector2(Mathf.Deg2Rad * value.x, value.y));
        }

        public async Task SetVelocity(Vector2 value)
        {
            if (m_icc == null)
            {
                return;
            }

            await m_icc.call_setVelocityAsync(new Vector2(Mathf.Deg2Rad * value.x, value.y));
        }

        /// <summary>
        /// Unlike position and velocity, damping and friction vectors are sent with no unit
        /// conversion.
        /// </summary>
        public async Task<Int32> SetDampingAsync(Vector2 value)
        {
            if (m_icc == null)
            {
                return 0;
            }

            return await m_icc.call_setDampingAsync(value);
        }

        public async Task<Int32> SetDryFrictionAsync(Vector2 value)
        {
            if (m_icc == null)
            {
                return 0;
            }

            return await m_icc.call_setDryFrictionLimitAsync(value);
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (CylindricalJoint)client.CreateComponent(CylindricalJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
        
        public xde.client.core.Joint Joint => m_icc;

    }
}
