/*
 * Pans the camera root and its target by the same offset on each input event. The offset comes
 * straight from the event's two-axis delta, with no frame-time scaling.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    internal class PanHandler : INavigationHandler
    {

        #region Fields

        private Transform m_rootCamera;

        private Target m_target;
        
        private float m_sensitivityPan;
        
        #endregion
        
        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;

            m_target = p_target;
            
            m_sensitivityPan = p_sensitivity.translate;
        }
        
        /// <summary>Operate on the first frame when a touch occurs.</summary>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            Vector2 value = p_context.ReadValue<Vector2>();
            
            float sensitivity = m_sensitivityPan * Navigation.Sensitivity;
            // The offset grows with target distance: delta (2, 0), distance 10 and a combined
            // sensitivity of 0.01 move 0.2 units along local x. The z component stays zero, so the
            // target distance does not change.
            Vector2 translation = value * (m_target.Distance * sensitivity);
            Vector3 newTranslation = m_rootCamera.TransformDirection(translation);
            
            m_rootCamera.position += newTranslation;
            m_target.Position += newTranslation;
        }
    }
}
