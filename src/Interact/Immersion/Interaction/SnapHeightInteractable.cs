/*
 * Lets a ray interactor drag an object over surfaces, keeping the grabbed point a small height
 * above whatever the ray hits. On select it records where the ray touched the object, in the
 * target's local space, and disables the object's colliders. Each Update while selected it
 * raycasts, computes where the target must be for that point to sit above the hit, and eases
 * toward it. Release clears the interactor and re-enables the colliders, which stops the updates.
 */
using Interact.Immersion.XRITK;
using Interact.Tools;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion.Interaction
{
    public class SnapHeightInteractable : XRBaseInteractable
    {
        [SerializeField] 
        private float m_snapHeight = 0.01f;
        
        [SerializeField] 
        private float m_raycastDistance = 100.0f;
        
        [SerializeField] 
        private float m_lerpSpeed = 10.0f;
        
        [SerializeField]
        private Transform m_target;

        [SerializeField]
        private bool m_hitPointClouds;
        
        private XRRayInteractor m_interactor;
        private Vector3 m_attachPointInTargetSpace;
        private Vector3 m_targetPosition;
        private UniversalRaycastHit? m_hit;
        
        protected override void Awake()
        {
            base.Awake();
            
            if (!m_target)
            {
                m_target = transform;
            }
        }

        protected void Update()
        {
            // Set only while a ray interactor holds the object.
            if (!m_interactor)
            {
                return;
            }

            m_hit = Raycast();
            if (m_hit.HasValue)
            {
                var hitPoint = m_hit.Value.point;
                // TransformVector turns the stored local offset into a world offset with the
                // target's current rotation and scale. Subtracting it puts the grabbed point, not
                // the pivot, m_snapHeight above the hit.
                m_targetPosition = hitPoint + m_snapHeight * Vector3.up - m_target.TransformVector(m_attachPointInTargetSpace);
            }
            else
            {
                // With no hit, the target heads to the far end of the ray, m_raycastDistance along
                // it.
                m_targetPosition = m_interactor.rayOriginTransform.position + m_interactor.rayOriginTransform.forward * m_raycastDistance;
            }

            // Example: m_lerpSpeed 10 at 60 fps closes about 0.17 of the remaining gap per frame;
            // a speed of zero or less moves straight to the goal.
            m_target.position = Vector3.Lerp(m_target.position, m_targetPosition,
                m_lerpSpeed > 0.0f ? Time.deltaTime * m_lerpSpeed : 1.0f);
            
        }

        protected override void OnSelectEntered(SelectEnterEventArgs p_args)
        {
            base.OnSelectEntered(p_args);
            
            var interactor = p_args.interactorObject as XRRayInteractor;
            // Other interactor types select the object without dragging it, and its colliders stay
            // enabled.
            if (interactor == null)
            {
                return;
            }
            
            m_interactor = interactor;
            var initialGrabPoint = m_interactor.TryGetCurrent3DRaycastHit(out var hit) ? hit.point : m_target.position;
            m_attachPointInTargetSpace = m_target.InverseTransformPoint(initialGrabPoint);
            
            // Disabled so the drag ray cannot hit the dragged object itself.
            EnableColliders(false);
        }

        protected override void OnSelectExited(SelectExitEventArgs p_args)
        {
            base.OnSelectExited(p_args);

            m_interactor = null;
            
            EnableColliders(true);
        }

        private void EnableColliders(bool p_enable)
        {
            foreach (var col in colliders)
            {
                col.enabled = p_enable;
            }
        }

        private UniversalRaycastHit? Raycast()
        {
            if (!m_interactor)
            {
                return null;
            }
            var ray = new Ray(m_interactor.rayOriginTransform.position, m_interactor.rayOriginTransform.forward);
            // Point-cloud hits are tried first when enabled, then Unity physics; both use the
            // interactor's raycast mask.
            if (m_hitPointClouds && UniversalRaycast.Raycast(ray, out var hit, m_raycastDistance, m_interactor.raycastMask))
            {
                return hit;
            }

            if (Physics.Raycast(ray, out var unityHit, m_raycastDistance, m_interactor.raycastMask))
            {
                return new UniversalRaycastHit(unityHit);
            }

            return null;
        }
        
        protected void OnDrawGizmos()
        {
            if (!m_hit.HasValue)
            {
                return;
            }

            Gizmos.color = Color.red;
            Gizmos.DrawSphere(m_hit.Value.point, 0.1f);
        }
    }
}
