/*
 * Links a wrench monitor to a Cartesian PD coupling's client component. On each Read, it writes
 * the wrench straight into the behaviour's wrench field by reference.
 */
using UnityEngine;
using xde.client.core;
using XdeNetwork;

namespace RalmeTor.Core.Component
{
    using wrc = xde_types.core.wrench;
    using wrcf = xde_types.core.xde_wrenchf;

    using RalmeTor.Core.Monitoring;

    internal class UCCartesianPDCouplingMonitor : UnityComponent<CartesianPDCouplingMonitor, XdeCartesianPDcouplingMonitor>
    {
        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.coupling))
            {
                m_icc.coupling = m_behaviour.coupling.Component.ClientComponent;
            }
        }

        public override void Read()
        {
            m_icc.read_wrench(ref m_behaviour.wrench);
        }
    }
}
