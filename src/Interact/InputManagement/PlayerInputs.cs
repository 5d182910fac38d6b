/*
 * Enables the whole input action asset when the simulation becomes ACTIVE and disables it when it
 * becomes INACTIVE, provided the permission check passes at that moment.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Interact.Simulation;
using Interact.XdeExtension;
using RalmeTor.Core;

namespace Interact.InputManagement
{
    public class PlayerInputs : XdePermissionUser
    {
        [SerializeField]
        private InputActionAsset m_playerInputs;

        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake, so changes are handled even while the component is disabled.
            InteractPhysicsManager.Instance.XdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
        }

        private void OnSimulationStateChanged(SIMULATION_STATE p_state)
        {
            if (!CheckPermission())
            {
                return;
            }
            // Any other state leaves the asset enabled or disabled as it was.
            if (p_state == SIMULATION_STATE.ACTIVE)
            {
                m_playerInputs.Enable();
            }
            else if (p_state == SIMULATION_STATE.INACTIVE)
            {
                m_playerInputs.Disable();
            }
        }
    }
}
