// Stand-in for the Unity Input System package (UnityEngine.InputSystem): controls and devices holding values the host or a test sets; the desktop mouse is present, no XR device is.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        protected InputControl() { }

        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public string layout { get; internal set; }
        public InputDevice device { get; internal set; }
        public InputControl parent { get; internal set; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        public abstract object ReadValueAsObject();

        internal static TControl Make<TControl>(InputControl parent, string name, string displayName, string layout) where TControl : InputControl, new()
        {
            return new TControl { parent = parent, device = parent as InputDevice ?? parent.device, name = name, displayName = displayName, layout = layout };
        }

        public override string ToString() => layout + ":" + path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        TValue m_Value;
        internal int m_ChangedFrame = -1;

        public TValue value => ReadValue();
        public TValue ReadValue() => m_Value;
        public override object ReadValueAsObject() => m_Value;

        internal void SetValue(TValue newValue)
        {
            m_Value = newValue;
            m_ChangedFrame = Time.frameCount;
        }
    }

    public class AxisControl : InputControl<float> { }

    public class ButtonControl : AxisControl
    {
        public float pressPoint { get; set; } = 0.5f;
        internal float m_PreviousValue;

        public bool isPressed => ReadValue() >= pressPoint;
        public bool wasPressedThisFrame => m_ChangedFrame == Time.frameCount && isPressed && m_PreviousValue < pressPoint;
        public bool wasReleasedThisFrame => m_ChangedFrame == Time.frameCount && !isPressed && m_PreviousValue >= pressPoint;
    }

    public class IntegerControl : InputControl<int> { }
    public class Vector2Control : InputControl<Vector2> { }

    public class InputDevice : InputControl
    {
        static int s_NextDeviceId = 1;
        internal readonly List<string> m_Usages = new List<string>();

        public InputDevice() { deviceId = s_NextDeviceId++; }

        public int deviceId { get; }
        public bool added { get; internal set; }
        public IReadOnlyList<string> usages => m_Usages;
        public override object ReadValueAsObject() => null;

        public virtual void MakeCurrent() { }
    }

    public class Pointer : InputDevice
    {
        public Pointer()
        {
            position = Make<Vector2Control>(this, "position", "Position", "Vector2");
            delta = Make<Vector2Control>(this, "delta", "Delta", "Delta");
        }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
    }

    public class Mouse : Pointer
    {
        public Mouse()
        {
            layout = "Mouse";
            name = "Mouse";
            displayName = "Mouse";
            leftButton = Make<ButtonControl>(this, "leftButton", "Left Button", "Button");
            rightButton = Make<ButtonControl>(this, "rightButton", "Right Button", "Button");
            middleButton = Make<ButtonControl>(this, "middleButton", "Middle Button", "Button");
            scroll = Make<Vector2Control>(this, "scroll", "Scroll", "Delta");
        }

        static Mouse s_Current;

        public static Mouse current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }

        public override void MakeCurrent() => s_Current = this;

        internal void OnRemoved()
        {
            if (s_Current == this) s_Current = InputSystem.GetDevice<Mouse>();
        }
    }

    public class TrackedDevice : InputDevice
    {
        public TrackedDevice()
        {
            isTracked = Make<ButtonControl>(this, "isTracked", "Is Tracked", "Button");
            trackingState = Make<IntegerControl>(this, "trackingState", "Tracking State", "Integer");
        }

        public ButtonControl isTracked { get; }
        public IntegerControl trackingState { get; }
    }

    public static class CommonUsages
    {
        public static readonly string LeftHand = "LeftHand";
        public static readonly string RightHand = "RightHand";
    }

    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice>();

        // The desktop this runs on has a mouse; XR devices come only when added.
        static InputSystem() => AddDevice<Mouse>();

        internal static void EnsureInitialized() { }

        public static IReadOnlyList<InputDevice> devices => s_Devices;

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            if (device.layout == null) device.layout = typeof(TDevice).Name;
            device.name = name ?? device.name ?? typeof(TDevice).Name;
            device.displayName ??= device.name;
            device.added = true;
            s_Devices.Add(device);
            device.MakeCurrent();
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !s_Devices.Remove(device)) return;
            device.added = false;
            if (device is Mouse mouse) mouse.OnRemoved();
        }

        public static void SetDeviceUsage(InputDevice device, string usage)
        {
            device.m_Usages.Clear();
            if (usage != null) device.m_Usages.Add(usage);
        }

        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice => s_Devices.OfType<TDevice>().LastOrDefault();

        public static TDevice GetDevice<TDevice>(string usage) where TDevice : InputDevice =>
            s_Devices.OfType<TDevice>().LastOrDefault(d => d.m_Usages.Contains(usage));
    }

    /// <summary>Stand-in only (not a Unity API): how the host or a test moves controls and actions.</summary>
    public static class HostInput
    {
        /// <summary>Sets the action's value as its bound control would: started/performed when actuated, canceled when back to zero.</summary>
        public static void Set(InputAction action, object value, InputControl control = null)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            action.SetValue(value, control);
        }

        /// <summary>Sets a control's value (a button: 1 pressed, 0 released).</summary>
        public static void Set<TValue>(InputControl<TValue> control, TValue value) where TValue : struct
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            if (control is ButtonControl button) button.m_PreviousValue = button.ReadValue();
            control.SetValue(value);
        }
    }
}
