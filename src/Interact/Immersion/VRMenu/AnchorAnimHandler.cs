/*
 * Forwards pointer enter and exit over this UI element to the assigned AnchorVisuals. That field
 * is hidden in the Inspector, so it is set from code; while it is unset, events are ignored.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using Interact.Immersion.XRITK;

namespace Interact.Immersion.VRMenu
{
    public class AnchorAnimHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [HideInInspector] public AnchorVisuals m_anchorVisuals;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (m_anchorVisuals != null)
            {
                m_anchorVisuals.OnAnchorEnter();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (m_anchorVisuals != null)
            {
                m_anchorVisuals.OnAnchorExit();
            }
        }
    }
}
