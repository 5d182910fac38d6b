/*
 * Connects a coupling-monitor client component to an internal PD coupling. It reads the coupling's
 * wrench back into the behaviour on each Read.
 */
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCInternalPDCouplingMonitor : UnityComponent<xde.client.core.InternalPDCouplingMonitor, XdeInternalPDCouplingMonitor>
    {
        public override void Configure()
        {
            // The monitored coupling is only bound when it is enabled in the hierarchy. Otherwise
            // the client's coupling stays unset.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.coupling))
            {
                m_icc.coupling = m_behaviour.coupling.Component.ClientComponent;
            }
        }

        public override void Read()
        {
            // The wrench is written by reference straight into the behaviour's field.
            m_icc.read_wrench(ref m_behaviour.wrench);
        }
    }
}
