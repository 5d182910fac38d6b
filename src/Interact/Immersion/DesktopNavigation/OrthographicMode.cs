/*
 * Converts between an orthographic size and the equivalent perspective distance to the target. At
 * distance d a field of view f shows a half-height of d·tan(f/2), so size / tan(f/2) and distance
 * · tan(f/2) are inverse conversions. Example: size 5 with a 90 degree field of view gives
 * distance 5.
 */
using UnityEngine;

namespace Interact.Immersion.DesktopNavigation
{
    public static class OrthographicMode
    {
        public static Vector3 GetCameraPosition(Camera p_camera, Transform p_rootCamera, Target p_target)
        {
            float _orthographicSize = p_camera.orthographicSize;
            float _fov = p_camera.fieldOfView * Mathf.Deg2Rad;
            float _distance = _orthographicSize / Mathf.Tan(_fov / 2);
            return p_target.Position - p_rootCamera.forward * _distance;
        }

        public static float GetTargetDistance(Camera p_camera)
        {
            float _orthographicSize = p_camera.orthographicSize;
            float _fov = p_camera.fieldOfView * Mathf.Deg2Rad;
            return _orthographicSize / Mathf.Tan(_fov / 2);
        }

        public static float GetCameraOrthographicSize(Camera p_camera, Target p_target)
        {
            return Mathf.Abs(p_target.Distance) * Mathf.Tan(p_camera.fieldOfView * Mathf.Deg2Rad / 2);
        }
    }

}
