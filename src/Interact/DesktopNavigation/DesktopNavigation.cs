/*
 * Moves a root camera transform by desktop navigation, using one of six navigation schemes picked
 * in the inspector and handed to a DesktopNavigationController that does the per-frame work. Awake
 * builds the scheme table and the controller, so every other member depends on Awake having run
 * first. OnEnable, OnDisable and Update only forward to the controller, and OnValidate pushes
 * inspector edits into it. The public target and focus members let other code move the orbit pivot
 * or frame objects. The internal camera helpers deal with a child Camera whose local transform is
 * not identity under the root.
 */
using Interact.Immersion.DesktopNavigation;
using System.Collections.Generic;
using UnityEngine;

namespace Interact.DesktopNavigation
{
    public class DesktopNavigation : MonoBehaviour
    {
        /// <summary>
        /// Each value picks the Navigation instance registered for it in Awake's table; a value
        /// without a table entry would make the dictionary lookup throw.
        /// </summary>
        private enum NavigationSoftware
        {
            UNITY,
            CATIA,
            INVENTOR,
            REVIT,
            SOLIDWORKS,
            SKETCHUP,
        }

        /// <summary>
        /// The transform the controller moves; the Camera is looked up on it or its children, and
        /// ValidateCameraTransform expects that Camera's local transform to be identity.
        /// </summary>
        [SerializeField]
        private Transform m_rootCamera;

        [Tooltip("Optional. At startup the camera looks at this transform and it becomes the orbit pivot. Default: 10 units in front of the camera.")]
        [SerializeField]
        private Transform m_initialTarget;

        [SerializeField]
        private NavigationSoftware m_navigation;

        /// <summary>
        /// Written to the static Navigation.UserSensitivity, so it is shared by every
        /// DesktopNavigation; whichever runs Awake or OnValidate last sets the value.
        /// </summary>
        [Range(0.5f, 3f)]
        [SerializeField]
        private float m_sensitivity = 1f;

        [SerializeField]
        private Interact.Immersion.DesktopNavigation.Navigation.NavigationCursors m_cursors;

        private DesktopNavigationController m_navigationController;
        private Dictionary<NavigationSoftware, Interact.Immersion.DesktopNavigation.Navigation> m_interactNavigations;

        private void Awake()
        {
            ValidateCameraTransform();

            // One instance per scheme is made up front, so OnValidate can switch schemes by a
            // lookup in this table.
            m_interactNavigations = new Dictionary<NavigationSoftware, Interact.Immersion.DesktopNavigation.Navigation>
            {
                { NavigationSoftware.UNITY, new UnityNavigation() },
                { NavigationSoftware.CATIA, new CatiaNavigation() },
                { NavigationSoftware.INVENTOR, new InventorNavigation() },
                { NavigationSoftware.REVIT, new RevitNavigation() },
                { NavigationSoftware.SOLIDWORKS, new SolidworksNavigation() },
                { NavigationSoftware.SKETCHUP, new SketchupNavigation() },
            };

            m_navigationController = new DesktopNavigationController(m_interactNavigations[m_navigation], new Target(), m_cursors);
            // The camera is set once without a pivot and, when an initial target is assigned,
            // again with that target's position.
            m_navigationController.SetCamera(m_rootCamera);

            if (m_initialTarget != null)
            {
                m_navigationController.SetCamera(m_rootCamera, m_initialTarget.position);
            }
            
            Interact.Immersion.DesktopNavigation.Navigation.UserSensitivity = m_sensitivity;
        }

        private void OnEnable()
        {
            // Unity runs Awake before the first OnEnable, so the controller already exists here.
            m_navigationController.EnableNavigation();
        }

        private void OnDisable()
        {
            m_navigationController.DisableNavigation();
        }

        private void Update()
        {
            m_navigationController.UpdateNavigation();
        }

        private void OnValidate()
        {
            // OnValidate can run in the editor before Awake, while no controller exists yet, so
            // inspector edits are only applied to a live controller.
            if (m_navigationController != null)
            {
                // SetCamera is only called when the field actually changed, so editing other
                // fields leaves the current camera setup alone.
                if (m_rootCamera != m_navigationController.RootCamera)
                {
                    m_navigationController.SetCamera(m_rootCamera);
                }

                m_navigationController.SetNavigation(m_interactNavigations[m_navigation]);
                Interact.Immersion.DesktopNavigation.Navigation.UserSensitivity = m_sensitivity;
            }
        }

        private void ValidateCameraTransform()
        {
            // A missing root or Camera is accepted without a message; only a found Camera with an
            // offset local transform logs the error.
            if (m_rootCamera == null) return;

            Camera _camera = m_rootCamera.GetComponentInChildren<Camera>();
            if (_camera == null) return;

            if (IsIdentity(_camera.transform)) return;

            Debug.LogError("Camera has non-identity transform. This causes unwanted offset during navigation. Fix: Select Player and click 'Apply Camera Transform to Player' in Inspector.", m_rootCamera);
        }

        private static bool IsIdentity(Transform p_transform)
        {
            // Unity's Vector3 and Quaternion equality operators allow a small tolerance, so tiny
            // float noise does not count as an offset.
            return p_transform.localPosition == Vector3.zero &&
                   p_transform.localRotation == Quaternion.identity &&
                   p_transform.localScale == Vector3.one;
        }

        /// <summary>
        /// Read straight from the controller's Target; these members need Awake to have run.
        /// </summary>
        public Vector3 TargetPosition => m_navigationController.Target.Position;

        public float TargetDistance => m_navigationController.Target.Distance;

        public void SetTargetPosition(Vector3 p_position)
        {
            m_navigationController.SetTargetPosition(p_position);
        }

        public void SetTargetDistance(float p_distance)
        {
            m_navigationController.SetTargetDistance(p_distance);
        }

        public void SetTarget(Transform p_transform)
        {
            // A null transform is ignored rather than clearing the target, and only its current
            // position is copied, so later movement of that transform is not followed.
            if (p_transform != null)
            {
                m_navigationController.SetTargetPosition(p_transform.position);
            }
        }

        public void FocusOn(Transform[] p_targets, float p_time = 0.1f)
        {
            // Null or empty arrays leave the view unchanged; otherwise the combined bounds of the
            // targets and their children are framed over p_time.
            if (p_targets == null || p_targets.Length == 0) return;
            m_navigationController.Focus(Focus.CalculateBounds(p_targets), p_time);
        }

        public void FocusOn(Bounds p_bounds, float p_time = 0.1f)
        {
            m_navigationController.Focus(p_bounds, p_time);
        }

        internal Transform GetCameraTransform()
        {
            if (m_rootCamera == null) return null;
            Camera _camera = m_rootCamera.GetComponentInChildren<Camera>();
            return _camera != null ? _camera.transform : null;
        }

        internal void ResetCamera()
        {
            if (m_rootCamera == null) return;
            Camera _camera = m_rootCamera.GetComponentInChildren<Camera>();
            if (_camera == null) return;
            // The root takes the Camera's world pose and the Camera's local transform is then
            // zeroed, so the view stays where it was while the offset ValidateCameraTransform
            // reports is removed. Local scale is reset to one without being moved onto the root.
            Transform _cameraTransform = _camera.transform;
            Vector3 _worldPosition = _cameraTransform.position;
            Quaternion _worldRotation = _cameraTransform.rotation;
            m_rootCamera.position = _worldPosition;
            m_rootCamera.rotation = _worldRotation;
            _cameraTransform.localPosition = Vector3.zero;
            _cameraTransform.localRotation = Quaternion.identity;
            _cameraTransform.localScale = Vector3.one;
        }
    }
}
