/*
 * Makes a Toggle use its selected color as its normal color while it is on, so the on state shows
 * even when the toggle is not selected. When it is off, the original normal color is restored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interact.Immersion.VRMenu
{
    public class HeaderToggleColorHandle : MonoBehaviour
    {
        private Color m_originalNormalColor;
        private Color m_selectedColor;

        private Toggle m_toggle;
        

        private void Start()
        {
            m_toggle = GetComponent<Toggle>();
            // Both colors are captured once before any change, so later swaps never lose the
            // original normal color.
            m_originalNormalColor = m_toggle.colors.normalColor; 
            m_selectedColor = m_toggle.colors.selectedColor;
            
            m_toggle.onValueChanged.AddListener(UpdateToggleColor);
            
            // Applied once at start so a toggle that begins on shows its color immediately.
            UpdateToggleColor(m_toggle.isOn);
        }

        private void UpdateToggleColor(bool isOn)
        {
            if (isOn)
            {
                var colors = m_toggle.colors;
                colors.normalColor = m_selectedColor;
                m_toggle.colors = colors;
            }
            else
            {
                var colors = m_toggle.colors;
                colors.normalColor = m_originalNormalColor;
                m_toggle.colors = colors;
            }
        }
    }
}
