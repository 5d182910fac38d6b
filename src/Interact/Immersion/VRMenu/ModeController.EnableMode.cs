using Interact.Immersion.Modes;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.VRMenu
{
    public partial class ModeController
    {
        /// <summary>
        /// Makes p_mode the active mode for the hand that chose it: the mode left is paused and
        /// disabled, the new one enabled and resumed with that hand (or left paused while the
        /// controller is paused), and OnModeChanged is raised. Going from a mode that is not
        /// stashable to a stashable one (teleport) stashes the mode left with its hand, so Unstash
        /// brings it back; a switch made by Unstash stashes nothing. Each mode's input map of
        /// m_menuInputs, when it names one, is on only while the mode is active.
        /// </summary>
        private void EnableMode(InteractorHandedness p_handedness, Mode p_mode, bool p_fromStash)
        {
            if (p_mode == null)
            {
                return;
            }

            Mode t_previous = ActiveMode;

            // Choosing the active mode again only moves it to the hand that chose it.
            if (t_previous == p_mode)
            {
                if (Handedness != p_handedness)
                {
                    Handedness = p_handedness;
                    p_mode.PauseMode();
                    if (!m_paused)
                    {
                        p_mode.ResumeMode(p_handedness);
                    }
                }
                return;
            }

            if (t_previous != null)
            {
                if (!p_fromStash && p_mode.StashableMode && !t_previous.StashableMode)
                {
                    m_stash.Push(new ModeStash(t_previous, Handedness));
                }

                t_previous.PauseMode();
                t_previous.DisableMode();
                SetInputMap(t_previous, false);
            }

            Handedness = p_handedness;
            ActiveMode = p_mode;

            SetInputMap(p_mode, true);
            p_mode.EnableMode();
            if (m_paused)
            {
                p_mode.PauseMode();
            }
            else
            {
                p_mode.ResumeMode(p_handedness);
            }

            OnModeChanged?.Invoke(p_mode);
        }

        private void SetInputMap(Mode p_mode, bool p_enabled)
        {
            if (m_menuInputs == null || string.IsNullOrEmpty(p_mode.InputMapName))
            {
                return;
            }

            var t_map = m_menuInputs.FindActionMap(p_mode.InputMapName);
            if (t_map == null)
            {
                return;
            }

            if (p_enabled)
            {
                t_map.Enable();
            }
            else
            {
                t_map.Disable();
            }
        }
    }
}
