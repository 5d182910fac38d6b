/*
 * Routes XR input actions to teleportation and select. Teleporting is on while the teleport-mode
 * action is held, or while the mode controller is in TeleportMode with the same handedness as this
 * interaction manager, and Update passes that state to the raycast source each frame. Releasing
 * the teleport-mode action queues a teleport. In TeleportMode, select queues a teleport when the
 * source has a request, or else starts a manual interaction with the interactable under the ray,
 * which the next Update ends.
 */
using Interact.Immersion.Interaction;
using Interact.Immersion.Modes;
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace Interact.Immersion.Locomotion
{
    public class TeleportationController : MonoBehaviour
    {
        [SerializeField]
        private ModeController m_modeController;

        [SerializeField]
        private InteractionManager m_interactionManager;

        [SerializeField]
        private TeleportationRaycastSource m_teleportationRaycastSource;

        [SerializeField]
        private InputActionReference m_select;

        [SerializeField]
        private InputActionReference m_teleportMode;

        [SerializeField]
        private InputActionReference m_teleportModeCancel;
        
        [SerializeField]
        private TeleportationProvider m_teleportationProvider;

        private bool Teleporting
        {
            get
            {
                // A held teleport-mode action counts as teleporting whatever mode is active.
                if (m_axisTeleportOngoing)
                {
                    return true;
                }

                if (m_modeController.ActiveMode is not TeleportMode)
                {
                    return false;
                }

                return m_modeController.Handedness == m_interactionManager.Handedness;
            }
        }

        private bool m_axisTeleportOngoing;
        private bool m_manualInteractionOngoing;

        protected void Update()
        {
            m_teleportationRaycastSource.TeleportationEnabled = Teleporting;

            // A manual interaction started in SelectPerformed lasts only until this next Update.
            if (m_manualInteractionOngoing)
            {
                m_manualInteractionOngoing = false;
                m_teleportationRaycastSource.RayInteractor.EndManualInteraction();
            }
        }

        /// <summary>
        /// The flags are reset and the handlers subscribed here; OnDisable does the reverse.
        /// </summary>
        protected void OnEnable()
        {
            m_axisTeleportOngoing = false;
            m_teleportationRaycastSource.TeleportationEnabled = false;
            
            m_teleportMode.action.performed += EnableTeleport;
            m_teleportMode.action.canceled += Teleport;
            m_teleportModeCancel.action.performed += CancelTeleport;
            m_select.action.performed += SelectPerformed;
        }

        protected void OnDisable()
        {
            m_axisTeleportOngoing = false;
            m_teleportationRaycastSource.TeleportationEnabled = false;

            m_teleportMode.action.performed -= EnableTeleport;
            m_teleportMode.action.canceled -= Teleport;
            m_teleportModeCancel.action.performed -= CancelTeleport;
            m_select.action.performed -= SelectPerformed;
        }

        private void SelectPerformed(InputAction.CallbackContext p_obj)
        {
            // While the action is held, select is ignored; that path teleports on release instead.
            if (m_axisTeleportOngoing)
            {
                return;
            }
            
            if (m_modeController.ActiveMode is not TeleportMode)
            {
                return;
            }

            if (m_modeController.Handedness != m_interactionManager.Handedness)
            {
                return;
            }

            // A valid teleport request wins over selecting an interactable.
            if (TryCustomTeleport())
            {
                return;
            }

            if (!m_teleportationRaycastSource.RayInteractor.TryGetCurrent3DRaycastHit(out RaycastHit l_hit))
            {
                return;
            }

            // GetComponentInParent lets a collider on a child object resolve to its interactable.
            IXRSelectInteractable l_select = l_hit.collider.GetComponentInParent<IXRSelectInteractable>();
            if (l_select == null || !m_teleportationRaycastSource.RayInteractor.CanSelect(l_select))
            {
                return;
            }

            m_manualInteractionOngoing = true;

            m_teleportationRaycastSource.RayInteractor.StartManualInteraction(l_select);
        }

        private void CancelTeleport(InputAction.CallbackContext obj)
        {
            // Only the flag is cleared; Teleporting then falls back to the mode check, and the
            // raycast source is updated on the next Update.
            m_axisTeleportOngoing = false;
        }

        private void EnableTeleport(InputAction.CallbackContext p_context)
        {
            m_axisTeleportOngoing = true;
        }

        private void Teleport(InputAction.CallbackContext p_context)
        {
            m_axisTeleportOngoing = false;
            TryCustomTeleport();
        }

        private bool TryCustomTeleport()
        {
            if (!m_teleportationRaycastSource.GetTeleportRequest(out TeleportRequest l_request))
            {
                return false;
            }
            
            // The provider's return value is ignored, and the hit is reset whether or not the
            // request was accepted.
            m_teleportationProvider.QueueTeleportRequest(l_request);
            m_teleportationRaycastSource.ResetHit();
                    
            return true;
        }
    }
}
