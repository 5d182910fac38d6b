using System;
using UnityEngine;
using RalmeTor.Core.UI;

namespace RalmeTor.Core
{
    /// <summary>
    /// A device giving a pose that manipulators follow; its id is the one of its client component.
    /// </summary>
    public abstract class XdePositionDevice : XdeBehaviour
    {
        public virtual long DeviceId => UnityComponent?.ICComponent != null ? UnityComponent.ICComponent.getId() : -1;
    }

    /// <summary>
    /// A device giving a velocity that manipulators follow; its id is the one of its client
    /// component.
    /// </summary>
    public abstract class XdeVelocityDevice : XdeBehaviour
    {
        public virtual long DeviceId => UnityComponent?.ICComponent != null ? UnityComponent.ICComponent.getId() : -1;
    }

    /// <summary>
    /// A device with buttons (haptic arms...): button changes of every device are announced
    /// through the static ButtonChanged event, which matchers filter by device type and index.
    /// </summary>
    public abstract class XdeDevice : XdeBehaviour
    {
        public enum DeviceType
        {
            VIRTUOSE,
            RAPTOR
        }

        public enum ButtonState
        {
            PRESSED,
            RELEASED
        }

        /// <summary>
        /// Calls a method when a button (its code) reaches a state.
        /// </summary>
        [Serializable]
        public class XdeDeviceCallback
        {
            public int buttonCode;
            public ButtonState eventCode;
            public MethodCaller caller;
        }

        public delegate void ButtonHandler(DeviceType type, int deviceId, int button, ButtonState state);
        public static event ButtonHandler ButtonChanged;

        public virtual long DeviceId => UnityComponent?.ICComponent != null ? UnityComponent.ICComponent.getId() : -1;

        public virtual void OnButtonChanged(DeviceType type, int deviceId, int button, ButtonState state) => ButtonChanged?.Invoke(type, deviceId, button, state);
    }

    /// <summary>
    /// A 3D mouse giving a velocity: its axes and buttons are read from the driver each frame, its
    /// rotation and translation axes sent as the velocity of its device (see XdeVelocityProvider).
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde Space Mouse")]
    public class XdeSpaceMouse : XdeVelocityProvider
    {
        public enum Button
        {
            LEFT,
            RIGHT
        }

        [ReadOnly] public Vector3 translation;
        [ReadOnly] public Vector3 rotation;
        [ReadOnly] public int buttons;

        /// <summary>
        /// The model of the 3D mouse this device reads; empty when none is plugged.
        /// </summary>
        public System.Threading.Tasks.Task<string> GetSpacemouseTypeAsync()
        {
            return System.Threading.Tasks.Task.FromResult(XdeSpaceMouseBridge.SpacemouseCount() > 0 ? XdeSpaceMouseBridge.GetSpacemouseInfo(0) : "");
        }

        void Update()
        {
            buttons = XdeSpaceMouseBridge.GetState(0, out translation, out rotation);
            WriteVelocity(new xde.unity.math.Twist(rotation, translation));
        }
    }

    /// <summary>
    /// The 3D mouse driver of this machine: the 3D mice plugged, their model, axes and buttons.
    /// </summary>
    public static class XdeSpaceMouseBridge
    {
        [System.Runtime.InteropServices.DllImport("spacemouse")]
        public static extern int SpacemouseCount();

        [System.Runtime.InteropServices.DllImport("spacemouse", EntryPoint = "GetSpacemouseInfo")]
        private static extern IntPtr GetSpacemouseInfoPtr(int index);

        [System.Runtime.InteropServices.DllImport("spacemouse")]
        private static extern int GetSpacemouseState(int index, [System.Runtime.InteropServices.Out] float[] axes);

        public static string GetSpacemouseInfo(int index) => System.Runtime.InteropServices.Marshal.PtrToStringAnsi(GetSpacemouseInfoPtr(index)) ?? "";

