/*
 * Links a dry-friction monitor to its controller's client component and writes the applied effort
 * straight into the behaviour's effort field on each Read.
 */
using xde.client;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Monitoring.View;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    class UCDryFrictionMonitor : UnityComponent<xde.client.core.DryFrictionMonitor, XdeDryFrictionMonitor>
    {
        public override void Configure()
        {
            // The controller stays unset when EnabledInHierarchy is false.
            if(XdeBehaviour.EnabledInHierarchy(m_behaviour.controller))
            {
                m_icc.controller = m_behaviour.controller.Component.ClientComponent;
            }
        }
        
        public override void Read()
        {
            m_icc.read_applied_effort(ref m_behaviour.effort);
        }
    }

}
