/*
 * Configures a planar joint: two in-plane axes and a center expressed in the parent body's frame,
 * plus positions, an angle and velocities, with angles converted to radians. It also sets damping,
 * supporting an older single linear damping value, and dry friction. Once the client component
 * exists, the async methods read or change the joint; before that they return defaults.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;

using xde.unity.math;

namespace RalmeTor.Core.Component
{
    using Utils;
    using XdePhysics.utils;


    internal class UCPlanarJoint : UnityComponent<global::xde.client.core.PlanarJoint, XdePlanarJoint>, IJointComponent
    {
        /// <summary>
        /// Null until the client component is created.
        /// </summary>
        public global::xde.client.core.Joint Joint { get { return m_icc; } }

        public override void Configure()
        {
            ConfigureInternal(true);
        }

        /// <summary>
        /// playMode only selects how the shared JointComponent.ConfigureJoint step runs; the rest
        /// of the setup is the same in both modes.
        /// </summary>
        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            // Falls back to the joint's own transform when no configuration transform is set.
            Transform configT = m_behaviour.configurationTransform == null ? m_behaviour.transform : m_behaviour.configurationTransform;
            // B and N from the derived frame become the plane axes U and V.
            JointComponent.ComputeLocalAxes(in m_behaviour.axis, Vector3.up, Vector3.right, out var T, out var B, out var N);
            var axisB = configT.TransformDirection(B);
            var axisN = configT.TransformDirection(N);
            var center = configT.TransformPoint(m_behaviour.center);
            // InverseTransformPoint divides out the parent's scale, so the local center is
            // multiplied back by lossyScale; a world offset of 4 under a scale of 2 gives 2 and
            // then 4 again. The axes are only rotated into the parent frame. Without a parent,
            // world values are used.
            if (m_behaviour.parentBody != null)
            {
                m_icc.p_center = (Vector3d)m_behaviour.parentBody.transform.InverseTransformPoint(center);
                m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, (Vector3)m_icc.p_center);
                m_icc.p_axisU = (Vector3d)(Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisB);
                m_icc.p_axisV = (Vector3d)(Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisN);
            }
            else
            {
                m_icc.p_axisU = (Vector3d)(axisB);
                m_icc.p_axisV = (Vector3d)(axisN);
                m_icc.p_center = (Vector3d)(center);
            }

            // positions
            Vector2 refPos = new Vector2(m_behaviour.referencePositions.x, m_behaviour.referencePositions.y);
            m_icc.p_reference_positions = (Vector2d)(refPos);
            Vector2 initialPos = new Vector2(m_behaviour.initialPositions.x, m_behaviour.initialPositions.y);
            m_icc.p_initial_positions = (Vector2d)(initialPos);
            // velocities
            Vector2 velocity = new Vector2(m_behaviour.initialTransVelocity.x, m_behaviour.initialTransVelocity.y);
            m_icc.p_initial_transVelocity = (Vector2d)(velocity);

            // Degrees become radians; for example 90 becomes about 1.5708.
            m_icc.p_reference_angle = ((double)Mathf.Deg2Rad) * m_behaviour.referenceAngle;
            m_icc.p_initial_angle = ((double)Mathf.Deg2Rad) * m_behaviour.initialAngle;
            m_icc.p_initial_rotVelocity = ((double)Mathf.Deg2Rad) * m_behaviour.initialRotVelocity;

            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_use_friction = m_behaviour.useDryFriction;
            // If the old value is non-zero and the new linearDamping is zero, the old value fills
            // both linear axes: old 0.5 with angular 0.1 gives (0.5,0.5,0.1). If both are
            // non-zero, the new value wins and a warning is logged. The angular part always comes
            // from angularDamping.
            if (m_behaviour.oldLinearDamping != 0)
            { // Previous version of XDE-Unity
                if (m_behaviour.linearDamping == Vector2.zero)
                { // Default value for the new linearDamping
                    m_icc.p_damping = (Vector3d)new Vector3(m_behaviour.oldLinearDamping, m_behaviour.oldLinearDamping, m_behaviour.angularDamping);
                }
                else
                { // New linearDamping writed in the XdePlanarJoint
                    m_icc.p_damping = (Vector3d)new Vector3(m_behaviour.linearDamping.x, m_behaviour.linearDamping.y, m_behaviour.angularDamping);
                    Debug.LogWarning(m_behaviour.name + ": Using the linearDamping value of the PlanarJoint, ignoring the non-null old linear damping value" +
                                   " (please set it to 0 manually or use check scene to solve this deprecation).", m_behaviour);
                }
            }
            else
            { // Newer version
                m_icc.p_damping = (Vector3d)new Vector3(m_behaviour.linearDamping.x, m_behaviour.linearDamping.y, m_behaviour.angularDamping);
            }
            // Friction
            m_icc.p_dry_friction_limit = (Vector3d)new Vector3(m_behaviour.linearFriction.x, m_behaviour.linearFriction.y, m_behaviour.angularFriction);
        }

        public async Task<Vector3> GetPosition()
        {
            // Returns Vector3.zero before the client component exists.
            if (m_icc == null) { return Vector3.zero; }
            return (Vector3)await m_icc.call_getPositionsAsync();
        }

        public async Task SetPosition(Vector3 value)
        {
            if (m_icc == null) { return; }
            await m_icc.call_setPositionsAsync(value);
        }

        public async Task SetVelocity(Vector3 value)
        {
            if (m_icc == null) { return; }
            await m_icc.call_setVelocityAsync(value);
        }        

        /// <summary>
        /// Returns 0 when there is no client component, otherwise the client call's result;
        /// SetDryFrictionAsync follows the same rule.
        /// </summary>
        public async Task<int> SetDampingAsync(Vector3 damping)
        {
            if (m_icc == null) { return 0; }
            return await m_icc.call_setDampingAsync(damping);
        }

        public async Task<int> SetDryFrictionAsync(Vector3 friction)
        {
            if (m_icc == null) { return 0; }
            return await m_icc.call_setDryFrictionLimitAsync(friction);
        }

        /// <summary>
        /// Creates the component synchronously and returns an already completed task;
        /// ConfigureInNoPlayMode then configures it with playMode false.
        /// </summary>
        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (global::xde.client.core.PlanarJoint)client.CreateComponent(global::xde.client.core.PlanarJoint.Type);
            return Task.FromResult<int>(0);
        }

        public void ConfigureInNoPlayMode() { ConfigureInternal(false); }
    }
}
