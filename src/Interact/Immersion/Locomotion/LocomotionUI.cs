/*
 * Shows the locomotion mode on a label and cycles the mode when the button is clicked. The label
 * is rebuilt on enable and whenever the mode or the passthrough state changes, since its wording
 * depends on both. All three subscriptions are removed on disable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interact.Immersion.Locomotion
{
    public class LocomotionUI : MonoBehaviour
    {
        [SerializeField] private Text m_text;
        [SerializeField] private Button m_button;
        [SerializeField] private LocomotionController m_controller;

        private void OnEnable()
        {
            m_button.onClick.AddListener(OnClick);
            m_controller.OnModeChanged += OnModeChanged;
            Passthrough.OnToggle += OnPassthroughToggle;

            UpdateText();
        }

        private void OnDisable()
        {
            m_button.onClick.RemoveListener(OnClick);
            m_controller.OnModeChanged -= OnModeChanged;
            Passthrough.OnToggle -= OnPassthroughToggle;
        }

        private void OnClick()
        {
            m_controller.CycleMode();
        }

        private void OnPassthroughToggle(bool p_passthrough)
        {
            UpdateText();
        }

        private void OnModeChanged(LocomotionMode p_mode)
        {
            UpdateText();
        }

        private void UpdateText()
        {
            // In passthrough, WALK reads as HORIZONTAL and FLY as FREE; any other mode, such as
            // TELEPORT, shows its enum name.
            if (Passthrough.PassthroughEnabled)
            {
                string modeString = m_controller.CurrentMode switch
                {
                    LocomotionMode.WALK => "HORIZONTAL",
                    LocomotionMode.FLY => "FREE",
                    _ => m_controller.CurrentMode.ToString()
                };
                m_text.text = $"DRAG MODE : {modeString}";
            }
            else
            {
                m_text.text = "NAVIGATION MODE : " + m_controller.CurrentMode;
            }
        }
    }
}
