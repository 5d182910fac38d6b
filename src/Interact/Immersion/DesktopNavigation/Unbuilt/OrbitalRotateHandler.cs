using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary> ROTATION MODE 1 : Rotation with global axes. Interact PRO (CAD - CAM - XR) Software :
    /// <para>
    /// <para>- Catia V5</para>
    /// <para>- Inventor</para>
    /// <para>- SketchUp</para>
    /// etc...
    /// </para>
    /// </summary>
    internal class OrbitalRotateHandler : INavigationHandler
    {

        #region Fields

        private Transform m_rootCamera;
        private Camera m_camera;
        
        private Target m_target;
        
        private float m_sensitivityRotation;
        
        #endregion
        
        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            if (m_rootCamera != null) m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            
            m_target = p_target;

            m_sensitivityRotation = p_sensitivity.rotation;
        }
        
        /// <summary>Operate on the first frame when a touch occurs.</summary>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            // Orbits the rig around the target: yaw around world up, then pitch around the rig's
            // right axis. The target does not move, so the distance stays the same.
            Vector2 value = p_context.ReadValue<Vector2>();

            Vector3 posTarget = m_target.Position;
            Vector2 movement = value * m_sensitivityRotation;
            
            m_rootCamera.RotateAround(posTarget, Vector3.up, movement.x);
            // Uses the right axis as it is after the yaw, so the pitch follows the new heading.
            m_rootCamera.RotateAround(posTarget, m_rootCamera.right, movement.y);
        }
    }
}
