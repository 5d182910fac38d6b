/*
 * Moves a single highlight image to whichever menu element the pointer enters. It resizes the
 * image to that element plus a margin, reparents it there, and plays a hover sound when one is
 * set. The image is hidden on exit and on enable. HoverMenuTarget components forward their pointer
 * events to this one shared item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Interact.Immersion.VRMenu
{
    public class HoverMenuItem : MonoBehaviour
    {
        [SerializeField] private Image m_image;
        [SerializeField] private Vector3 m_imageOffset;
        
        [SerializeField] private AudioSource m_hoverSource;
        [SerializeField] private AudioClip m_hoverClip; 
        
        public void OnEnable()
        {
            m_image.enabled = false;
        }

        public void OnPointerEnter(BaseEventData data)
        {
            // The cast requires pointer event data; any other BaseEventData would throw here.
            PointerEventData l_pointerEventData = (PointerEventData)data;
            m_image.enabled = true;
            
            GameObject l_hoveredObject = l_pointerEventData.pointerEnter;
            RectTransform l_hoveredRectTransform = null;
            
            
            if (l_hoveredObject != null)
            {
                l_hoveredRectTransform = l_hoveredObject.GetComponentInParent<RectTransform>();
            }
            
            if (l_hoveredRectTransform != null && l_hoveredRectTransform.GetComponent<HoverMenuTarget>() != null)
            {
                // Adds 18 units to each dimension; for example, a 200 by 40 target gives a 218 by
                // 58 highlight.
                float l_imageOffsetX = 18f;
                float l_imageOffsetY = 18f;
                float l_width = l_hoveredRectTransform.rect.width + l_imageOffsetX;
                float l_height = l_hoveredRectTransform.rect.height + l_imageOffsetY;

                m_image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, l_width);
                m_image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, l_height);
                
                transform.position = l_hoveredRectTransform.transform.position + m_imageOffset;
                // Reparenting with worldPositionStays set to true keeps the position just set,
                // while the highlight now moves with the hovered object.
                transform.SetParent(l_hoveredObject.transform, true);
            }
            else
            {
                // Without a HoverMenuTarget the image is neither resized nor reparented; with no
                // hovered object it shifts by m_imageOffset from where it already is.
                transform.position = (l_hoveredObject != null ? l_hoveredObject.transform.position : transform.position) + m_imageOffset;
            }
            
            if (m_hoverSource && m_hoverClip)
            {
                m_hoverSource.PlayOneShot(m_hoverClip);
            }
        }

        public void OnPointerExit(BaseEventData data)
        {
            m_image.enabled = false;
        }
    }
}
