/*
 * Pauses the current mode through the ModeController and resumes it later. It uses one of three
 * strategies: none, pause while the menu is open, or pause while a ray from the current hand's
 * origin hits one collider. Both triggers go through Pause, which remembers the last state so that
 * PauseMode and ResumeMode run only when the state changes.
 */
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.Modes
{
    [RequireComponent(typeof(ModeController))]
    public class ModePause : MonoBehaviour
    {
        public enum Strategy
        {
            NONE,
            RAYCAST,
            MENU
        }

        [Header("Menu")] 
        [SerializeField] private MenuManager m_menuManager;
        
        [Header("Raycast")]
        [SerializeField] private Collider m_collider;
        [SerializeField] private Transform m_leftRaycastOrigin;
        [SerializeField] private Transform m_rightRaycastOrigin;

        [SerializeField]
        private Strategy m_strategy = Strategy.MENU; 

        private ModeController m_modeController;
        bool m_paused = false;

        /// <summary>
        /// Menu events arrive under any strategy, but only the MENU strategy acts on them.
        /// </summary>
        void OnMenuManagerOpenChanged(bool p_open)
        {
            if (m_strategy == Strategy.MENU) {
                Pause(p_open);
            }
        }

        private void Awake()
        {
            m_modeController = GetComponent<ModeController>();
        }

        private void OnEnable()
        {
            if (m_menuManager) {
                m_menuManager.OnOpenChanged += OnMenuManagerOpenChanged;
            }
        }

        private void OnDisable()
        {
            if (m_menuManager) {
                m_menuManager.OnOpenChanged -= OnMenuManagerOpenChanged;
            }
        }

        private void Update()
        {
            if (m_strategy != Strategy.RAYCAST) {
                return;
            }

            // A missing collider or origin returns without calling Pause, so the paused state
            // stays as it was.
            if (!m_collider) {
                return;
            }
            
            Transform l_origin = m_modeController.Handedness == InteractorHandedness.Left
                ? m_leftRaycastOrigin
                : m_rightRaycastOrigin;
                
            if (!l_origin) {
                return;
            }
            
            // Collider.Raycast tests only this collider, with no distance limit; the origin
            // follows the controller's current hand.
            bool l_hit = m_collider.Raycast(new Ray(l_origin.position, l_origin.forward), out RaycastHit l_hitInfo, float.MaxValue);
            Pause(l_hit);
        }

        private void Pause(bool p_pause)
        {
            if (p_pause && !m_paused) {
                m_paused = true;
                m_modeController.PauseMode();
            }
            else if (!p_pause && m_paused) {
                m_paused = false;
                m_modeController.ResumeMode();
            }
        }
    }
}
