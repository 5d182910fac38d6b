/*
 * Wraps the state-saver client component. StateSaver exposes m_icc, Configure copies the
 * behaviour's initial physical time into it, and ConfigureBehaviour leaves the behaviour
 * unchanged.
 */
using UnityEngine;

namespace RalmeTor.Core.Component
{
    internal class UCStateSaver : UnityComponent<xde.client.core.StateSaver, XdeStateSaver>
    {
        public xde.client.core.StateSaver StateSaver
        {
            get
            {
                return m_icc;

            }
        }

        public override void Configure()
        {
            m_icc.p_initialPhyTime = m_behaviour.initialPhysicalTime;
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, System.Collections.Generic.Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
           //no subResource in this class
        }
    }
}
