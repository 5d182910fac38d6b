using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Weldable joint adapter: a free joint that can be welded to its parent body (or to another
    /// body) and released while the simulation runs.
    /// </summary>
    internal class UCWeldableJoint : UnityComponent<WeldableJoint, XdeWeldableJoint>, IJointComponent
    {
        /// <summary>
        /// Welders are numbered in creation order; the numbering restarts at each start so that
        /// the primary and the replicas name them alike.
        /// </summary>
        private static int s_welderCount;

        public static void ResetWelder()
        {
            s_welderCount = 0;
        }

        public Joint Joint => m_icc;

        public override void Create()
        {
            base.Create();
            m_icc.p_name = "welder_" + s_welderCount++;
        }

        public override void Configure()
        {
            ConfigureInternal(true);
        }

        private void ConfigureInternal(bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);
            m_icc.p_weld_at_start = m_behaviour.weldAtStart;
            m_icc.p_use_damping = m_behaviour.useDamping;
            m_icc.p_translation_damping = m_behaviour.translationDamping;
            m_icc.p_rotation_damping = m_behaviour.rotationDamping;
            m_icc.p_initial_velocity = m_behaviour.initialVelocity;
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            var joint = behaviour as XdeWeldableJoint;
            var icc = component as WeldableJoint;
            JointComponent.ConfigureBehaviour(joint, icc, map);
            joint.weldAtStart = icc.p_weld_at_start;
            joint.useDamping = icc.p_use_damping;
            joint.translationDamping = icc.p_translation_damping;
            joint.rotationDamping = icc.p_rotation_damping;
        }

        public async Task<bool> WeldAsync()
        {
            return m_icc != null && await m_icc.call_weldAsync();
        }

        public async Task<bool> UnweldAsync()
        {
            return m_icc != null && await m_icc.call_unweldAsync();
        }

        public async Task<bool> WeldedAsync()
        {
            return m_icc != null && await m_icc.call_weldedAsync();
        }

        /// <summary>
        /// Welds the joint again, to the given body.
        /// </summary>
        public async Task<bool> ReweldAsync(XdeRigidBody rb)
        {
            return m_icc != null && rb != null && rb.Component != null && await m_icc.call_reweldAsync(rb.Component.getId());
        }

        /// <summary>
        /// A null body makes the world the parent.
        /// </summary>
        public async Task<bool> SetParentAsync(XdeRigidBody rb)
        {
            return m_icc != null && await m_icc.call_setParentAsync(rb != null && rb.Component != null ? rb.Component.getId() : -1);
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (WeldableJoint)client.CreateComponent(WeldableJoint.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            ConfigureInternal(false);
        }
    }
}
