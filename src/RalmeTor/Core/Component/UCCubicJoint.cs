/*
 * Bridges an XdeCubicJoint behaviour to the client cubic joint, which has three translation
 * coordinates. ConfigureInternal copies axes, start state, damping and friction into the client
 * component. It runs in play mode through Configure, or outside it through ConfigureInNoPlayMode,
 * which needs CreateInNoPlayModeAsync to have assigned the component first. The async getters and
 * setters forward to the client and do nothing, or return zero, while the component does not
 * exist.
 */
using System;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    class UCCubicJoint : UnityComponent<xde.client.core.CubicJoint, XdeCubicJoint>, IJointComponent
    {
        public override void Configure()
        {
            ConfigureInternal(true);
        }

        /// <summary>
        /// Both configure paths share this method, and the flag only reaches
        /// JointComponent.ConfigureJoint. m_icc must already be set, because every step writes into
        /// it without a check.
        /// </summary>
        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);
            // The right and up directions of this frame define the U and V axes. The behaviour's
            // own transform is used when no configuration transform is set.
            var t = m_behaviour.configurationTransform == null
                ? m_behaviour.transform
                : m_behaviour.configurationTransform;

            var axisU = t.TransformDirection(UnityEngine.Vector3.right);
            var axisV = t.TransformDirection(UnityEngine.Vector3.up);

            // World axes are rotated into the parent body's frame by its inverse rotation. If the
            // configuration transform has the parent's rotation, U and V come out as (1,0,0) and
            // (0,1,0) whatever that rotation is.
            if (m_behaviour.parentBody != null)
            {
                m_icc.p_axisU = (Vector3d)(
                UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisU);
                m_icc.p_axisV = (Vector3d)(
                    UnityEngine.Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisV);
            }
            else
            {
                m_icc.p_axisU = (Vector3d)axisU;
                m_icc.p_axisV = (Vector3d)axisV;
            }
                  
            m_icc.p_reference_positions = (Vector3d)m_behaviour.referencePosition;
            m_icc.p_initial_positions = (Vector3d)m_behaviour.initialPosition;
            m_icc.p_initial_transVelocity = (Vector3d)m_behaviour.initialVelocity;

            m_icc.p_use_damping = m_behaviour.useDamping;
            // A non-zero old scalar damping applies only when linearDamping is zero, as a uniform
            // vector: an old value of 2 gives (2,2,2). If both are set, linearDamping wins and a
            // warning is logged.
            if (m_behaviour.oldLinearDamping != 0)
            {
                if (m_behaviour.linearDamping == UnityEngine.Vector3.zero)
                {
                    m_icc.p_damping = UnityEngine.Vector3.one * m_behaviour.oldLinearDamping;
                }
                else
                {
                    m_icc.p_damping = m_behaviour.linearDamping;
                    UnityEngine.Debug.LogWarning(m_behaviour.name + ": Using the linearDamping value of the CubicJoint, " +
                        "ignoring the non-null old linear damping value (please set it to 0 manually or use check scene " +
                        "to solve this deprecation).", m_behaviour);
                }
            }
            else
            {
                m_icc.p_damping = m_behaviour.linearDamping;
            }

            m_icc.p_use_friction = m_behaviour.useDryFriction;
            m_icc.p_dry_friction_limit = (Vector3d)m_behaviour.linearFriction;
        }

        /// <summary>
        /// Returns zero before the component exists, so a zero result does not prove the joint is
        /// at its origin.
        /// </summary>
        public async Task<UnityEngine.Vector3> GetPosition()
        {
            if (m_icc == null)
            {
                return UnityEngine.Vector3.zero;
            }

            return await m_icc.call_getPositionsAsync();
        }

        public async Task SetPosition(UnityEngine.Vector3 value)
        {
            if (m_icc == null)
            {
                return;
            }

            await m_icc.call_setPositionsAsync(value);
        }

        public async Task SetVelocity(UnityEngine.Vector3 value)
        {
            if (m_icc == null)
            {
                return;
            }

            await m_icc.call_setVelocityAsync(value);
        }

        /// <summary>
        /// Returns 0 without contacting the client when there is no component. SetDryFrictionAsync
        /// follows the same pattern.
        /// </summary>
        public async Task<Int32> SetDampingAsync(UnityEngine.Vector3 value)
        {
            if (m_icc == null)
            {
                return 0;
            }

            return await m_icc.call_setDampingAsync(value);
        }

        public async Task<Int32> SetDryFrictionAsync(UnityEngine.Vector3 value)
        {
            if (m_icc == null)
            {
                return 0;
            }

            return await m_icc.call_setDryFrictionLimitAsync(value);
        }

        /// <summary>
        /// Creates the component synchronously and returns an already completed task.
        /// </summary>
        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (CubicJoint)client.CreateComponent(CubicJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
        
        public xde.client.core.Joint Joint => m_icc;
    }
}
