/*
 * Abstract base for components that raycast from an XR ray interactor and keep the latest hit
 * along with a smoothed surface normal. Subclasses store results through UpdateHit, reseed the
 * smoothing with ResetFilter and define targetIsValid. The base Update feeds the stored normal to
 * a One Euro filter every frame, and filteredHit returns the stored hit with the filtered normal.
 * Hits come either from the physics manager's point-cloud scene along the interactor's sampled
 * line, or from the interactor's own Unity raycast.
 */
using Interact.Immersion.XRITK;
using Interact.Simulation;
using Interact.Tools;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using xde.unity;

namespace Interact.Immersion.Interaction
{
    public abstract class UniversalRaycastSource : MonoBehaviour
    {
        [SerializeField]
        private XRRayInteractor m_xrRayInteractor;

        private OctopclRaycastScene m_raycastScene;
        private Vector3[] m_curveSamplePoints;

        private OneEuroFilterVector3 m_hitNormalFilter;

        public XRRayInteractor RayInteractor => m_xrRayInteractor;

        public UniversalRaycastHit hit { get; private set; }
        public UniversalRaycastHit filteredHit
        {
            get
            {
                // UniversalRaycastHit is a struct, so this edits a copy and the stored raw normal
                // stays unchanged.
                var value = hit;
                value.normal = m_hitNormalFilter.lastFilteredValue;
                return value;
            }
        }

        public abstract bool targetIsValid { get; }

        protected GameObject CreateBlocker()
        {
            var blockerGo = new GameObject($"{GetType().Name}RaycastBlock");
            blockerGo.transform.SetParent(transform);
            var col = blockerGo.AddComponent<BoxCollider>();
            col.center = Vector3.zero;
            // A thin box, 2 x 2 and 0.02 deep, on this object's layer, left inactive for the
            // subclass to switch on.
            col.size = new Vector3(2.0f, 2.0f, 0.02f);
            blockerGo.layer = gameObject.layer;
            blockerGo.SetActive(false);
            return blockerGo;
        }
        
        protected void UpdateHit(UniversalRaycastHit p_hit)
        {
            hit = p_hit;
        }

        protected void ResetFilter()
        {
            // Starts the filter at the current raw normal so it does not ease in from an old
            // value.
            m_hitNormalFilter.Initialize(hit.normal);
        }

        protected virtual void Awake()
        {
            m_raycastScene = InteractPhysicsManager.Instance.RaycastScene;
            // Sample buffer reused by every line sampling call.
            m_curveSamplePoints = new Vector3[200];
            m_hitNormalFilter = new OneEuroFilterVector3(Vector3.up, 0.1f, 0.02f);
        }

        protected virtual void Update()
        {
            // Subclasses that override Update must call this base to keep the filter running.
            m_hitNormalFilter.Filter(hit.normal, Time.deltaTime);
        }

        public bool TryOctopclRaycast(out UniversalRaycastHit p_hit)
        {
            p_hit = default;
            
            if (m_raycastScene == null)
            {
                return false;
            }
            
            m_xrRayInteractor.GetLinePoints(ref m_curveSamplePoints, out _);
            // Only the first returned hit is used; its collider is null when that transform has
            // none.
            var hits = m_raycastScene.Raycast(gameObject.GetInstanceID(), m_curveSamplePoints);
            if (hits.Length == 0)
            {
                return false;
            }

            p_hit = new UniversalRaycastHit()
            {
                point = hits[0].point,
                transform = hits[0].transform,
                collider = hits[0].transform.GetComponent<Collider>(),
                normal = hits[0].normal,
                distance = hits[0].distance
            };
            return true;
        }
        
        public bool TryUnityRaycast(out UniversalRaycastHit p_hit)
        {
            p_hit = default;
            
            if (!m_xrRayInteractor.TryGetCurrent3DRaycastHit(out var rayHit))
            {
                return false;
            }
            p_hit = new UniversalRaycastHit()
            {
                point = rayHit.point,
                transform = rayHit.collider.transform,
                collider = rayHit.collider,
                normal = rayHit.normal,
                distance = rayHit.distance
            };
            return true;
        }
    }
}
