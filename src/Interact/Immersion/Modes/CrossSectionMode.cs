/*
 * Lets the user hold a cutting plane with a controller button. The plane starts grabbed when the
 * mode is enabled, a release lets it go, and a press grabs it again. Grabbing locks the active
 * controller in the tracker, so ButtonMode cannot switch hands during a hold; a switch between
 * holds grabs again on the next frame because PerformOnSwitch is true. While the plane is held,
 * UpdateSnapping runs each frame and turns it onto a nearby world axis or back to the cutter's own
 * rotation.
 */
using Interact.Immersion.Tools;
using UnityEngine;

namespace Interact.Immersion.Modes
{
    public class CrossSectionMode : ButtonMode
    {
        [SerializeField] private CuttingPlane m_cutter;
        public float SnapTolerance
        {
            get => m_snapTolerance;
            set => m_snapTolerance = value;
        }
        public float UnsnapTolerance
        {
            get => m_unsnapTolerance;
            set => m_unsnapTolerance = value;
        }
        /// <summary>
        /// The two tolerances give hysteresis: a free plane snaps within 10 degrees of an axis, and
        /// a snapped plane stays snapped until it is more than 30 degrees off.
        /// </summary>
        [SerializeField, Range(0, 45)] private float m_snapTolerance = 10; // value in degrees
        [SerializeField, Range(0, 45)] private float m_unsnapTolerance = 30; // value in degrees

        /// <summary>
        /// World-space offset, not rotated with the cutter, that is added to the cutter position
        /// when the mode is enabled.
        /// </summary>
        private Vector3 m_spawnOffset = new Vector3(0, -0.05f, 0.2f);

        bool m_isCrossSectionGrabbed;
        bool m_isSnapped;

        protected override bool PerformOnSwitch => true;

        protected override void OnEnableMode()
        {
            m_cutter.gameObject.SetActive(true);
            m_cutter.Plane.name = "VR_CuttingPlane";
            m_cutter.Plane.position = m_cutter.transform.position + m_spawnOffset;
            AttachCrossSection();
        }

        protected override void OnDisableMode() {
            m_cutter.Attach();
            m_cutter.gameObject.SetActive(false);
        }

        protected override void OnPerformed()
        {
            AttachCrossSection();
        }

        protected override void OnCanceled()
        {
            DetachCrossSection();
        }

        private void AttachCrossSection()
        {
            m_isCrossSectionGrabbed = true;
            ControllerTracker.LockActiveController = true;
            m_cutter.Attach();
            // Each grab starts unsnapped, so the next UpdateSnapping uses the tighter snap
            // tolerance.
            m_isSnapped = false;
        }

        private void DetachCrossSection()
        {
            m_isCrossSectionGrabbed = false;
            ControllerTracker.LockActiveController = false;
            m_cutter.Detach();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (IsPaused) {
                return;
            }
            if (m_cutter) {
                m_cutter.DisableCutShader();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (IsPaused && m_cutter) {
                m_cutter.EnableCutShader();
            }
            if (!m_isCrossSectionGrabbed)
                m_cutter.Detach();
        }

        /// <summary>
        /// Left empty so that locomotion neither pauses nor resumes this mode, unlike the Mode
        /// default.
        /// </summary>
        public override void OnNavigationStart()
        {
            return;
        }

        public override void OnNavigationStop() {
            return;
        }


        protected override void Update()
        {
            base.Update();
            
            if (m_cutter && m_isCrossSectionGrabbed) {
                UpdateSnapping();
            }
        }

        private void UpdateSnapping()
        {
            // grab planeNormal in world space (Unity Vector3.up)
            Vector3 l_planeNormal = m_cutter.transform.up;

            // init result normal
            Vector3 l_resultNormal = l_planeNormal;

            // calculate dot product with major axis to get how parallel it is
            float l_cosSurfX = Mathf.Abs(Vector3.Dot(l_planeNormal, Vector3.right));
            float l_cosSurfY = Mathf.Abs(Vector3.Dot(l_planeNormal, Vector3.up));
            float l_cosSurfZ = Mathf.Abs(Vector3.Dot(l_planeNormal, Vector3.forward));

            // get angle surface
            float l_angSurfX = Mathf.Acos(Mathf.Clamp01(l_cosSurfX)) * Mathf.Rad2Deg;
            // Acos of the absolute dot product is the angle to the nearer direction of each axis,
            // from 0 to 90 degrees; Clamp01 keeps rounding error above 1 out of Acos. Example: a
            // normal tilted 8 degrees from up gives a cosine of 0.990 and an angle of 8 for Y.
            float l_angSurfY = Mathf.Acos(Mathf.Clamp01(l_cosSurfY)) * Mathf.Rad2Deg;
            float l_angSurfZ = Mathf.Acos(Mathf.Clamp01(l_cosSurfZ)) * Mathf.Rad2Deg;

            // check snapping toleranec
            float l_tolerance = m_isSnapped ? m_unsnapTolerance : m_snapTolerance;

            // determine snapping
            bool l_snapped = false;
            // Axes are tested in X, Y, Z order, so when two axes qualify the first one wins.
            if (l_angSurfX <= l_tolerance) {
                // The sign keeps the snapped normal on the plane's side, so a plane facing down
                // snaps to minus up instead of flipping.
                l_resultNormal = Vector3.right * Mathf.Sign(Vector3.Dot(l_planeNormal, Vector3.right));
                l_snapped = true;
            }
            else if (l_angSurfY <= l_tolerance) {
                l_resultNormal = Vector3.up * Mathf.Sign(Vector3.Dot(l_planeNormal, Vector3.up));
                l_snapped = true;
            }
            else if (l_angSurfZ <= l_tolerance) {
                l_resultNormal = Vector3.forward * Mathf.Sign(Vector3.Dot(l_planeNormal, Vector3.forward));
                l_snapped = true;
            }

            // assign result
            if (l_snapped) {
                // FromToRotation keeps only the normal's direction, so twist around the normal is
                // dropped while snapped; the unsnapped branch copies the full cutter rotation.
                m_cutter.Plane.rotation = Quaternion.FromToRotation(Vector3.up, l_resultNormal);
                m_isSnapped = true;
            }
            else {
                m_cutter.Plane.rotation = m_cutter.transform.rotation;
                m_isSnapped = false;
            }
        }
    }
}
