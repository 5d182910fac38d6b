/*
 * Keeps the list of modes and the active mode, and wires each mode's button so that a click from
 * either hand activates that mode with the clicking hand's handedness. At Start every configured
 * mode is registered, then the starting mode is enabled with the current Handedness value. Pause
 * and resume calls are forwarded to the active mode, if there is one. A stack of stashed mode and
 * handedness pairs lets Unstash re-enable the most recent entry through the three-argument
 * EnableMode, with its flag set to true.
 */
using Interact.Immersion.Modes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.VRMenu
{
    public partial class ModeController : MonoBehaviour
    {
        [Header("Modes")]
        [SerializeField]
        private Mode m_startingMode;

        [SerializeField]
        private Mode[] m_modes;

        [Header("Inputs")]
        [SerializeField]
        private InputActionAsset m_menuInputs;

        /// <summary>
        /// The stash is last in, first out; Unstash on an empty stack does nothing.
        /// </summary>
        private readonly Stack<ModeStash> m_stash = new Stack<ModeStash>();

        public InteractorHandedness Handedness { get; private set; }

        public Mode ActiveMode { get; private set; }

        private bool m_rayBlock;
        private bool m_paused;
        public event Action<Mode> OnModeChanged;

        private void Start()
        {
            foreach (Mode t_mode in m_modes)
            {
                RegisterMenuMode(t_mode);
            }
            EnableMode(Handedness, m_startingMode);
        }

        public void PauseMode()
        {
            m_paused = true;
            // m_paused is set even when no mode is active; the Unity object check skips only the
            // forwarding.
            if (ActiveMode)
            {
                ActiveMode.PauseMode();
            }
        }

        public void ResumeMode()
        {
            ResumeMode(this.Handedness);
        }

        /// <summary>
        /// The given handedness goes to the mode only; the stored Handedness property is not
        /// changed here.
        /// </summary>
        public void ResumeMode(InteractorHandedness p_handedness)
        {
            m_paused = false;
            if (ActiveMode)
            {
                ActiveMode.ResumeMode(p_handedness);
            }
        }

        private void RegisterMenuMode(Mode p_mode)
        {
            // A mode without a button gets neither a click listener nor RegisterController, so a
            // click can never activate it.
            if (p_mode.Button != null)
            {
                // The lambda captures this iteration's p_mode, so each button enables its own mode
                // with the handedness of the controller that clicked.
                p_mode.Button.m_onHandedClick.AddListener((InteractorHandedness p_activeController) =>
                {
                    EnableMode(p_activeController, p_mode);
                });

                p_mode.RegisterController(this);
            }
        }

        public void EnableMode(InteractorHandedness p_handedness, Mode p_mode)
        {
            // The public path passes false; Unstash is the path that passes true.
            EnableMode(p_handedness, p_mode, false);
        }

        public void Unstash()
        {
            if (m_stash.TryPop(out ModeStash t_stashedMode))
            {
                EnableMode(t_stashedMode.handedness, t_stashedMode.mode, true);
            }
        }

        /// <summary>
        /// Immutable pair, so a stashed entry is restored with exactly the mode and handedness that
        /// were pushed.
        /// </summary>
        private readonly struct ModeStash
        {
            public readonly Mode mode;
            public readonly InteractorHandedness handedness;

            public ModeStash(Mode p_mode, InteractorHandedness p_handedness)
            {
                this.mode = p_mode;
                this.handedness = p_handedness;
            }
        }
    }
}
