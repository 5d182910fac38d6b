/*
 * Links a Raptor device and a unit joint controller on the client component and sets the open and
 * closed angles. Configure resolves both links from the behaviour; a link that is not enabled in
 * the hierarchy is cleared to null with a warning. SetController later switches the controller by
 * id.
 */
using System.Threading.Tasks;
using xde.client.core;
using xde.client.haptic;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using UnityEngine;

namespace RalmeTor.Haptic.Component
{
    internal class UCRaptorUnitJointController : UnityComponent<RaptorUnitJointController, XdeRaptorUnitJointController>
    {
        public override void Configure()
        {
            if (XdeBehaviour.EnabledInHierarchy(this.m_behaviour.virtuose))
            {
                this.m_icc.virtuose = this.m_behaviour.virtuose.UnityComponent.ICComponent as RaptorCartesian;
            }
            else
            {
                Debug.LogWarning(
                    $"XdeRaptorUnitJointController {this.m_behaviour.name} does not specify a valid virtuose",
                    this.m_behaviour);
                this.m_icc.virtuose = null;
            }
            if (XdeBehaviour.EnabledInHierarchy(this.m_behaviour.controller))
            {
                this.m_icc.controller = this.m_behaviour.controller.UnityComponent.ICComponent as UnitJointController;
            }
            else
            {
                Debug.LogWarning(
                    $"XdeRaptorUnitJointController {this.m_behaviour.name} does not specify a valid controller",
                    this.m_behaviour);
                this.m_icc.controller = null;
            }

            this.m_icc.p_open_value = (this.m_behaviour.openAngle);
            this.m_icc.p_closed_value = (this.m_behaviour.closeAngle);
        }

        public async Task<bool> SetController(XdeUnitJointPDController gc)
        {
            // With no client component there is nothing to update, and true is returned.
            if (this.m_icc == null)
                return true;
            else
            {
                bool isGood = XdeBehaviour.EnabledInHierarchy(gc) && gc.Component != null;

                // A disabled controller, or one without a component, sends id -1 instead of a real
                // id.
                return await this.m_icc.call_set_controllerAsync(isGood ? gc.Component.ClientComponent.getId() : -1);
            }
        }

    } // end class UCRaptorUnitJointController
} // end namespace
