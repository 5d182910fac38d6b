/*
 * Casts a ray each frame along this object's forward axis, up to a set length, and draws a
 * two-point line plus a hit marker from the result. Refresh chooses between UniversalRaycast and
 * the physics raycast, and stores the hit, end point and length that the public properties expose.
 * It raises NewObjectHit when the hit transform changes, and it can move the marker onto a point
 * from Snap. SetActive must be called with true before anything is drawn, since Update does
 * nothing while inactive.
 */
using System;
using Interact.Tools;
using UnityEngine;
using xde.unity;

namespace Interact.Immersion.Tools
{
    public class LaserPointer : MonoBehaviour
    {
        [Header("Laser")]
        [SerializeField] LineRenderer m_laser = null;
        [SerializeField] private GameObject m_hitPoint = null;

        [Header("Raycast")]
        [SerializeField, Min(0), Tooltip("Length of raycast")] private float m_length = 10.0f;
        /// <summary>
        /// The default leaves out Unity's built-in layer 2, Ignore Raycast.
        /// </summary>
        [SerializeField] private LayerMask m_mask = ~(1 << 2);

        [Header("Options")]
        [SerializeField] private bool m_hitPointClouds = true;
        [SerializeField] private bool m_snapToShapes = false;

        public bool SnapToShapes
        {
            get => m_snapToShapes;
            set => m_snapToShapes = value;
        }

        /// <summary>
        /// Raised from Refresh with the newly hit transform.
        /// </summary>
        public Action<Transform> NewObjectHit;

        private bool m_hasHit;
        private UniversalRaycastHit m_hit;
        private OctopclRaycastScene m_scenePcl = null;
        private Transform m_lastHitObject = null;
        private Snap.SnapPoint m_firstSnapPoint = null;
        private Snap.SnapPoint m_currentSnapPoint = null;
        private Vector3 m_endPoint;
        private float m_currentLength;
        private bool m_isActive;
        private Renderer m_hitPointRenderer;
        private Camera m_cachedCamera = null;

        public UniversalRaycastHit CurrentHit => m_hit;
        public bool HasHit => m_hasHit;
        public Snap.SnapPoint FirstSnapPoint
        {
            get => m_firstSnapPoint;
            set => m_firstSnapPoint = value;
        }
        public Snap.SnapPoint CurrentSnapPoint => m_currentSnapPoint;
        public Vector3 EndPoint => m_endPoint;
        public float CurrentLength => m_currentLength;
        public bool IsActive => m_isActive;

        public float MaxLength
        {
            get => m_length;
            set => m_length = value;
        }

        void Awake()
        {
            m_hitPointRenderer = m_hitPoint.GetComponent<Renderer>();

            // Only the first scene found is used, and its server is started here. Without one,
            // m_scenePcl stays null.
            var clouds = FindObjectsByType<OctopclRaycastScene>(FindObjectsSortMode.None);
            if (clouds.Length > 0)
            {
                m_scenePcl = clouds[0];
                m_scenePcl.StartServer();
            }
            else
                Debug.LogWarning("Could not find octopcl raycast scene. Please recreate [InteractManager]");
        }

        void Update()
        {
            if (!IsActive) return;

            // Camera.main is cached once and passed to Snap for snapping.
            if (!m_cachedCamera)
                m_cachedCamera = Camera.main;

            Refresh();
        }

        public void Refresh()
        {
            // Starts at full length and is changed to the hit point only on a hit, so after a miss
            // CurrentLength equals MaxLength.
            m_endPoint = transform.position + transform.forward * m_length;
            Ray laserRay = new Ray(transform.position, transform.forward);

            if (m_hitPointClouds)
            {
                m_hasHit = UniversalRaycast.Raycast(laserRay, out m_hit, m_length, m_mask);
            }
            else
            {
                m_hasHit = Physics.Raycast(laserRay, out var hit, m_length, m_mask);
                m_hit = m_hasHit ? new UniversalRaycastHit(hit) : new UniversalRaycastHit();
            }

            if (HasHit)
            {
                // m_lastHitObject is not cleared on a miss, so hitting the same object again after
                // a miss does not fire the event. While the stored transform is null, the event
                // fires on every hit.
                if (m_lastHitObject != CurrentHit.transform || m_lastHitObject == null)
                {
                    m_lastHitObject = CurrentHit.transform;
                    NewObjectHit?.Invoke(CurrentHit.transform);
                }
            }

            m_hitPoint.SetActive(HasHit);
            m_laser.SetPosition(0, transform.position);
            if (HasHit)
            {
                m_hitPoint.transform.position = CurrentHit.point;
                if (SnapToShapes)
                {
                    // Only the marker moves to the snap point; the line and EndPoint keep the raw
                    // hit point.
                    m_currentSnapPoint = Snap.GetSnapPoint(CurrentHit, m_firstSnapPoint, m_cachedCamera);
                    m_hitPoint.transform.position = m_currentSnapPoint.m_point;
                }
                m_laser.SetPosition(1, CurrentHit.point);
                m_endPoint = CurrentHit.point;
            }
            else
                m_laser.SetPosition(1, m_endPoint);

            m_currentLength = Vector3.Distance(transform.position, m_endPoint);
        }

        public void Display(bool p_isDisplayed)
        {
            // Only changes visibility; the raycast keeps running while active.
            m_laser.enabled = p_isDisplayed;
            m_hitPointRenderer.enabled = p_isDisplayed;
        }

        public void SetActive(bool p_active)
        {
            // Deactivating clears the hit and both snap points, so a stale hit is not reported
            // later. The two line positions set on activation are what Refresh's SetPosition(0)
            // and SetPosition(1) write into.
            if (p_active == false)
            {
                m_hitPoint.SetActive(false);
                m_hasHit = false;
                m_hit = new UniversalRaycastHit();
                m_currentSnapPoint = null;
                m_firstSnapPoint = null;
                m_laser.positionCount = 0;
            }
            else
                m_laser.positionCount = 2;

            m_laser.enabled = p_active;
            m_isActive = p_active;
        }
    }
}
