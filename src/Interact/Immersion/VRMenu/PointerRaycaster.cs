/*
 * Event-system raycaster that casts along a ray set from code (Position and Direction), not from a
 * screen pointer. Raycast runs a physics RaycastAll up to InteractionDistance, restricted to the
 * event camera's culling mask when a camera is set, sorts hits by distance and keeps hits on
 * colliders tagged "UIFramework" or on the "UI" layer, except those that CheckMasking finds
 * clipped by a parent Mask. Registration with the event system is tied to InRaycasterManager, not
 * to the component's enable state: the enable and disable overrides forward to the base only while
 * the flag is set, and changing the flag calls them directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Interact.Immersion.VRMenu
{
    public class PointerRaycaster : BaseRaycaster, IPointer
    {
        private Vector3 m_position = Vector3.zero;
        private Vector3 m_direction = Vector3.forward;
        /// <summary>
        /// Default reach of 2 world units; hits farther along the ray are ignored.
        /// </summary>
        private float m_interactionDistance = 2.0f;
        private Camera m_eventCamera;
        private bool m_isActive = true;
        private bool m_inRaycasterManager;
        public bool IsActive { get => m_isActive; set => m_isActive = value; }
        public float InteractionDistance { get => m_interactionDistance; set => m_interactionDistance = value; }
        public bool InRaycasterManager { 
            get 
            { 
                return m_inRaycasterManager; 

            } 
            set 
            {
                // Setting the same value again returns early, so the base enable or disable is
                // never called twice in a row.
                if (value == m_inRaycasterManager)
                    return;
                // The base enable and disable add this raycaster to, or remove it from, the list
                // the event system queries.
                if (value)
                    base.OnEnable();
                else
                    base.OnDisable(); 
                m_inRaycasterManager = value; 
            } 
        }

        public Vector3 Position { get => m_position; set => m_position = value; }
        public Vector3 Direction { get => m_direction; set => m_direction = value; }
        public GameObject Creator { get; set; }

        public override void Raycast(PointerEventData p_eventData, List<RaycastResult> p_resultAppendList)
        {
            Ray t_ray = new Ray(m_position, m_direction);
            RaycastHit[] t_hits;

            // Hits can contain the LaserPointer which needs a camera, or Menus which don't. 
            if(m_eventCamera != null)
                 t_hits = Physics.RaycastAll(t_ray, m_interactionDistance, m_eventCamera.cullingMask);
            else
                t_hits = Physics.RaycastAll(t_ray, m_interactionDistance);

            // RaycastAll returns hits in no guaranteed order, so they are sorted nearest first;
            // fewer than two hits need no sort.
            if (t_hits.Length > 1)
            {
                Array.Sort(t_hits, (RaycastHit r1, RaycastHit r2) =>
                {
                    return r1.distance.CompareTo(r2.distance);
                });
            }
            if(t_hits.Length > 0)
            {
                for (int i = 0, l = t_hits.Length; i < l; i++)
                {
                    // If no layer is named "UI", NameToLayer returns -1 and only the tag test can
                    // match.
                    if (t_hits[i].collider.CompareTag("UIFramework") || t_hits[i].collider.gameObject.layer == LayerMask.NameToLayer("UI")
                        )
                    {
                        // Index is the list count before the add, which is this result's position
                        // once it is appended.
                        RaycastResult t_result = new RaycastResult
                        {
                            gameObject = t_hits[i].collider.gameObject,
                            module = this,
                            distance = t_hits[i].distance,
                            index = p_resultAppendList.Count,
                            worldPosition = t_hits[i].point,
                            worldNormal = t_hits[i].normal
                        };

                        // A true result means the hit point lies outside its parent Mask, so the
                        // hit is dropped.
                        if (!CheckMasking(t_result))
                        {
                            p_resultAppendList.Add(t_result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unity calls this on enable, but registration happens here only once InRaycasterManager
        /// is set.
        /// </summary>
        protected override void OnEnable()
        {
            if (InRaycasterManager)
            {
                base.OnEnable();
            }
        }

        protected override void OnDisable()
        {
            if (InRaycasterManager)
            {
                base.OnDisable();
            }
        }

        public override Camera eventCamera
        {
            get
            {
                // This is null until SetEventCamera is called, which also switches Raycast to the
                // camera's culling mask.
                return m_eventCamera;
            }
        }

        public void SetEventCamera(Camera p_cam)
        {
            m_eventCamera = p_cam;
        }

        private bool CheckMasking(RaycastResult p_result)
        {
            // Without a camera the hit cannot be projected to screen space, so it is treated as
            // not masked.
            if (m_eventCamera == null)
            {
                return false;
            }

            MaskableGraphic t_graphic = p_result.gameObject.GetComponent<MaskableGraphic>();

            if (t_graphic == null)
            {
                // Controls without a graphic of their own fall back to the Selectable's target
                // graphic.
                Selectable t_selectable = p_result.gameObject.GetComponent<Selectable>();

                if (t_selectable != null && t_selectable.targetGraphic != null)
                {
                    t_graphic = t_selectable.targetGraphic.GetComponent<MaskableGraphic>();
                }
            }

            if (t_graphic != null)
            {
                // A non-maskable graphic, or no graphic at all, is never considered masked.
                if (!t_graphic.maskable)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // The nearest Mask on the object or its parents is the one tested.
            Mask t_masks = p_result.gameObject.GetComponentInParent<Mask>();

            if (t_masks != null)
            {
                // The world hit point is projected to screen space and tested against the mask
                // rectangle; inside means visible (false), outside means clipped (true).
                if (RectTransformUtility.RectangleContainsScreenPoint(t_masks.rectTransform, m_eventCamera.WorldToScreenPoint(p_result.worldPosition), m_eventCamera))
                {
                    return false;
                }
                
                return true;
            }
            
            return false;
        }
    }
}
