using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Class for a desktop navigation controller which can be added to a <see cref="WorldManager"/>.
    /// </summary>
    /// <example> 
    /// This sample shows how to create a navigation controller with an orbit navigation.
    /// <code language="CS">
    /// private Target m_worldManagerTarget;
    /// private DesktopNavigationController navController;
    /// 
    /// UnityEngine.Transform t1 = GameObject.Find("Camera").transform;
    /// Vector3 focalPoint = new Vector3(0, 3.0f, 0);
    /// m_worldManagerTarget = new Target(focalPoint);
    /// Transform rootCamera = t1.parent;
    /// navController = new DesktopNavigationController();
    /// navController.SetTarget(m_worldManagerTarget);
    /// navController.SetCamera(rootCamera, m_worldManagerTarget.Position);
    /// navController.SetNavigation(new OrbitNavigation(m_worldManagerTarget));
    /// </code>
    /// </example>
    public class DesktopNavigationController
    {
        private Transform m_rootCamera = null;
        private Camera m_camera = null;
        private Navigation m_navigation;
        private Target m_target;
        private Navigation.NavigationCursors m_cursors;
        private readonly DesktopNavigationControls m_desktopNavigationControls;

        /// <summary>
        /// Gets or sets the value for orthographic view.
        /// True for orthographic, false for perspective.
        /// </summary>
        public bool Orthographic
        {
            // Throws if no camera has been set yet.
            get => m_camera.orthographic;
            set
            {
                if(value)
                {
                    SwitchToOrthographic();
                }
                else
                {
                    SwitchToPerspective();
                }
            }
        }

        /// <summary>
        /// Gets the root camera.
        /// </summary>
        /// <value>The root camera.</value>
        public Transform RootCamera { get => m_rootCamera; }

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <value>The target.</value>
        public Target Target { get => m_target; }

        /// <summary>
        /// Gets the camera.
        /// </summary>
        /// <value>The camera.</value>
        public Camera Camera { get => m_camera; }

        /// <summary>
        /// Gets a value indicating whether the user is currently navigating.
        /// </summary>
        /// <value><c>true</c> if is navigating; otherwise, <c>false</c>.</value>
        public bool IsNavigating { get => m_navigation?.IsNavigating ?? false; }

        /// <summary>
        /// Occurs when on pan changed.
        /// </summary>
        public event Action<bool> OnPanChanged
        {
            add
            {
                // The events forward to the static Navigation events, so subscribers stay attached
                // when the navigation is replaced.
                Navigation.OnPanChanged += value;
            }
            remove
            {
                Navigation.OnPanChanged -= value;
            }
        }

        /// <summary>
        /// Occurs when on orbital changed.
        /// </summary>
        public event Action<bool> OnOrbitalChanged
        {
            add
            {
                Navigation.OnOrbitalChanged += value;
            }
            remove
            {
                Navigation.OnOrbitalChanged -= value;
            }
        }

        /// <summary>
        /// Creates the desktop navigation controller.
        /// </summary>
        /// <remarks>
        /// The navigation and the target need to be set right after this construction.
        /// </remarks>
        public DesktopNavigationController()
        {
            m_desktopNavigationControls = new DesktopNavigationControls();
            m_desktopNavigationControls.Enable();
            m_desktopNavigationControls.Navigation.Enable();
        }

        /// <summary>
        /// Creates the desktop navigation controller.
        /// </summary>
        /// <param name="p_navigation">The navigation.</param>
        /// <param name="p_target">The target.</param>
        /// <param name="p_cursors">The navigation cursors.</param>
        public DesktopNavigationController(Navigation p_navigation, Target p_target, Navigation.NavigationCursors p_cursors)
        {
            m_desktopNavigationControls = new DesktopNavigationControls();
            m_desktopNavigationControls.Enable();
            m_desktopNavigationControls.Navigation.Enable();
            m_target = p_target;
            m_cursors = p_cursors;
            SetNavigation(p_navigation);
        }

        /// <summary>
        /// Sets the navigation.
        /// </summary>
        /// <param name="p_navigation">The navigation.</param>
        public void SetNavigation(Navigation p_navigation)
        {
            // The previous navigation is removed first so that its input handlers do not stay
            // bound.
            RemoveNavigation();
            m_navigation = p_navigation;
            // Uses the root camera and target as they are now. When this is called before
            // SetCamera, m_rootCamera is still null.
            m_navigation.Initialize(m_rootCamera, m_target, m_desktopNavigationControls, m_cursors);

            // Requires a control scheme whose name equals the navigation name; First throws
            // otherwise. Masking by that scheme's binding group leaves only its bindings active.
            var scheme = m_desktopNavigationControls.asset.controlSchemes.First(p_x => p_x.name == m_navigation.GetName());
            m_desktopNavigationControls.bindingMask = InputBinding.MaskByGroup(scheme.bindingGroup);
        }

        /// <summary>
        /// Sets the camera.
        /// The target was set before
        /// </summary>
        /// <param name="p_camera">The camera.</param>
        public void SetCamera(Transform p_camera)
        {
            m_rootCamera = p_camera.transform;
            m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            float initialDistance = m_camera.orthographic ? OrthographicMode.GetTargetDistance(m_camera) : 10.0f;
            m_target.Position = m_rootCamera.position + m_rootCamera.forward * initialDistance;
            m_target.RefreshDistance(m_rootCamera.position);
            m_navigation?.Reset(m_rootCamera, m_target);

            // The orthographic size is synced even in perspective, so a later switch starts with a
            // matching size.
            m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
        }

        /// <summary>
        /// Sets the camera.
        /// </summary>
        /// <param name="p_camera">The camera.</param>
        /// <param name="p_focalLength">The focal length.</param>
        public void SetCamera(Transform p_camera, float p_focalLength)
        {
            m_rootCamera = p_camera.transform;
            m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            m_target.Position = m_rootCamera.position + m_rootCamera.forward * p_focalLength;
            m_target.RefreshDistance(m_rootCamera.position);
            m_navigation?.Reset(m_rootCamera, m_target);

            m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
        }

        /// <summary>
        /// Sets the position and the focal point for the camera.
        /// </summary>
        /// <param name="p_camera">The camera.</param>
        /// <param name="p_focalPoint">The focal point.</param>
        /// <example>
        /// For look at a specific z Axis you should pass the default target where the z Axis should be focused as a parameter.
        /// <code language="CS">
        /// navToPointHandler.SetCamera(worldManager.NavigationController.Camera.transform.parent, m_worldManager.navigationController.Target.Position);
        /// </code>
        /// </example>
        public void SetCamera(Transform p_camera, Vector3 p_focalPoint)
        {
            m_rootCamera = p_camera.transform;
            m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            // Turns the camera toward the focal point first, so that the forward direction and the
            // target agree.
            m_rootCamera.LookAt(p_focalPoint);
            m_target.Position = p_focalPoint;
            m_target.RefreshDistance(m_rootCamera.position);
            m_navigation?.Reset(m_rootCamera, m_target);

            m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
        }

        public void SetTargetPosition(Vector3 p_position)
        {
            if(m_target == null || m_rootCamera == null)
            {
                return;
            }

            m_target.Position = p_position;
            RefreshTarget();
        }

        /// <summary>
        /// The distance is clamped to at least 0.001, so the target never sits on the camera
        /// position.
        /// </summary>
        public void SetTargetDistance(float p_distance)
        {
            if(m_target == null || m_rootCamera == null)
            {
                return;
            }

            m_target.Position = m_rootCamera.position + m_rootCamera.forward * Mathf.Max(p_distance, 0.001f);
            RefreshTarget();
        }

        private void RefreshTarget()
        {
            m_target.RefreshDistance(m_rootCamera.position);
            if(m_camera != null && m_camera.orthographic)
            {
                m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
            }
        }

        /// <summary>
        /// Enables the navigation.
        /// </summary>
        public void EnableNavigation()
        {
            if(m_navigation != null)
            {
                m_navigation.Enable();
            }
        }

        /// <summary>
        /// Disables the navigation.
        /// </summary>
        public void DisableNavigation()
        {
            if(m_navigation != null)
            {
                m_navigation.Disable();
            }
        }

        /// <summary>
        /// Enables the arrow navigation.
        /// </summary>
        public void EnableArrowNavigation()
        {
            if(m_navigation != null)
            {
                m_navigation.EnableArrows();
            }
        }

        /// <summary>
        /// Disables the arrow navigation.
        /// </summary>
        public void DisableArrowNavigation()
        {
            if(m_navigation != null)
            {
                m_navigation.DisableArrows();
            }
        }

        /// <summary>
        /// Updates the active navigation handlers.
        /// This method needs to be called in late update.
        /// </summary>
        public void UpdateNavigation()
        {
            // Throws if no navigation has been set.
            m_navigation.UpdateTickedHandlers();
        }

        /// <summary>
        /// Does the focus.
        /// </summary>
        /// <param name="p_bounds">The bounds we want to focus on.</param>
        /// <param name="p_time">
        /// The time it should take.
        /// Should be a a positive number, but if set to zero or negative, the focus is immediate.
        /// </param>
        public void Focus(Bounds p_bounds, float p_time = 0.1f)
        {
            m_navigation.Focus(p_bounds, p_time);
        }

        /// <summary>
        /// Does the goto.
        /// </summary>
        /// <param name="p_position">The target position.</param>
        /// <param name="p_keepFocus">
        /// If set to <c>true</c> keep focus, instead of keeping the distance between the camera and the target.
        /// This will modify both the camera position and rotation.
        /// </param>
        /// <param name="p_time">
        /// The time it should take.
        /// Should be a a positive number, but if set to zero or negative, the goto is immediate.
        /// </param>
        /// <param name="p_onCompleted">The on completed callback</param>
        public void Goto(Vector3 p_position, bool p_keepFocus = false, float p_time = 0.1f, Action p_onCompleted = null)
        {
            m_navigation.Goto(p_position, p_keepFocus, p_time, p_onCompleted);
        }

        /// <summary>
        /// Does a camera orientation based on the angle between two quaternion.
        /// </summary>
        /// <param name="p_from">The from quaternion.</param>
        /// <param name="p_to">The to quaternion.</param>
        /// <param name="p_time">
        /// The time it should take.
        /// Should be a a positive number, but if set to zero or negative, the slerp goto is immediate.
        /// </param>
        /// <param name="p_onCompleted">The on completed callback</param>
        public void SlerpGoto(Quaternion p_from, Quaternion p_to, float p_time = 0.1f, Action p_onCompleted = null)
        {
            m_navigation.SlerpGoto(p_from, p_to, p_time, p_onCompleted);
        }

        /// <summary>
        /// Switch to orthographic view.
        /// </summary>
        private void SwitchToOrthographic()
        {
            if(m_target == null || m_rootCamera == null || m_camera == null)
            {
                return;
            }

            //Avoid NaN interpolation when mouse is over the target
            if(!m_camera.orthographic)
            {
                // The size is read while still in perspective, so that it matches what the
                // perspective camera shows.
                var orthoSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
                m_camera.orthographic = true;
                m_camera.orthographicSize = orthoSize;
            }
        }

        /// <summary>
        /// Switch to perspective view.
        /// </summary>
        private void SwitchToPerspective()
        {
            if(m_target == null || m_rootCamera == null || m_camera == null)
            {
                return;
            }

            //Avoid NaN interpolation when mouse is over the target
            if(m_camera.orthographic)
            {
                // The position is computed while still orthographic, from the current orthographic
                // size; the camera is then moved to match that view.
                Vector3 position = OrthographicMode.GetCameraPosition(m_camera, m_rootCamera, m_target);
                m_camera.orthographic = false;
                m_rootCamera.position = position;
                m_target.RefreshDistance(position);
            }
        }

        /// <summary>
        /// Removes the navigation.
        /// </summary>
        private void RemoveNavigation()
        {
            if(m_navigation != null)
            {
                m_navigation.Remove();
            }
        }
    }
}
