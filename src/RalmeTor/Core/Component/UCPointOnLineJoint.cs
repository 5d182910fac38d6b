/*
 * Transfers the settings of a point-on-line joint behaviour onto its client-side joint component,
 * then forwards position and velocity commands to that component. Configure in play mode and
 * ConfigureInNoPlayMode in the editor both run ConfigureInternal. ConfigureInternal first applies
 * the shared joint setup, then expresses the line's axis and center relative to the parent body,
 * or in world space when there is no parent. In the editor path the component is assigned by
 * CreateInNoPlayModeAsync, and ConfigureInternal dereferences it without a null check. The runtime
 * calls do nothing when no component exists.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using XDE;

namespace RalmeTor.Core.Component
{
    internal class UCPointOnLineJoint : UnityComponent<xde.client.core.PointOnLineJoint, XdePointOnLineJoint>, IJointComponent, IUnityComponent, IUnityEditorComponent
    {
        public xde.client.core.Joint Joint
        {
            get
            {
                return m_icc;
            }
        }
        public override void Configure()
        {
            ConfigureInternal(true);
        }

        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);
            // Without a configuration transform the axis is passed unchanged, and the center is
            // only scaled component-wise by the parent's lossy scale. For example, center (1,0,0)
            // under scale (2,1,1) becomes (2,0,0).
            if (this.m_behaviour.configurationTransform == null)
            {
                m_icc.p_axis = m_behaviour.axis;
                if (m_behaviour.parentBody != null)
                {
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_behaviour.center);
                }
                else
                {
                    m_icc.p_center = m_behaviour.center;
                }
            }
            else
            {
                var configTransform = m_behaviour.configurationTransform;
                // Here the axis and center are given in the configuration transform's local space,
                // so they are first brought into world space.
                var axisWorld = configTransform.TransformDirection(m_behaviour.axis);
                var referencePositionWorld = configTransform.TransformPoint(m_behaviour.center);

                if (m_behaviour.parentBody != null)
                {
                    // The world point is taken into the parent's local space and then multiplied
                    // back by the parent's lossy scale, which leaves an offset along the parent's
                    // axes at world size. For example, a parent at the origin with scale 2 maps
                    // world (4,0,0) to local (2,0,0) and back to (4,0,0).
                    m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(referencePositionWorld);
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                    // Only the parent's rotation is removed from the direction, so the axis ends
                    // up in the parent's orientation.
                    m_icc.p_axis = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisWorld;
                }
                else
                {
                    m_icc.p_axis = axisWorld;
                    m_icc.p_center = referencePositionWorld;
                }
            }
          
            m_icc.p_use_damping = m_behaviour.useDamping;
            // The first damping component is fixed at zero; only the second one carries the
            // translation damping.
            m_icc.p_damping = new Vector2(0f, m_behaviour.translationDamping);
            m_icc.p_reference_position = m_behaviour.referencePosition;
            m_icc.p_initial_position = m_behaviour.initialPosition;
            // Degrees are converted to radians, so 180 becomes about 3.1416.
            m_icc.p_initial_rot_velocity = Mathf.Deg2Rad * m_behaviour.initialRotVelocity;
            m_icc.p_initial_trans_velocity = m_behaviour.initialTransVelocity;
            m_icc.p_limitsP.use_min_limit = m_behaviour.useMinPrismatic;
            m_icc.p_limitsP.min_limit = m_behaviour.minValuePrismatic;
            m_icc.p_limitsP.use_max_limit = m_behaviour.useMaxPrismatic;
            m_icc.p_limitsP.max_limit = m_behaviour.maxValuePrismatic;
        }

        public async Task<xde_types.core.generic_joint_position> GetPosition()
        {
            if (m_icc == null)
            {
                return xde_types.core.xde_generic_joint_position.default_value();
            }
            return await m_icc.call_getPositionAsync();
        }

        public async Task SetPosition(double tpos, Quaternion rpos)
        {
            if (m_icc == null)
            {
                return;
            }
            // Only the translation and the four quaternion components are filled; every other
            // field keeps its default value.
            var pos = xde_types.core.xde_generic_joint_position.default_value();
            pos.tx = tpos;
            var v = xde.unity.math.Quaterniond.CastAndNormalize(rpos);
            pos.rx = v.x;
            pos.ry = v.y;
            pos.rz = v.z;
            pos.rw = v.w;
            await m_icc.call_setPositionAsync(pos);
        }

        public async Task SetVelocity(double tvel, Vector3 rvel)
        {
            if (m_icc == null)
            {
                return;
            }
            var vel = xde_types.core.xde_generic_joint_velocity.default_value();
            vel.tx = tvel;
            // The rotational velocity arrives in degrees and is sent in radians, so (90,0,0)
            // becomes about (1.5708,0,0).
            var w = Mathf.Deg2Rad * rvel;
            vel.rx = w.x;
            vel.ry = w.y;
            vel.rz = w.z;
            await m_icc.call_setVelocityAsync(vel);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (xde.client.core.PointOnLineJoint)client.CreateComponent(xde.client.core.PointOnLineJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
