/*
 * Links a gripper controller's client component to its virtuose's client component and copies the
 * open and closed values and the trigger source and index into it during Configure.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Haptic;

namespace RalmeTor.Haptic.Component
{
    internal class UCVirtuoseGripperController : UnityComponent<xde.client.haptic.VirtuoseGripperController, XdeVirtuoseGripperController>
    {
        public override void Configure()
        {
            // A disabled or missing virtuose leaves the link null and logs a warning, but the
            // remaining properties are still set.
            if (m_behaviour.virtuose.EnabledInHierarchy())
            {
                m_icc.virtuose = (m_behaviour.virtuose.UnityComponent).ICComponent as xde.client.haptic.VirtuoseCartesian;
            }
            else
            {
                Debug.LogWarning("XdeVirtuoseGripperController " + m_behaviour.name + " does not specify a valid virtuose", m_behaviour);
                m_icc.virtuose = null;
            }

            m_icc.p_open_value = m_behaviour.openAngle;
            m_icc.p_closed_value = m_behaviour.closeAngle;
            m_icc.p_trigger_input = m_behaviour.triggerSource;
            m_icc.p_trigger_index = m_behaviour.triggerIndex;
        }
    }
}
