/*
 * In each LateUpdate, decides whether the ray's current hit is a valid teleport target and of what
 * kind, and GetTeleportRequest turns that target into a TeleportRequest. Point-cloud hits from
 * TryOctopclRaycast are tried before ordinary Unity collider hits. A collider under a
 * BaseTeleportationInteractable on a matching interaction layer is classed separately, and other
 * surfaces must pass the slope test. While teleportation is disabled, the target is invalid and
 * the ray blocker object is destroyed.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace Interact.Immersion.Locomotion
{
    public class TeleportationRaycastSource : Interaction.UniversalRaycastSource
    {
        public enum TargetState
        {
            INVALID,
            COLLIDER,
            POINT_CLOUD,
            TELEPORT_INTERACTABLE,
        }
        
        [SerializeField]
        private float m_maxSlopeAngle = 45.0f;
        
        /// <summary>
        /// Changing the state calls ResetFilter; setting the same state again does nothing.
        /// </summary>
        private TargetState m_targetState = TargetState.INVALID;
        
        public TargetState targetState
        {
            get => m_targetState;
            private set
            {
                if (m_targetState == value)
                {
                    return;
                }
                m_targetState = value;
                ResetFilter();
            }
        }
        
        private GameObject m_hoveredObject;
        
        private GameObject m_rayBlocker;
        
        public event System.Action<GameObject> OnHoveredObject;
        /// <summary>
        /// Raises OnHoveredObject only when the object changes, including when it changes to null.
        /// </summary>
        public GameObject HoveredObject
        {
            get => m_hoveredObject;
            set
            {
                if (m_hoveredObject == value)
                {
                    return;
                }
                m_hoveredObject = value;
                OnHoveredObject?.Invoke(m_hoveredObject);
            }
        }

        public override bool targetIsValid => targetState != TargetState.INVALID;
        public bool TeleportationEnabled { get; set; } = false;

        private void LateUpdate()
        {
            if (!TeleportationEnabled)
            {
                if (m_rayBlocker)
                {
                    Destroy(m_rayBlocker);
                    m_rayBlocker = null;
                }
                targetState = TargetState.INVALID;
                HoveredObject = null;
                return;
            }

            if (!m_rayBlocker)
            {
                m_rayBlocker = CreateBlocker();
            }
            
            // The blocker is hidden before raycasting and shown again only for a point-cloud hit.
            m_rayBlocker.SetActive(false);
            
            if (TryOctopclRaycast(out var octopclHit))
            {
                UpdateHit(octopclHit);
                if (m_rayBlocker)
                {
                    m_rayBlocker.SetActive(true);
                    // Placed at the point-cloud hit and faced along its normal.
                    m_rayBlocker.transform.position = hit.point;
                    m_rayBlocker.transform.rotation = UnityEngine.Quaternion.LookRotation(hit.normal);
                }
                targetState = ValidateSlope() ? TargetState.POINT_CLOUD : TargetState.INVALID;
                HoveredObject = hit.transform.gameObject;
            }
            else if (TryUnityRaycast(out var unityHit))
            {
                UpdateHit(unityHit);
                var teleportationInteractable = hit.collider.GetComponentInParent<BaseTeleportationInteractable>();
                if (teleportationInteractable)
                {
                    // The two layer masks must share at least one bit: 0b0101 and 0b0100 match,
                    // while 0b0010 and 0b0100 do not.
                    if ((teleportationInteractable.interactionLayers.value & RayInteractor.interactionLayers.value) != 0)
                    {
                        targetState = TargetState.TELEPORT_INTERACTABLE;
                        HoveredObject = hit.collider.gameObject;
                        // Returns before the slope test, so teleport interactables are accepted at
                        // any angle.
                        return;
                    }
                }
                targetState = ValidateSlope() ? TargetState.COLLIDER : TargetState.INVALID;
                HoveredObject = hit.collider.gameObject;
            }
            else
            {
                targetState = TargetState.INVALID;
                HoveredObject = null;
            }
        }

        /// <summary>
        /// Accepts surfaces facing up or down within m_maxSlopeAngle. With 45, a normal 30° from up
        /// passes, while a wall whose normal is 90° from both up and down is rejected.
        /// </summary>
        private bool ValidateSlope()
        {
            var up = UnityEngine.Vector3.Angle(hit.normal, UnityEngine.Vector3.up);
            var down = UnityEngine.Vector3.Angle(hit.normal, -UnityEngine.Vector3.up);
            return up <= m_maxSlopeAngle || down <= m_maxSlopeAngle;
        }

        public void ResetHit()
        {
            // Replaces the current hit with a default UniversalRaycastHit.
            UpdateHit(new Interact.Tools.UniversalRaycastHit());
        }

        public bool GetTeleportRequest(out TeleportRequest p_request)
        {
            p_request = new TeleportRequest();
            if (!TeleportationEnabled)
            {
                return false;
            }
            // TELEPORT_INTERACTABLE yields no request; only point-cloud and collider targets do.
            switch (targetState)
            {
                case TargetState.POINT_CLOUD:
                case TargetState.COLLIDER:
                    break;
                default:
                    return false;
            }
            p_request.destinationPosition = hit.point;
            // Faces along the ray's forward direction projected onto the hit surface, with the
            // surface normal as up.
            p_request.destinationRotation = UnityEngine.Quaternion.LookRotation(
                UnityEngine.Vector3.ProjectOnPlane(RayInteractor.transform.forward, hit.normal),
                hit.normal);
            return true;
        }
    }
}
