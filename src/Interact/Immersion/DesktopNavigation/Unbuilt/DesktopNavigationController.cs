using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Owns the input actions, the camera rig and the target point, and forwards movement requests
    /// to the current Navigation.
    /// </summary>
    public class DesktopNavigationController
    {
        private Transform m_rootCamera;
        private Camera m_camera;
        private Navigation m_navigation;
        private Target m_target;
        private readonly DesktopNavigationControls m_desktopNavigationControls;
        private Navigation.NavigationCursors m_cursors;

        /// <summary>Swap to Orthographic or Perspective mode.</summary>
        public bool Orthographic
        {
            get => m_camera.orthographic;
            set
            {
                // Switching needs the camera and target to be set; otherwise the switch helpers
                // return without doing anything.
                if (value == true) SwitchToOrthographic();
                else SwitchToPerspective();
            }
        }

        /// <summary>Get the root of the Camera.</summary>
        public Transform RootCamera => m_rootCamera;
        
        /// <summary>Get the current Target object.</summary>
        public Target Target => m_target;
        
        /// <summary>Get the current Camera object.</summary>
        public Camera Camera => m_camera;

        /// <summary>Check if Navigation is active or not.</summary>
        public bool IsNavigating => m_navigation?.IsNavigating ?? false;
        
        /// <summary>Event is triggered when pan button is pressed, pan parameter is set to true when all pan is detected, false otherwise.</summary>
        public event System.Action<bool> OnPanChanged 
        { 
            // Forwards to a static event on Navigation, so subscribers hear about every navigation
            // instance, not just this controller's.
            add { Navigation.OnPanChanged += value; }
            remove { Navigation.OnPanChanged -= value; }
        }

        /// <summary>Event is triggered when orbital button is pressed, orbital parameter is set to true when all rotation is detected, false otherwise.</summary>
        public event System.Action<bool> OnOrbitalChanged
        {
            add { Navigation.OnOrbitalChanged += value; }
            remove { Navigation.OnOrbitalChanged -= value; }
        }

        #region Builders

        /// <summary>
        /// This constructor leaves the target and cursors null. SetCamera writes to the target, so
        /// it throws unless a target is provided some other way.
        /// </summary>
        public DesktopNavigationController()
        {
            //INPUT
            m_desktopNavigationControls = new DesktopNavigationControls();
            
            // The asset and its Navigation map are both enabled here. The binding mask set in
            // SetNavigation then limits which bindings fire.
            m_desktopNavigationControls.Enable();
            m_desktopNavigationControls.Navigation.Enable();
        }
        
        public DesktopNavigationController(Navigation p_navigation, Target p_target, Navigation.NavigationCursors p_cursors)
        {
            //INPUT
            m_desktopNavigationControls = new DesktopNavigationControls();
            
            m_desktopNavigationControls.Enable();
            m_desktopNavigationControls.Navigation.Enable();
            
            m_target = p_target;
            m_cursors = p_cursors;
            
            // Called before any camera is set, so the navigation is initialized with a null root
            // camera; SetCamera later resets it.
            SetNavigation(p_navigation);
        }
        #endregion

        #region Setters
        
        /// <summary>Select how to navigate.</summary>
        public void SetNavigation(Navigation p_navigation)
        {
            // Removes the previous navigation first, so two navigations never stay hooked to the
            // same controls.
            RemoveNavigation();
            
            m_navigation = p_navigation;
            m_navigation.Initialize(m_rootCamera, m_target, m_desktopNavigationControls, m_cursors);

            // Needs a control scheme whose name equals the navigation's GetName(); First throws if
            // there is none.
            string bindingGroup = m_desktopNavigationControls.asset.controlSchemes
                .First(x => x.name == m_navigation.GetName()).bindingGroup;
            // Masks the bindings to that scheme's group, so for example the scroll or mouse
            // mappings follow the selected tool style.
            m_desktopNavigationControls.bindingMask = InputBinding.MaskByGroup(bindingGroup);
        }

        /// <summary>Set the camera to apply navigation and calculate target position according to the distance between the camera root and the surface of geometry.</summary>
        public void SetCamera(Transform p_camera)
        {
            m_rootCamera = p_camera.transform;
            m_camera = m_rootCamera.GetComponentInChildren<Camera>();

            // A perspective camera places the target 10 units ahead. Orthographic derives the
            // distance from the camera's current size.
            float distance = m_camera.orthographic ? OrthographicMode.GetTargetDistance(m_camera) : 10;
            // The target must be placed before Reset and before the orthographic size is computed,
            // because both read it.
            m_target.Position = m_rootCamera.position + m_rootCamera.forward * distance;
            m_target.RefreshDistance(m_rootCamera.position);
            
            m_navigation?.Reset(m_rootCamera, m_target);

            // The orthographic size is recomputed even for a perspective camera, so a later switch
            // to orthographic keeps the apparent framing.
            m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
        }
        
        /// <summary>/// Set the camera and specify its focal length.</summary>
        public void SetCamera(Transform p_camera, float p_focalLength)
        {
            m_rootCamera = p_camera.transform;
            m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            
            m_target.Position = m_rootCamera.position + m_rootCamera.forward * p_focalLength;
            m_target.RefreshDistance(m_rootCamera.position);
            
            m_navigation?.Reset(m_rootCamera, m_target);

            m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
        }
        
        /// <summary>/// Set the camera and specify its focal point of view.</summary>
        public void SetCamera(Transform p_camera, Vector3 p_focalPoint)
        {
            m_rootCamera = p_camera.transform;
            m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            
            // Turns the rig to face the focal point before the target is stored, so the target
            // lies on the forward axis.
            m_rootCamera.LookAt(p_focalPoint); 
            
            m_target.Position = p_focalPoint;
            m_target.RefreshDistance(m_rootCamera.position);
            
            m_navigation?.Reset(m_rootCamera, m_target);

            m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
        }

        #endregion

        #region Tools

        /// <summary>Enable navigation to be able to move.</summary>
        public void EnableNavigation()
        {
            m_navigation?.Enable();
        }
        
        /// <summary>Disable navigation to freeze navigation and player control.</summary>
        public void DisableNavigation()
        {
            m_navigation?.Disable();
        }
        
        /// <summary>Refresh manually the inputs of the navigation. Navigation should be removed if Update is omitted.</summary>
        public void UpdateNavigation()
        {
            // Has no null check, unlike Enable and Disable; it throws if no navigation has been
            // set.
            m_navigation.UpdateTickedHandlers();
        }
        
        /// <summary>Focus the SceneView on the object at the position with the specific distance.</summary>
        public void Focus(Bounds p_bounds, float p_time = 0.1f)
        {
            m_navigation.Focus(p_bounds, p_time);
        }

        /// <summary>Move navigation toward the desired position.</summary>
        public void Goto(Vector3 p_position, bool p_keepFocus = false, float p_time = 0.1f, System.Action p_onCompleted = null)
        {
            m_navigation.Goto(p_position, p_keepFocus, p_time, p_onCompleted);
        }
        
        /// <summary>Rotate around the pivot of the camera and focus direction using Spherical Linear Interpolation (Slerp) to transition from the current rotation to the target rotation.</summary>
        public void SlerpGoto(Quaternion p_from, Quaternion p_to, float p_time = 0.1f, System.Action p_onCompleted = null)
        {
            m_navigation.SlerpGoto(p_from, p_to, p_time, p_onCompleted);
        }

        #endregion

        #region Private methods

        /// <summary>Swap to orthographic mode.</summary>
        private void SwitchToOrthographic()
        {
            if(m_target == null || m_rootCamera == null || m_camera == null)
                return;

            if (!m_camera.orthographic)
            {
                // The size is computed while still in perspective, because the framing is taken
                // from the perspective view before the mode flips.
                float orthographicSize = OrthographicMode.GetCameraOrthographicSize(m_camera, m_target);
                m_camera.orthographic = true;
                m_camera.orthographicSize = orthographicSize;
            }
        }

        /// <summary>Swap to perspective mode.</summary>
        private void SwitchToPerspective()
        {
            if(m_target == null || m_rootCamera == null || m_camera == null) 
                return;
            
            if (m_camera.orthographic == true)
            {
                // The rig position is computed from the orthographic state before the flip; the
                // distance is then refreshed from the new position.
                Vector3 position = OrthographicMode.GetCameraPosition(m_camera, m_rootCamera, m_target);
                m_camera.orthographic = false;
                m_rootCamera.position = position;
                m_target.RefreshDistance(position);
            }
        }
        
        /// <summary>Clear the previous current navigation, will be replace with one another.</summary>
        private void RemoveNavigation()
        {
            if (m_navigation != null)
            {
                m_navigation.Remove();
            }
        }
        #endregion
    }
}
