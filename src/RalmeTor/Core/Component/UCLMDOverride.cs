/*
 * Overrides a distance threshold between two bodies. Configure binds each body that is enabled in
 * the hierarchy and sends the initial distance. Write then pushes the behaviour's current value
 * every frame, so changes made at run time take effect.
 */
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCLMDOverride : UnityComponent<xde.client.core.LMDOverride, XdeLMDOverride>
    {
        public override void Configure()
        {
            
            // A disabled or missing body leaves that target unassigned. It is not set to null.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.body1)) { 
                m_icc.target_body1 = m_behaviour.body1.Component;
            }
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.body2))
            {
                m_icc.target_body2 = m_behaviour.body2.Component;
            }
            // The instance ID keeps names unique across behaviours that share a GameObject name.
            m_icc.p_name = m_behaviour.name + "_lmdov_" + m_behaviour.GetInstanceID();
            m_icc.p_distance = m_behaviour.newLmdValue;
        }

        public override void Write()
        {
            if (m_icc != null)
            {
                m_icc.write_lmd_threshold(m_behaviour.newLmdValue, false);
            }
        }
    }
}
