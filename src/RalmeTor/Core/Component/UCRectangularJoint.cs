/*
 * Transfers a rectangular joint behaviour's settings onto its client joint component and forwards
 * position, velocity, damping and friction commands to it. ConfigureInternal is shared by
 * play-mode and editor configuration. It takes the two axes from the right and up directions of
 * the configuration transform, or of the behaviour's own transform when none is set. The axes are
 * expressed in the parent body's orientation when a parent exists. It also resolves a legacy
 * scalar damping value against the newer per-axis damping.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using XDE;

namespace RalmeTor.Core.Component
{
    internal class UCRectangularJoint : UnityComponent<xde.client.core.RectangularJoint, XdeRectangularJoint>, IJointComponent, IUnityComponent, IUnityEditorComponent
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

            // Only directions are taken from this transform; no center is sent for this joint.
            var configTransform = m_behaviour.configurationTransform == null ? m_behaviour.transform : m_behaviour.configurationTransform;
            var axisUWorld = configTransform.TransformDirection(Vector3.right);
            var axisVWorld = configTransform.TransformDirection(Vector3.up);

            if (m_behaviour.parentBody != null)
            {
                // Removing the parent rotation expresses both axes in the parent's orientation;
                // without a parent they stay in world space.
                m_icc.p_axisU = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisUWorld;
                m_icc.p_axisV = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisVWorld;
            }
            else
            {
                m_icc.p_axisU = axisUWorld;
                m_icc.p_axisV = axisVWorld;
            }

            m_icc.p_reference_positions = m_behaviour.referencePosition;
            m_icc.p_initial_positions = m_behaviour.initialPosition;
           
            m_icc.p_initial_transVelocity = m_behaviour.initialVelocity;
            m_icc.p_use_damping = m_behaviour.useDamping;
            // compatibility with old unity versions
            if (m_behaviour.oldLinearDamping != 0f)
            {
                // The old scalar applies to both axes only while the new per-axis damping is still
                // zero, so an old value of 0.5 gives (0.5,0.5).
                if (m_behaviour.linearDamping == Vector2.zero)
                {
                    m_icc.p_damping = Vector2.one * m_behaviour.oldLinearDamping;
                }
                else
                {
                    // When both values are set, the per-axis value wins. The behaviour is left
                    // unchanged, so this warning repeats on every configuration.
                    m_icc.p_damping = m_behaviour.linearDamping;
                    Debug.LogWarning(m_behaviour.name + ": Using the linearDamping value of the RectangularJoint, ignoring the non-null old linear damping value (please set it to 0 manually or use check scene to solve this deprecation).", m_behaviour);
                }
            }
            else
            {
                // Without an old value, the per-axis damping is used as is, including zero.
                m_icc.p_damping = m_behaviour.linearDamping;
            }
            
            m_icc.p_use_friction = m_behaviour.useDryFriction;
            m_icc.p_dry_friction_limit = m_behaviour.linearFriction;
        }

        public async Task<Vector2> GetPosition()
        {
            if (m_icc == null)
            {
                // Without a component the position reads as zero rather than failing.
                return Vector2.zero;
            }
            return await m_icc.call_getPositionsAsync();
        }

        public async Task SetPosition(Vector2 value)
        {
            if (m_icc == null)
            {
                return;
            }
            await m_icc.call_setPositionsAsync(value);
        }

        public async Task SetVelocity(Vector2 value)
        {
            if (m_icc == null)
            {
                return;
            }
            await m_icc.call_setVelocityAsync(value);
        }

        public async Task<int> SetDampingAsync(Vector2 value)
        {
            if (m_icc == null)
            {
                // This returns 0 when no component exists and otherwise whatever integer the
                // component reports; SetDryFrictionAsync behaves the same way.
                return 0;
            }
            return await m_icc.call_setDampingAsync(value);
        }

        public async Task<int> SetDryFrictionAsync(Vector2 value)
        {

            if (m_icc == null)
            {
                return 0;
            }
            return await m_icc.call_setDryFrictionLimitAsync(value);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (xde.client.core.RectangularJoint)client.CreateComponent(xde.client.core.RectangularJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
