/*
 * Per-frame teleport trigger for one hand: it enables the raycast source while TeleportMode is
 * active with this manager's handedness, and when the teleport button is performed that frame it
 * queues the source's request and resets the hit.
 */
using Interact.Immersion.Interaction;
using Interact.Immersion.Modes;
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace Interact.Immersion.Locomotion
{
    public class TeleportationHand : MonoBehaviour
    {
        [Header("Input")]
        [SerializeField]
        private XRInputButtonReader m_teleportInput = new XRInputButtonReader(
            "Teleport", null, false, XRInputButtonReader.InputSourceMode.InputActionReference);

        [Header("State")]
        [SerializeField]
        private InteractionManager m_interactionManager;

        [SerializeField]
        private ModeController m_modeController;

        [Header("Teleport")]
        [SerializeField]
        private TeleportationRaycastSource m_teleportationRaycastSource;

        [SerializeField]
        private TeleportationProvider m_teleportationProvider;

        private bool Teleporting
        {
            get
            {
                if (m_modeController.ActiveMode is not TeleportMode)
                {
                    return false;
                }
                return m_modeController.Handedness == m_interactionManager.Handedness;
            }
        }

        protected void Update()
        {
            m_teleportationRaycastSource.TeleportationEnabled = Teleporting;

            if (m_teleportInput.ReadWasPerformedThisFrame())
            {
                TryTeleport();
            }
        }

        private void TryTeleport()
        {
            if (!Teleporting)
            {
                return;
            }

            if (!m_teleportationRaycastSource.GetTeleportRequest(out TeleportRequest l_request))
            {
                return;
            }

            // The provider's result is ignored; the hit is reset either way.
            m_teleportationProvider.QueueTeleportRequest(l_request);
            m_teleportationRaycastSource.ResetHit();
        }
    }
}
