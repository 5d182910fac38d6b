/*
 * Turns a left and a right XR button into a press-and-hold mode. Pressing the active hand's button
 * performs, releasing it cancels, and pressing the other hand's button moves the mode to that
 * hand. Update does nothing outside the span from OnResume to OnPause, and it handles at most one
 * of these actions per frame. Subclasses react through OnPerformed and OnCanceled. The hand is
 * kept in m_handedness and copied into the controller tracker, whose LockActiveController flag
 * blocks hand switching.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.Modes
{
    public abstract class ButtonMode : Mode
    {
        [SerializeField] private bool m_allowHandSwitch = true; 
        [SerializeField] private ActiveControllerTracker m_controllerTracker;
        [SerializeField] private XRInputButtonReader m_leftInput;
        [SerializeField] private XRInputButtonReader m_rightInput;
        [SerializeField] private UnityEvent m_onPerformed;
        [SerializeField] private UnityEvent m_onCancelled;
        [SerializeField] private UnityEvent m_onSwitched;
        
        public UnityEvent OnPerformedEvent => m_onPerformed;
        public UnityEvent OnCancelledEvent => m_onCancelled;
        public UnityEvent OnSwitchedEvent => m_onSwitched;

        protected ActiveControllerTracker ControllerTracker => m_controllerTracker;

        /// <summary>
        /// Picked from m_handedness, so it flips as soon as SwitchHands runs.
        /// </summary>
        private XRInputButtonReader ActiveInput
        {
            get => m_handedness == InteractorHandedness.Left 
                ? m_leftInput 
                : m_rightInput;
        }
        private XRInputButtonReader OtherInput
        {
            get => m_handedness == InteractorHandedness.Left 
                ? m_rightInput 
                : m_leftInput;
        }

        bool m_resumed;
        bool m_performing;
        /// <summary>
        /// Set when a hand switch asks for a perform; the next Update runs that perform, so the
        /// switch frame raises only the switched event.
        /// </summary>
        bool m_schedulePerform;

        void SwitchHands()
        {
            m_handedness = m_handedness == InteractorHandedness.Left ? InteractorHandedness.Right : InteractorHandedness.Left;
            m_controllerTracker.Handedness = m_handedness;
            m_onSwitched?.Invoke();
        }

        void Perform()
        {
            m_performing = true;
            m_onPerformed?.Invoke();
            OnPerformed();
        }

        void Cancel()
        {
            m_performing = false;
            m_onCancelled?.Invoke();
            OnCanceled();
        }

        protected virtual bool CanSwitchHands()
        {
            return !m_performing && m_allowHandSwitch && !m_controllerTracker.LockActiveController;
        }

        protected virtual bool PerformOnSwitch => false;

        protected virtual void Update()
        {
            if (!m_resumed)
                return;

            // Branch order matters: a scheduled perform comes first, then a press on the other
            // hand, then a press or a release on the active hand. Example: the right hand is
            // active, the left button is pressed and PerformOnSwitch is true; this frame switches
            // to the left hand, the next frame performs, and a later release of the left button
            // cancels.
            if (m_schedulePerform)
            {
                m_schedulePerform = false;
                Perform();
            }
            else if (CanSwitchHands() && OtherInput.ReadWasPerformedThisFrame())
            {
                SwitchHands();
                if (PerformOnSwitch)
                {
                    m_schedulePerform = true;
                }
            }else if (!m_performing && ActiveInput.ReadWasPerformedThisFrame())
            {
                Perform();
            }
            else if (m_performing && ActiveInput.ReadWasCompletedThisFrame())
            {
                Cancel();
            }
        }

        protected override void OnResume()
        {
            m_schedulePerform = false;
            m_performing = false;
            m_resumed = true;
            m_controllerTracker.Handedness = m_handedness;
        }

        protected override void OnPause()
        {
            m_schedulePerform = false;
            m_resumed = false;
            // Only the subclass hook runs here; the cancelled UnityEvent is not raised when a
            // pause ends a hold.
            if (m_performing)
            {
                m_performing = false;
                OnCanceled();
            }
        }

        protected virtual void OnPerformed()
        {
        }

        protected virtual void OnCanceled()
        {
        }
    }
}
