using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary> ROTATION MODE 3 : Rotation with local axes. Interact PRO (CAD - CAM - XR) Software :
    /// <para>
    /// <para>- Catia V5 & V6 3DX</para>
    /// <para>- Inventor</para>
    /// <para>- Revit</para>
    /// <para>- Solidworks</para>
    /// <para>- SketchUp</para>
    /// etc...
    /// </para>
    /// </summary>
    internal class LocalRotateXYHandler : INavigationHandler
    {

        #region Fields

        private Transform m_rootCamera;

        private Target m_target;
        
        private float m_sensitivityRotation;
        
        #endregion
        
        /// <summary> Initialisation of the main value for navigate mode </summary>
        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            
            m_target = p_target;

            m_sensitivityRotation = p_sensitivity.rotation;
        }
        
        /// <summary>Operate on the first frame when a touch occurs.</summary>
        public void Navigate(InputAction.CallbackContext p_context)
        {
            // Yaws around world up and then pitches around the rig's new right axis, both pivoting
            // on the camera itself, so the camera turns in place.
            Vector2 value = p_context.ReadValue<Vector2>();

            Vector3 posCam = m_rootCamera.position;
            // The target is stored in local space before rotating and turned back afterwards, so
            // it keeps its place in front of the camera.
            Vector3 localTargetPos = m_rootCamera.InverseTransformPoint(m_target.Position);
            Vector2 movement = value * m_sensitivityRotation;
            
            m_rootCamera.RotateAround(posCam, Vector3.up, movement.x);
            m_rootCamera.RotateAround(posCam, m_rootCamera.right, movement.y);
            
            m_target.Position = m_rootCamera.TransformPoint(localTargetPos);
        }
    }
}
