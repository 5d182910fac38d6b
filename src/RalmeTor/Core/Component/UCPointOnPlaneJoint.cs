/*
 * Transfers a point-on-plane joint behaviour's settings onto its client joint component and
 * forwards position and velocity commands to it. ConfigureInternal is shared by play-mode and
 * editor configuration. It takes the plane from the configuration transform, or from the
 * behaviour's own transform when none is set. That transform's forward direction becomes axis U,
 * its right direction becomes axis V and its origin becomes the center. These are expressed in the
 * parent body's frame when a parent exists, and in world space otherwise.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using XDE;

namespace RalmeTor.Core.Component
{
    internal class UCPointOnPlaneJoint : UnityComponent<xde.client.core.PointOnPlaneJoint, XdePointOnPlaneJoint>, IJointComponent, IUnityComponent, IUnityEditorComponent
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

            // Unlike the point-on-line joint, the axes here are fixed local directions of the
            // transform rather than a configurable axis, and the behaviour supplies no center
            // offset.
            var configTransform = m_behaviour.configurationTransform == null ? m_behaviour.transform : m_behaviour.configurationTransform;
            var forwardAxisWorld = configTransform.TransformDirection(Vector3.forward);
            var rightAxisWorld = configTransform.TransformDirection(Vector3.right);
            var referencePositionWorld = configTransform.position;

            if (m_behaviour.parentBody != null)
            {
                // The center is taken into parent-local space and rescaled by the parent's lossy
                // scale, so it stays at world size along the parent's axes. Both axes only have
                // the parent rotation removed.
                m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(referencePositionWorld);
                m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);
                m_icc.p_axisU = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * forwardAxisWorld;
                m_icc.p_axisV = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * rightAxisWorld;
            }
            else
            {
                m_icc.p_axisU = forwardAxisWorld;
                m_icc.p_axisV = rightAxisWorld;
                m_icc.p_center = referencePositionWorld;
            }

            // Only the x and y of the reference, initial and translational velocity values are
            // passed on, one per plane axis.
            var refPos = new Vector2(m_behaviour.referencePosition.x, m_behaviour.referencePosition.y);
            m_icc.p_reference_positions = refPos;

            var initPos = new Vector2(m_behaviour.initialPosition.x, m_behaviour.initialPosition.y);
            m_icc.p_initial_positions = initPos;

            var initTransVel = new Vector2(m_behaviour.initialTransVelocity.x, m_behaviour.initialTransVelocity.y);
            m_icc.p_initial_transVelocity = initTransVel;
            // Degrees are converted to radians, so 90 becomes about 1.5708.
            m_icc.p_initial_rotVelocity = Mathf.Deg2Rad * m_behaviour.initialRotVelocity;
           
            m_icc.p_use_damping = m_behaviour.useDamping;
            // Here the linear damping goes in the first component and the second is zero, the
            // reverse of the point-on-line joint's layout.
            m_icc.p_damping = new Vector2(m_behaviour.linearDamping, 0f);
        }

        public async Task<xde_types.vector_double> GetPosition()
        {
            if (m_icc == null)
            {
                return xde_types.xde_vector_double.default_value();
            }
            return await m_icc.call_getPositionsAsync();
        }

        /// <summary>
        /// The list is forwarded as is, without any check of its length or contents.
        /// </summary>
        public async Task SetPosition(xde_types.vector_double value)
        {
            if (m_icc == null)
            {
                return;
            }
            await m_icc.call_setPositionsAsync(value);
        }

        public async Task SetVelocity(Vector2 tvel, Vector3 rotvel)
        {
            if (m_icc == null)
            {
                return;
            }
            // The velocity list holds rotation first (x, y, z) and then translation (x, y), five
            // values in all; the rotation values are converted from degrees to radians.
            var vel = xde_types.xde_vector_double.default_value();
            vel.data.Add(Mathf.Deg2Rad * rotvel.x);
            vel.data.Add(Mathf.Deg2Rad * rotvel.y);
            vel.data.Add(Mathf.Deg2Rad * rotvel.z);
            vel.data.Add(tvel.x);
            vel.data.Add(tvel.y);
            await m_icc.call_setVelocityAsync(vel);
        }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            // In the editor path the component is created here; ConfigureInternal then
            // dereferences it without a null check.
            m_icc = (xde.client.core.PointOnPlaneJoint)client.CreateComponent(xde.client.core.PointOnPlaneJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
