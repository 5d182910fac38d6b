/*
 * Orbits the camera around the target point. Input is scaled by the rotation sensitivity. The
 * camera yaws about world up and pitches about its own right axis. The target never moves, and the
 * distance to it stays the same.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    internal class OrbitalRotateHandler : INavigationHandler
    {
        private Transform m_rootCamera = null;
        private Camera m_camera = null;
        private Target m_target;

        private float m_sensitivityRotation;

        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            if(m_rootCamera != null)
            {
                m_camera = m_rootCamera.GetComponentInChildren<Camera>();
            }
            m_target = p_target;

            m_sensitivityRotation = p_sensitivity.rotation;
        }

        public void Navigate(InputAction.CallbackContext p_context)
        {
            Vector2 axisValue = p_context.ReadValue<Vector2>();
            Vector3 focusPoint = m_target.Position;

            Vector2 navigationRotationAmount = axisValue * m_sensitivityRotation;
            // Yawing about world up, rather than the camera's up axis, keeps the orbit from
            // rolling the view.
            m_rootCamera.RotateAround(focusPoint, Vector3.up, navigationRotationAmount.x);
            // Pitch uses the right axis after the yaw, so both turns stay centred on the target.
            m_rootCamera.RotateAround(focusPoint, m_rootCamera.right, navigationRotationAmount.y);
        }
    }
}
