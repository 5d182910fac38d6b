using UnityEngine;

namespace Interact.Immersion.XRITK
{
    /// <summary>
    /// Visuals of a teleportation anchor: its highlight is shown while the menu entry of the
    /// anchor is hovered, so the user sees where that entry would teleport to.
    /// </summary>
    public class AnchorVisuals : MonoBehaviour
    {
        [SerializeField] private GameObject m_highlight;

        public bool IsHovered { get; private set; }

        private void OnEnable()
        {
            SetHighlight(false);
        }

        public void OnAnchorEnter()
        {
            SetHighlight(true);
        }

        public void OnAnchorExit()
        {
            SetHighlight(false);
        }

        private void SetHighlight(bool p_hovered)
        {
            IsHovered = p_hovered;
            if (m_highlight)
            {
                m_highlight.SetActive(p_hovered);
            }
        }
    }
}
