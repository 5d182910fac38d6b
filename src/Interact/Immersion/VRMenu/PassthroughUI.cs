/*
 * Toggles the global passthrough state from a button and keeps an image in step with it, showing
 * the on or off sprite. Listeners are added in OnEnable and removed in OnDisable. The image is
 * also refreshed on enable, so it matches any state change made while this component was disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interact.Immersion.VRMenu
{
    public class PassthroughUI : MonoBehaviour
    {
        [SerializeField]
        private Sprite m_onSprite;

        [SerializeField]
        private Sprite m_offSprite;

        [SerializeField]
        private Button m_button;

        [SerializeField]
        private Image m_image;

        protected void OnEnable()
        {
            m_button.onClick.AddListener(OnClick);
            Passthrough.OnToggle += OnToggle;

            RefreshImage(Passthrough.PassthroughEnabled);
        }

        protected void OnDisable()
        {
            m_button.onClick.RemoveListener(OnClick);
            Passthrough.OnToggle -= OnToggle;
        }

        private void OnClick()
        {
            Passthrough.Toggle();
        }

        private void OnToggle(bool p_passthrough)
        {
            this.RefreshImage(p_passthrough);
        }

        private void RefreshImage(bool p_passthrough)
        {
            // The image is optional; without it, clicks still toggle passthrough.
            if (!m_image)
            {
                return;
            }

            Sprite t_sprite = p_passthrough ? m_onSprite : m_offSprite;
            // When the sprite for the current state is unset, the image is hidden instead of
            // keeping the previous sprite.
            if (!t_sprite)
            {
                m_image.enabled = false;
                return;
            }

            m_image.sprite = t_sprite;
            m_image.enabled = true;
        }
    }
}
