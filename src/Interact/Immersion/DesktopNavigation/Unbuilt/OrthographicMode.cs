/*
 * Converts between an orthographic size and a perspective distance so that both views frame the
 * same half-height around the target: distance = size / tan(fov / 2), and size = |distance| *
 * tan(fov / 2).
 */
namespace Interact.Immersion.DesktopNavigation
{
    using UnityEngine;

    /// <summary>
    /// Provides utility methods for handling orthographic camera mode in a 3D scene.
    /// </summary>
    public static class OrthographicMode
    {
        public static Vector3 GetCameraPosition(Camera p_camera, Transform p_rootCamera, Target p_target)
        {
            // Calcul New position
            float currentOrthoSize = p_camera.orthographicSize;
            float verticalFOV = p_camera.fieldOfView * Mathf.Deg2Rad;
            // Example: an orthographic size of 5 with a 60° field of view gives 5 / tan(30°) ≈
            // 8.66, and the camera is placed that far back along the root's forward axis.
            float distance = currentOrthoSize / Mathf.Tan(verticalFOV / 2);
            return p_target.Position - (p_rootCamera.forward * distance);
        }

        public static float GetTargetDistance(Camera p_camera)
        {
            float currentOrthoSize = p_camera.orthographicSize;
            float verticalFOV = p_camera.fieldOfView * Mathf.Deg2Rad;
            return currentOrthoSize / Mathf.Tan(verticalFOV / 2);
        }

        public static float GetCameraOrthographicSize(Camera p_camera, Target p_target)
        {
            return Mathf.Abs(p_target.Distance) * Mathf.Tan(p_camera.fieldOfView * Mathf.Deg2Rad / 2);
        }
    }
}
