// Stand-in for the Unity Input System package's XR and UI parts (UnityEngine.InputSystem.XR/.UI) and the XR Hands device (UnityEngine.XR.Hands): tracked devices present only when added.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.XR
{
    public class XRController : TrackedDevice
    {
        public static XRController leftHand => InputSystem.GetDevice<XRController>(CommonUsages.LeftHand);
        public static XRController rightHand => InputSystem.GetDevice<XRController>(CommonUsages.RightHand);
    }

    // Drives its transform from the position and rotation actions.
    public class TrackedPoseDriver : MonoBehaviour
    {
        public enum TrackingType { RotationAndPosition = 0, RotationOnly = 1, PositionOnly = 2 }
        public enum UpdateType { UpdateAndBeforeRender = 0, Update = 1, BeforeRender = 2 }

        [SerializeField] TrackingType m_TrackingType;
        [SerializeField] UpdateType m_UpdateType;
        [SerializeField] InputActionProperty m_PositionInput;
        [SerializeField] InputActionProperty m_RotationInput;

        public TrackingType trackingType { get => m_TrackingType; set => m_TrackingType = value; }
        public UpdateType updateType { get => m_UpdateType; set => m_UpdateType = value; }
        public InputActionProperty positionInput { get => m_PositionInput; set => m_PositionInput = value; }
        public InputActionProperty rotationInput { get => m_RotationInput; set => m_RotationInput = value; }

        protected virtual void Update()
        {
            if (m_UpdateType == UpdateType.BeforeRender) return;
            InputAction position = m_PositionInput.action;
            InputAction rotation = m_RotationInput.action;
            if (m_TrackingType != TrackingType.RotationOnly && position?.ReadValueAsObject() is Vector3 p) transform.localPosition = p;
            if (m_TrackingType != TrackingType.PositionOnly && rotation?.ReadValueAsObject() is Quaternion r) transform.localRotation = r;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        [SerializeField] InputActionReference m_TrackedDevicePositionAction;
        [SerializeField] InputActionReference m_TrackedDeviceOrientationAction;
        [SerializeField] Transform m_XRTrackingOrigin;

        public InputActionReference trackedDevicePosition { get => m_TrackedDevicePositionAction; set => m_TrackedDevicePositionAction = value; }
        public InputActionReference trackedDeviceOrientation { get => m_TrackedDeviceOrientationAction; set => m_TrackedDeviceOrientationAction = value; }
        public Transform xrTrackingOrigin { get => m_XRTrackingOrigin; set => m_XRTrackingOrigin = value; }
    }
}

namespace UnityEngine.XR.Hands
{
    using UnityEngine.InputSystem;

    public class XRHandDevice : TrackedDevice
    {
        public static XRHandDevice leftHand => InputSystem.GetDevice<XRHandDevice>(CommonUsages.LeftHand);
        public static XRHandDevice rightHand => InputSystem.GetDevice<XRHandDevice>(CommonUsages.RightHand);
    }
}
