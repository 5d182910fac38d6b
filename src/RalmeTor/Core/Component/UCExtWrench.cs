/*
 * Sets up an external wrench on a target rigid body and sends the behaviour's current wrench to
 * the client on each Write. Enable and Disable toggle it at runtime.
 */
using UnityEngine;
using Zenject;
using xde.client;
using xde.client.core;
namespace RalmeTor.Core.Component
{
    class UCExtWrench : UnityComponent<xde.client.core.ExternalWrench, XdeExtWrench>
    {
        public override void Configure()
        {
            m_icc.p_name = m_behaviour.gameObject.name + "_extwrench";
            // targetRigidBody is used without a check, so it must be assigned before Configure.
            m_icc.target_body = m_behaviour.targetRigidBody.Component;
            m_icc.p_enabled_at_startup = m_behaviour.enableOnStart;
            m_icc.p_initial_wrench = m_behaviour.wrench;
            m_icc.p_use_koenig_frame = m_behaviour.useKoenigFrame;
            m_icc.p_use_implicit_integration = m_behaviour.useImplicitIntegration;
        }

        public override void Write()
        {
            // Write, Enable and Disable do nothing until the client component exists.
            if (m_icc != null)
            {
                m_icc.write_wrench(m_behaviour.wrench, false);
            }
        }

        public async System.Threading.Tasks.Task Enable()
        {
            if (m_icc != null)
            {
                await m_icc.call_enableAsync();
            }
        }

        public async System.Threading.Tasks.Task Disable()
        {
            if (m_icc != null)
            {
                await m_icc.call_disableAsync();
            }
        }
    }
}
