/*
 * Moves the camera root and its orbit target together while a two-axis input is held. Navigate
 * stores the latest input vector and raises Completed when the vector returns to zero.
 * UpdateNavigation is called each frame while the handler ticks, and turns the stored vector into
 * a frame-rate independent move along the root's local x and z axes.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    internal class PanArrowsHandler : ITickableHandler, INavigationHandler
    {
        #region Fields

        private Transform m_rootCamera;

        private Target m_target;
        
        private float m_sensitivityPan;
        
        private Vector2 m_input;
        
        #endregion
        
        public event System.Action<ITickableHandler> Completed;
        
        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            
            m_target = p_target;
            
            m_sensitivityPan = p_sensitivity.deltaTimeTranslate;
        }
        
        /// <summary>Operate on the first frame when a touch occurs.</summary>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            m_input = p_context.ReadValue<Vector2>();
            // A zero vector is read as release, and this is the only place Completed is raised.
            if (m_input == Vector2.zero) Completed?.Invoke(this);
        }

        /// <summary>Operate on all frames if a touch is activated.</summary>
        public void UpdateNavigation()
        {
            Vector3 raw3 = new Vector3(m_input.x, 0, m_input.y);
            float sensitivity = m_sensitivityPan * Navigation.Sensitivity;
            // Speed grows with target distance: input (1, 0), distance 10 and a combined
            // sensitivity of 0.5 give 5 units per second along local x.
            Vector3 translation = raw3 * (m_target.Distance * sensitivity);
            translation = m_rootCamera.TransformDirection(translation);
            
            m_rootCamera.position += translation * Time.deltaTime;
            // Moving the target by the same offset keeps the camera-to-target distance unchanged.
            m_target.Position += translation * Time.deltaTime;
        }
    }
}
