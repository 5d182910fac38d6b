// Stand-in for the XR Interaction Toolkit 3 utilities (UnityEngine.XR.Interaction.Toolkit.Inputs, .Utilities) and the XR Core Utilities package (Unity.XR.CoreUtils): cardinal directions, look rotations, pose extensions, the XR origin.
using System;
using UnityEngine;

namespace UnityEngine.XR.Interaction.Toolkit.Inputs
{
    public enum Cardinal { Up = 0, Down = 1, Left = 2, Right = 3 }

    public static class CardinalUtility
    {
        // The axis with the larger magnitude wins; a tie goes to up or down.
        public static Cardinal GetNearestCardinal(Vector2 value)
        {
            if (Mathf.Abs(value.x) > Mathf.Abs(value.y)) return value.x > 0f ? Cardinal.Right : Cardinal.Left;
            return value.y > 0f ? Cardinal.Up : Cardinal.Down;
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Utilities
{
    public static class BurstMathUtility
    {
        // Looks along forward exactly, with up made orthogonal to it.
        public static void OrthogonalLookRotation(in Vector3 forward, in Vector3 up, out Quaternion lookRotation)
        {
            Vector3 right = Vector3.Cross(up, forward);
            Vector3 orthogonalUp = Vector3.Cross(forward, right);
            lookRotation = Quaternion.LookRotation(forward, orthogonalUp);
        }

        // Looks along forward flattened onto the plane, with the plane's normal as up.
        public static void LookRotationWithForwardProjectedOnPlane(in Vector3 forward, in Vector3 planeNormal, out Quaternion lookRotation)
        {
            Vector3 projected = Vector3.ProjectOnPlane(forward, planeNormal);
            lookRotation = projected.sqrMagnitude < 1e-10f ? Quaternion.identity : Quaternion.LookRotation(projected, planeNormal);
        }
    }
}

namespace Unity.XR.CoreUtils
{
    public static class TransformExtensions
    {
        public static Pose GetWorldPose(this Transform transform) => new Pose(transform.position, transform.rotation);

        public static void SetWorldPose(this Transform transform, Pose pose) => transform.SetPositionAndRotation(pose.position, pose.rotation);
    }

    // The rig whose origin locomotion moves; its camera is the user's head.
    public class XROrigin : MonoBehaviour
    {
        [SerializeField] Camera m_Camera;
        [SerializeField] GameObject m_OriginBaseGameObject;
        [SerializeField] GameObject m_CameraFloorOffsetObject;

        public Camera Camera { get => m_Camera; set => m_Camera = value; }
        public GameObject Origin { get => m_OriginBaseGameObject != null ? m_OriginBaseGameObject : gameObject; set => m_OriginBaseGameObject = value; }
        public GameObject CameraFloorOffsetObject { get => m_CameraFloorOffsetObject; set => m_CameraFloorOffsetObject = value; }

        public Vector3 CameraInOriginSpacePos => m_Camera == null ? Vector3.zero : Origin.transform.InverseTransformPoint(m_Camera.transform.position);

        // Rotates the origin so that its up is the given one.
        public bool MatchOriginUp(Vector3 destinationUp)
        {
            Transform origin = Origin.transform;
            if (origin.up == destinationUp) return true;
            origin.rotation = Quaternion.FromToRotation(origin.up, destinationUp) * origin.rotation;
            return true;
        }

        // Turns the origin about the camera so that the camera looks along the destination forward, flattened.
        public bool MatchOriginUpCameraForward(Vector3 destinationUp, Vector3 destinationForward)
        {
            if (m_Camera == null) return false;
            MatchOriginUp(destinationUp);
            Vector3 cameraForward = Vector3.ProjectOnPlane(m_Camera.transform.forward, destinationUp);
            Vector3 target = Vector3.ProjectOnPlane(destinationForward, destinationUp);
            float angle = Vector3.SignedAngle(cameraForward, target, destinationUp);
            Origin.transform.RotateAround(m_Camera.transform.position, destinationUp, angle);
            return true;
        }

        // Moves the origin so that the camera is at the given position.
        public bool MoveCameraToWorldLocation(Vector3 desiredWorldLocation)
        {
            if (m_Camera == null) return false;
            Origin.transform.position += desiredWorldLocation - m_Camera.transform.position;
            return true;
        }
    }
}

namespace Unity.XR.CoreUtils.Bindings.Variables
{
    public class BindableEnum<T> where T : struct, Enum
    {
        public BindableEnum(T initialValue = default) { Value = initialValue; }

        public T Value { get; set; }
    }
}
