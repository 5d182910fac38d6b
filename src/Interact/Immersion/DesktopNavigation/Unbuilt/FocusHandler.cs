/*
 * Frames a bounding box by moving the camera root to a close-up position computed from the camera
 * and the bounds, either at once or over a set time with ease-out. DoFocus starts the move. For an
 * animated move, UpdateNavigation must then be ticked each frame until EndFocus sets the target
 * and raises Completed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    internal class FocusHandler : ITickableHandler, INavigationHandler
    {
        
        #region Fields

        private Transform m_rootCamera;
        private Camera m_camera;
        private Target m_target;

        private Vector3 m_initialPosition;
        private FocusPoint m_targetPoint;
        private float m_duration; //in seconds
        private float m_elapsed;
        
        #endregion
        
        public event System.Action<ITickableHandler> Completed;

        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            if (m_rootCamera != null) m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            m_target = p_target;
        }

        /// <summary>Focus the SceneView on the object in bounds in X seconds.</summary>
        public void DoFocus(Bounds p_bounds, float p_time)
        {
            m_targetPoint = Focus.CalculateFocus(m_camera, p_bounds);
            
            // A zero or negative time jumps straight to the result and does not raise Completed;
            // only the animated path raises it.
            if (p_time > 0)
            {
                m_initialPosition = m_rootCamera.position;
                
                m_elapsed = 0;
                m_duration = p_time;
            }
            else
            {
                m_rootCamera.position = m_targetPoint.closeUpPosition;
                
                m_target.Position = m_targetPoint.targetPosition;
                m_target.RefreshDistance(m_rootCamera.position);
            }
        }

        /// <summary>Operate on the first frame when a touch occurs.</summary>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            // This handler is driven only through DoFocus, not by input.
            throw new System.NotSupportedException();
        }

        /// <summary>Operate on all frames if a touch is activated.</summary>
        public void UpdateNavigation()
        {
            // Elapsed is a fraction from 0 to 1: with a 0.1 s duration and 0.02 s frames it rises
            // by 0.2 per frame.
            m_elapsed += Time.deltaTime / m_duration;
            Vector3 position = Vector3.Lerp(m_initialPosition, m_targetPoint.closeUpPosition, Focus.EaseOutCubic(m_elapsed));
            
            m_rootCamera.position = position;
            
            if (m_elapsed >= 1) 
            { 
                EndFocus();
            }
        }

        private void EndFocus()
        {
            // The target stays at its old position during the animation and moves only here, after
            // the root has arrived.
            m_target.Position = m_targetPoint.targetPosition;
            m_target.RefreshDistance(m_rootCamera.position);
            
            Completed?.Invoke(this);
        }
    }
}
