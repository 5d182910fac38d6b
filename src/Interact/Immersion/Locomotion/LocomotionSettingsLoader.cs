/*
 * Copies values from the settings proxy into the locomotion controller, both teleport rays and the
 * snap-turn provider once at Start, and logs an error instead when no settings are available.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.Locomotion
{
    public class LocomotionSettingsLoader : MonoBehaviour
    {
        [SerializeField] private InteractSettingsProxy m_settingsProxy;

        [SerializeField] private PhysicalizedSnapTurnProvider m_turnProvider;
        [SerializeField] private XRRayInteractor m_leftTeleportRay;
        [SerializeField] private XRRayInteractor m_rightTeleportRay;
        [SerializeField] private LocomotionController m_locomotionController;

        protected void Start()
        {
            if (m_settingsProxy && m_settingsProxy.Settings != null)
            {
                InteractSettings settings = m_settingsProxy.Settings;
                //Move
                m_locomotionController.MoveSpeed = settings.MoveSpeed;
                m_locomotionController.AccelerationFactor = settings.AccelerationFactor;
                // Set after speed and acceleration, which reach the move provider on their own
                // even when this mode equals the current one and Apply is skipped.
                m_locomotionController.CurrentMode = settings.DefaultLocomotionMode;

                //Teleport
                m_leftTeleportRay.velocity = Mathf.Sqrt(settings.TeleportationRange * m_leftTeleportRay.acceleration);
                // Both rays invert range = velocity² / acceleration; e.g. range 10 with
                // acceleration 9.8 gives a velocity of about 9.9.
                m_rightTeleportRay.velocity = Mathf.Sqrt(settings.TeleportationRange * m_rightTeleportRay.acceleration);

                //Snap turn
                m_turnProvider.TurnAmount = settings.TurnStep;
            }
            else
            {
                Debug.LogError($"{this} could not find {nameof(InteractSettings)}", gameObject);
            }
        }
    }
}
