/*
 * Turns the camera in place, as if looking around. The camera yaws about world up and pitches
 * about its own right axis. The target keeps its offset from the camera, so it moves with the
 * view.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    internal class LocalRotateXYHandler : INavigationHandler
    {
        private Transform m_rootCamera = null;
        private Target m_target;

        private float m_sensitivityRotation;

        public void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity)
        {
            m_rootCamera = p_rootCamera;
            m_target = p_target;

            m_sensitivityRotation = p_sensitivity.rotation;
        }

        public void Navigate(InputAction.CallbackContext p_context)
        {
            var axisValue = p_context.ReadValue<Vector2>();
            var cameraPosition = m_rootCamera.position;
            // Stored in camera space before rotating, so a target 5 units straight ahead is still
            // 5 units ahead afterwards.
            Vector3 targetLocalPosition = m_rootCamera.InverseTransformPoint(m_target.Position);

            Vector2 navigationRotationAmount = axisValue * m_sensitivityRotation;

            m_rootCamera.RotateAround(cameraPosition, Vector3.up, navigationRotationAmount.x);
            // This runs after the yaw, so it uses the updated right axis and the horizon stays
            // level.
            m_rootCamera.RotateAround(cameraPosition, m_rootCamera.right, navigationRotationAmount.y);

            m_target.Position = m_rootCamera.TransformPoint(targetLocalPosition);
        }
    }
}