        /// <summary>
        /// The translation and rotation axes of a 3D mouse; returns its buttons, a bit each.
        /// </summary>
        public static int GetState(int index, out Vector3 translation, out Vector3 rotation)
        {
            float[] axes = new float[6];
            int buttons = GetSpacemouseState(index, axes);
            translation = new Vector3(axes[0], axes[1], axes[2]);
            rotation = new Vector3(axes[3], axes[4], axes[5]);
            return buttons;
        }
    }

    /// <summary>
    /// Calls methods when a 3D mouse button is pressed or released (see XdeKeyMatcher for keys):
    /// the button code is the button's bit.
    /// </summary>
    [AddComponentMenu("XDE/UI/Xde Space Mouse Matcher")]
    public class XdeSpaceMouseMatcher : MonoBehaviour
    {
        [Serializable]
        public class XdeSpaceMouseCallback : XdeDevice.XdeDeviceCallback
        {
        }

        public XdeSpaceMouse device;
        public XdeSpaceMouseCallback[] callbacks;

        private int m_buttons;

        void Update()
        {
            if (!device || callbacks == null)
                return;
            int changed = device.buttons ^ m_buttons;
            m_buttons = device.buttons;
            for (int button = 0; changed != 0; button++, changed >>= 1)
            {
                if ((changed & 1) == 0)
                    continue;
                var state = (m_buttons >> button & 1) != 0 ? XdeDevice.ButtonState.PRESSED : XdeDevice.ButtonState.RELEASED;
                foreach (var c in callbacks)
                    if (c.buttonCode == button && c.eventCode == state)
                        c.caller.Call();
            }
        }
    }
}

namespace RalmeTor.Core.Device
{
    /// <summary>
    /// Calls methods when an ART flystick button is pressed.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Art Flystick Matcher")]
    public class ArtFlystickMatcher : MonoBehaviour
    {
        /// <summary>
        /// Buttons of a flystick: the trigger, four buttons and the joystick press.
        /// </summary>
        public enum ArtFlystickButton
        {
            TRIGGER,
            BUTTON_1,
            BUTTON_2,
            BUTTON_3,
            BUTTON_4,
            JOYSTICK
        }

        [Tooltip("Flystick id in the ART system")]
        public int id;
        [ReadOnly] public float joystickX;
        [ReadOnly] public float joystickY;

        /// <summary>
        /// BUTTON_PUSHED: the frame the button goes down; BUTTON_DOWN: while it is held;
        /// BUTTON_RELEASED: the frame it goes up.
        /// </summary>
        public enum ArtFlystickButtonState
        {
            BUTTON_DOWN,
            BUTTON_PUSHED,
            BUTTON_RELEASED
        }

        [Serializable]
        public class ArtFlystickCallback
        {
            public int buttonCode;
            public ArtFlystickButtonState eventCode;
            public MethodCaller cbMatch;
        }

        public ArtFlystickCallback[] m_callbacks;
    }

    /// <summary>
    /// Calls methods when an OpenVR controller button is pressed.
    /// </summary>
    [AddComponentMenu("XDE/Devices/OpenVR Button Matcher")]
    public class OpenVRButtonMatcher : MonoBehaviour
    {
        /// <summary>
        /// Buttons of an OpenVR controller, by their OpenVR button ids.
        /// </summary>
        public enum OpenVRButton
        {
            SYSTEM = 0,
            APPLICATION_MENU = 1,
            GRIP = 2,
            A = 7,
            TOUCHPAD = 32,
            TRIGGER = 33
        }

        /// <summary>
        /// Which controller of the user is matched.
        /// </summary>
        public enum OpenVRType
        {
            LEFT_HAND,
            RIGHT_HAND
        }

        public enum OpenVRButtonState
        {
            BUTTON_DOWN,
            BUTTON_PUSHED,
            BUTTON_RELEASED
        }

        [Serializable]
        public class OpenVRButtonCallback
        {
            public int buttonCode;
            public OpenVRButtonState eventCode;
            public MethodCaller cbMatch;
        }

        [Tooltip("User whose OpenVR server is read (openvr_frame_<userId>)")]
        public int userId;
        public OpenVRType type;

        public OpenVRButtonCallback[] m_callbacks;
    }
}
