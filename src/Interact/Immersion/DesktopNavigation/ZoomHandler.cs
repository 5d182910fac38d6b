/*
 * Zooms on scroll-style input. In perspective it moves the camera root along its forward axis; in
 * orthographic mode it resizes the view and repositions the root. The step is proportional to the
 * current target distance or orthographic size, so each notch changes the view by a similar
 * fraction.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    internal class ZoomHandler : INavigationHandler
    {
        #region Fields

        /// <summary>
        /// Bounds applied to every orthographic resize.
        /// </summary>
        private const float MIN_ORTHO_SIZE = 0.1f;
        private const float MAX_ORTHO_SIZE = 115f;
        
        private Transform m_rootCamera;
        private Camera m_camera;

        private Target m_target;

        private float m_sensitivityZoom;
        
        #endregion

        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            if (m_rootCamera != null) m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            
            m_target = p_target;

            m_sensitivityZoom = p_sensitivity.zoom;
        }

        /// <summary>Operate on the first frame when a touch occurs.</summary>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            float delta = p_context.ReadValue<Vector2>().y;
            // Scroll events with the mouse outside the game window are ignored; other controls
            // zoom regardless.
            if (p_context.control.displayName == "Scroll" && !IsMouseOnScreen()) return;
            
            float sensitivity = m_sensitivityZoom * Navigation.Sensitivity;
            // For example, delta 1, combined sensitivity 0.1 and target distance 20 give a 2-unit
            // step along forward in perspective.
            float deltaSize = delta * sensitivity * (m_camera.orthographic ? m_camera.orthographicSize : m_target.Distance);
            
            Vector3 position;
            if (m_camera.orthographic)
            {
                ZoomOrthographic(deltaSize);
                position = OrthographicMode.GetCameraPosition(m_camera, m_rootCamera, m_target);
                m_rootCamera.position = position;
                m_target.RefreshDistance(position);
            }
            else
            {
                // The target does not move, so only its stored distance is refreshed.
                Vector3 translation =  m_rootCamera.TransformDirection(new Vector3(0, 0, deltaSize));
                m_rootCamera.position += translation;
                m_target.RefreshDistance(m_rootCamera.position);
            }
        }
        
        private void ZoomOrthographic(float p_delta)
        {
            // Scaled by the aspect ratio and halved: a step of 1 on a 1920 by 1080 screen shrinks
            // size 10 to about 9.11 before clamping.
            float resize = ((p_delta * Screen.width) / Screen.height) * 0.5f;
            float sizeCalcul = m_camera.orthographicSize - resize;
            m_camera.orthographicSize = ClampOrthographicSize(sizeCalcul);
        }
        
        private float ClampOrthographicSize(float p_size)
        {
            return Mathf.Clamp(p_size, MIN_ORTHO_SIZE, MAX_ORTHO_SIZE);
        }
        
        /// <summary>Check if Mouse is on the screen.</summary>
        private bool IsMouseOnScreen()
        {    
            Vector2 mouse = Mouse.current.position.ReadValue();
            return mouse.x >= 0 && mouse.x <= Screen.width && mouse.y >= 0 && mouse.y <= Screen.height;
        }
    }
}
