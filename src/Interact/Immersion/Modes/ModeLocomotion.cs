/*
 * Pauses and resumes the active mode while the player moves. Each frame it checks whether any
 * listed locomotion provider is active, and when that answer changes it calls navigation start or
 * stop on the active mode. The last answer is kept in m_locomotionActive and is cleared whenever
 * the controller changes mode.
 */
using System.Collections.Generic;
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

namespace Interact.Immersion.Modes
{
    [RequireComponent(typeof(ModeController))]
    public class ModeLocomotion : MonoBehaviour
    {
        [SerializeField] private List<LocomotionProvider> m_locomotionProviders;
        private ModeController m_modeController;
        private bool m_locomotionActive = false;

        private void Awake()
        {
            m_modeController = GetComponent<ModeController>();
        }

        private void OnEnable()
        {
            m_locomotionActive = false;
            m_modeController.OnModeChanged += ModeControllerOnModeChanged;
        }

        private void OnDisable()
        {
            m_locomotionActive = false;
            m_modeController.OnModeChanged -= ModeControllerOnModeChanged;
        }

        private void Update()
        {
            bool l_locomotionActive = false;
            foreach (var locomotionProvider in m_locomotionProviders) {
                if (locomotionProvider.isLocomotionActive) {
                    l_locomotionActive = true;
                    break;
                }
            }

            // Only changes reach the mode; an empty provider list never reports locomotion.
            if (m_locomotionActive != l_locomotionActive) {
                if (l_locomotionActive) {
                    m_modeController.ActiveMode.OnNavigationStart();
                }
                else {
                    m_modeController.ActiveMode.OnNavigationStop();
                }   
            }
            m_locomotionActive = l_locomotionActive;
        }

        private void ModeControllerOnModeChanged(Mode p_obj)
        {
            // Resetting to false means that a move still under way when the mode changes reaches
            // the new mode on the next Update as a navigation start.
            m_locomotionActive = false;
        }
    }
}
