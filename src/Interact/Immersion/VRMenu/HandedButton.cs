using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.VRMenu
{
    /// <summary>
    /// A menu button that tells which hand clicked it: the hand of the interactor above the
    /// pointer whose ray hit the button (a menu pointer's Creator, else the raycaster itself).
    /// None when no interactor is found.
    /// </summary>
    public class HandedButton : MonoBehaviour, IPointerClickHandler
    {
        [Serializable]
        public class HandedClickEvent : UnityEvent<InteractorHandedness> { }

        public HandedClickEvent m_onHandedClick = new HandedClickEvent();

        public void OnPointerClick(PointerEventData p_eventData)
        {
            m_onHandedClick.Invoke(GetHandedness(p_eventData));
        }

        private static InteractorHandedness GetHandedness(PointerEventData p_eventData)
        {
            BaseRaycaster t_module = p_eventData?.pointerCurrentRaycast.module;
            if (t_module == null)
            {
                return InteractorHandedness.None;
            }

            GameObject t_source = t_module is IPointer t_pointer && t_pointer.Creator != null ? t_pointer.Creator : t_module.gameObject;
            IXRInteractor t_interactor = t_source.GetComponentInParent<IXRInteractor>();
            return t_interactor != null ? t_interactor.handedness : InteractorHandedness.None;
        }
    }
}
