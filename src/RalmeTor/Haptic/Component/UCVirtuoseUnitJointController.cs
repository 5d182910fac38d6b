/*
 * Configures a client that ties a virtuose to a unit joint controller, linking both client
 * components and copying open, closed and trigger settings; the linked controller can be swapped
 * at run time.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Haptic;

namespace RalmeTor.Haptic.Component
{
    internal class UCVirtuoseUnitJointController : UnityComponent<xde.client.haptic.VirtuoseUnitJointController, XdeVirtuoseUnitJointController>
    {
        public override void Configure()
        {
            if (m_behaviour.virtuose.EnabledInHierarchy())
            {
                m_icc.virtuose = (m_behaviour.virtuose.UnityComponent).ICComponent as xde.client.haptic.VirtuoseCartesian;
            }
            else
            {
                Debug.LogWarning("XdeVirtuoseUnitJointController " + m_behaviour.name + " does not specify a valid virtuose", m_behaviour);
                m_icc.virtuose = null;
            }

            // Each link is resolved separately: a disabled one becomes null with a warning while
            // the other link and the remaining settings are still applied.
            if (m_behaviour.controller.EnabledInHierarchy())
            {
                m_icc.controller = (m_behaviour.controller.UnityComponent).ICComponent as xde.client.core.UnitJointController;
            }
            else
            {
                Debug.LogWarning("XdeVirtuoseUnitJointController " + m_behaviour.name + " does not specify a valid controller", m_behaviour);
                m_icc.controller = null;
            }

            m_icc.p_open_value = m_behaviour.openAngle;
            m_icc.p_closed_value = m_behaviour.closeAngle;
            m_icc.p_trigger_input = m_behaviour.triggerSource;
            m_icc.p_trigger_index = m_behaviour.triggerIndex;
        }

        /// <summary>
        /// Without a client component this returns true without any call. Otherwise it sends the id
        /// of gc's client component, or -1 when gc is disabled or has no Unity component, and
        /// returns the remote result.
        /// </summary>
        public async Task<bool> SetController(XdeUnitJointPDController gc)
        {
            return m_icc == null ? true : await m_icc.call_set_controllerAsync(gc.EnabledInHierarchy() &&
                (gc.UnityComponent != null) ? gc.UnityComponent.ICComponent.getId() : -1);
        }
    }
}
