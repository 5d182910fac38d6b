/*
 * Pans the camera root in its own plane toward the surface point under the mouse, then makes that
 * point the orbit target. Navigate raycasts once and picks a destination. UpdateNavigation is
 * ticked each frame afterward and lerps the root there over DURATION seconds, keeping the target
 * distance current. When the lerp is done, EndFocus moves the target and raises Completed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>Pan and rotate the camera to the targeted point.</summary>
    internal class PanFocusHandler : ITickableHandler, INavigationHandler
    {
        
        #region Fields

        /// <summary>
        /// Length of the move in seconds: with 0.02 s frames the lerp factor grows by 0.2 per
        /// frame, so the move ends after five frames.
        /// </summary>
        private const float DURATION = 0.1f;

        private Transform m_rootCamera;
        private Camera m_camera;
        private Target m_target;
        
        private Vector3 m_initialPosition;
        private Vector3 m_posHit;
        private Vector3 m_finalPosition;
        private float m_timeFocus;
        /// <summary>
        /// Whether the last raycast hit, which decides in EndFocus whether the target moves.
        /// </summary>
        private bool m_hit;
        
        #endregion
        
        public event System.Action<ITickableHandler> Completed;

        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            if (m_rootCamera != null) m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            m_target = p_target;
        }

        /// <summary>Operate on the first frame when a touch occurs.</summary>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            StartFocus();
        }

        /// <summary>Operate on all frames if a touch is activated.</summary>
        public void UpdateNavigation()
        {
            Focusing();
        }
        
        private void StartFocus()
        {
            Ray screenRay = m_camera.ScreenPointToRay(Input.mousePosition);
            m_initialPosition = m_rootCamera.position;

            // Only colliders on layers the camera renders are tested, and trigger colliders are
            // skipped.
            if (Physics.Raycast(screenRay, out RaycastHit hit, Mathf.Infinity, m_camera.cullingMask, QueryTriggerInteraction.Ignore))
            {
                m_posHit = hit.point;
                m_hit = true;
                Vector3 directionRight = m_rootCamera.right;
                Vector3 directionUp = m_rootCamera.up;
                
                m_finalPosition = Focus.CalculatePanFocus(m_initialPosition, directionRight, directionUp, m_posHit);

                m_timeFocus = 0;
            }
            else
            {
                m_finalPosition = m_rootCamera.position;
                m_hit = false;
                
                // Starting at 1 makes the next tick finish at once, with the root left where it
                // is.
                m_timeFocus = 1;
            }
        }

        private void Focusing()
        {
            m_timeFocus += Time.deltaTime / DURATION;
            // Vector3.Lerp clamps its factor, so a value past 1 still lands exactly on the
            // destination.
            Vector3 position = Vector3.Lerp(m_initialPosition, m_finalPosition, m_timeFocus);
            m_rootCamera.position = position;
            
            m_target.RefreshDistance(position);

            if (m_timeFocus >= 1) 
            { 
                EndFocus(); 
            }
        }

        private void EndFocus()
        {
            // When the raycast missed, the target keeps its current position.
            if (m_hit) m_target.Position = m_posHit; //Target next frame to hit 
            
            Completed?.Invoke(this);
        }
    }
}
