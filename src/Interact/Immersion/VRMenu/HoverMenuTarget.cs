/*
 * Relays this element's pointer enter and exit to a shared HoverMenuItem, so one highlight serves
 * many targets. HoverMenuItem also checks for this component to size itself to the element, and
 * events are dropped when no item is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Interact.Immersion.VRMenu
{
    public class HoverMenuTarget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private HoverMenuItem m_hoverMenuItem;
        
        public HoverMenuItem HoverMenuItem
        {
            get => m_hoverMenuItem;
            set => m_hoverMenuItem = value;
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            if (m_hoverMenuItem != null)
            {
                m_hoverMenuItem.OnPointerEnter(p_eventData);
            }
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            if (m_hoverMenuItem != null)
            {
                m_hoverMenuItem.OnPointerExit(p_eventData);
            }
        }
    }
}
