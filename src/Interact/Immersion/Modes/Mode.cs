/*
 * Base class for the immersion modes. A mode is enabled or disabled by switching its GameObject on
 * or off, and it is paused, or resumed with the hand it should use. Subclasses hook each of these
 * steps through the protected virtual methods. RegisterController stores the owning ModeController
 * for subclasses to use. Navigation start and stop call the pause and resume hooks without
 * changing IsPaused or the hand.
 */
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.Modes
{
    public class Mode : MonoBehaviour
    {
        [SerializeField] private HandedButton m_button;
        protected InteractorHandedness m_handedness;

        public HandedButton Button => m_button;
        
        public ModeController ModeController { get; private set; }

        public virtual bool StashableMode => false;

        /// <summary>
        /// Name of the input action map of the menu inputs that is on while this mode is active;
        /// null when the mode has none.
        /// </summary>
        public virtual string InputMapName { get; protected set; }

        /// <summary>
        /// The hand this mode was resumed with, under the active controller tracker's older name.
        /// </summary>
        protected ActiveControllerTracker.Controller m_activeHand => m_handedness == InteractorHandedness.Left
            ? ActiveControllerTracker.Controller.LEFT : ActiveControllerTracker.Controller.RIGHT;

        public void RegisterController(ModeController p_modeController)
        {
            ModeController = p_modeController;
            OnRegisterController(p_modeController);
        }

        protected virtual void OnRegisterController(ModeController p_modeController)
        {
        }

        public void EnableMode()
        {
            // The object is activated before OnEnableMode runs, and DisableMode runs OnDisableMode
            // before deactivating it, so both hooks run while the object is active.
            gameObject.SetActive(true);
            IsEnabled = true;
            OnEnableMode();
        }

        public void DisableMode()
        {
            IsEnabled = false;
            OnDisableMode();
            gameObject.SetActive(false);
        }

        protected virtual void OnEnableMode()
        {
        }

        protected virtual void OnDisableMode()
        {
        }

        public bool IsEnabled { get; private set; }
        public bool IsPaused { get; private set; }

        public void PauseMode()
        {
            IsPaused = true;
            OnPause();
        }

        public void ResumeMode(InteractorHandedness p_handedness)
        {
            // The hand is stored before OnResume runs, so overrides can read it.
            m_handedness = p_handedness;
            IsPaused = false;
            OnResume();
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// Calls the hook directly, so IsPaused stays false and an OnPause override can tell a
        /// navigation pause from a real pause.
        /// </summary>
        public virtual void OnNavigationStart()
        {
            OnPause();
        }

        public virtual void OnNavigationStop()
        {
            OnResume();
        }
    }
}
