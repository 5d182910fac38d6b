/*
 * Scales a menu handle to 1.1 while it is hovered and back to 1 on exit. It raises OnBeginGrab on
 * pointer press and OnEndGrab on release, so a listener can act on the span between the two.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;

namespace Interact.Immersion.VRMenu
{
    public class GrabMenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public event Action OnBeginGrab;
        public event Action OnEndGrab;
        public void OnPointerEnter(PointerEventData p_event)
        {
            transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        }

        public void OnPointerExit(PointerEventData p_event)
        { 
            transform.localScale = new Vector3(1f, 1f, 1f);        
        }

        public void OnPointerDown(PointerEventData p_event)
        {
            OnBeginGrab?.Invoke();
        }

        public void OnPointerUp(PointerEventData p_event)
        {
            OnEndGrab?.Invoke();
        }
    }
}
