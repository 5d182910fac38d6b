// Stand-in for the Unity Input System package's XR and UI parts (UnityEngine.InputSystem.XR/.UI) and the XR Hands device (UnityEngine.XR.Hands): tracked devices present only when added.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.XR
{
    // A controller with the controls of the OpenXR controller profiles (Oculus Touch, Valve Index…): trigger and grip with
    // their pressed buttons, two face buttons, the menu button and the thumbstick.
    public class XRController : TrackedDevice
    {
        /// <summary>
        /// The Input System's XRController declares none of these controls itself; the layouts of
        /// actual devices add them.
        /// </summary>
        public XRController()
        {
            trigger = Make<AxisControl>(this, "trigger", "Trigger", "Axis");
            grip = Make<AxisControl>(this, "grip", "Grip", "Axis");
            triggerPressed = Make<ButtonControl>(this, "triggerPressed", "Trigger Pressed", "Button");
            gripPressed = Make<ButtonControl>(this, "gripPressed", "Grip Pressed", "Button");
            primaryButton = Make<ButtonControl>(this, "primaryButton", "Primary Button", "Button");
            secondaryButton = Make<ButtonControl>(this, "secondaryButton", "Secondary Button", "Button");
            menu = Make<ButtonControl>(this, "menu", "Menu", "Button");
            thumbstick = Make<Vector2Control>(this, "thumbstick", "Thumbstick", "Vector2");
            thumbstickClicked = Make<ButtonControl>(this, "thumbstickClicked", "Thumbstick Clicked", "Button");
        }

        public static XRController leftHand => InputSystem.GetDevice<XRController>(CommonUsages.LeftHand);
        public static XRController rightHand => InputSystem.GetDevice<XRController>(CommonUsages.RightHand);

        public AxisControl trigger { get; }
        public AxisControl grip { get; }
        public ButtonControl triggerPressed { get; }
        public ButtonControl gripPressed { get; }
        public ButtonControl primaryButton { get; }
        public ButtonControl secondaryButton { get; }
        public ButtonControl menu { get; }
        public Vector2Control thumbstick { get; }
        public ButtonControl thumbstickClicked { get; }
    }

    // A headset: its centre eye's pose besides the device's.
    public class XRHMD : TrackedDevice
    {
        public XRHMD()
        {
            centerEyePosition = Make<Vector3Control>(this, "centerEyePosition", "Center Eye Position", "Vector3");
            centerEyeRotation = Make<QuaternionControl>(this, "centerEyeRotation", "Center Eye Rotation", "Quaternion");
        }

        public Vector3Control centerEyePosition { get; }
        public QuaternionControl centerEyeRotation { get; }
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
            // In this stub, BeforeRender never moves the transform because there is no
            // before-render update. The Input System's driver does update at that point.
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
    /// <summary>
    /// This stub only holds these settings and processes no UI events, unlike the Input System's
    /// module.
    /// </summary>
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
