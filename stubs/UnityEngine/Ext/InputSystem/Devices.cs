// Stand-in for the Unity Input System package (UnityEngine.InputSystem): controls and devices holding values the host or a test sets
// (UnityEngine.Host.InputState, HostXr); the desktop mouse and keyboard are present, XR devices only when connected.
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
    public class Vector3Control : InputControl<Vector3> { }
    public class QuaternionControl : InputControl<Quaternion> { }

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

        // The control at this name (a path's part after the device), by its name among the device's control properties.
        internal virtual InputControl FindControl(string controlName) => GetType().GetProperties()
            .Where(p => typeof(InputControl).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
            .Select(p => (InputControl)p.GetValue(this)).FirstOrDefault(c => c != null && string.Equals(c.name, controlName, StringComparison.OrdinalIgnoreCase));
    }

    // The keyboard: a button per key, named as the Input System names them (upArrow, leftAlt, f, 1…), and alt, shift and ctrl,
    // pressed while either side is.
    public class Keyboard : InputDevice
    {
        readonly Dictionary<string, ButtonControl> m_Keys = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);
        static Keyboard s_Current;

        public Keyboard()
        {
            layout = "Keyboard";
            name = "Keyboard";
            displayName = "Keyboard";
        }

        public static Keyboard current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public override void MakeCurrent() => s_Current = this;

        internal override InputControl FindControl(string controlName)
        {
            // Any key name, even one the Input System does not define, gets a button made on first
            // lookup and cached. Unity's keyboard holds a fixed set of key controls, and an
            // unknown name finds nothing.
            if (!m_Keys.TryGetValue(controlName, out ButtonControl key))
                m_Keys[controlName] = key = Make<ButtonControl>(this, controlName, controlName, "Key");
            return key;
        }

        static string KeyName(KeyCode key)
        {
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (key - KeyCode.Alpha0).ToString();
            switch (key)
            {
                case KeyCode.Return: return "enter";
                case KeyCode.KeypadEnter: return "numpadEnter";
                case KeyCode.LeftControl: return "leftCtrl";
                case KeyCode.RightControl: return "rightCtrl";
            }
            string n = key.ToString();
            return char.ToLowerInvariant(n[0]) + n.Substring(1);
        }

        internal void SetKey(KeyCode key, bool pressed)
        {
            string keyName = KeyName(key);
            HostInput.Set((ButtonControl)FindControl(keyName), pressed ? 1f : 0f);
            foreach (string side in new[] { "alt", "shift", "ctrl" })
                if (keyName.EndsWith(side, StringComparison.OrdinalIgnoreCase) && keyName.Length > side.Length)
                {
                    bool either = ((ButtonControl)FindControl("left" + char.ToUpperInvariant(side[0]) + side.Substring(1))).isPressed
                        || ((ButtonControl)FindControl("right" + char.ToUpperInvariant(side[0]) + side.Substring(1))).isPressed;
                    HostInput.Set((ButtonControl)FindControl(side), either ? 1f : 0f);
                }
        }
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
            // The last mouse still present becomes current. Unity instead sets Mouse.current to
            // null when the current mouse is removed.
            if (s_Current == this) s_Current = InputSystem.GetDevice<Mouse>();
        }
    }

    public class TrackedDevice : InputDevice
    {
        public TrackedDevice()
        {
            isTracked = Make<ButtonControl>(this, "isTracked", "Is Tracked", "Button");
            trackingState = Make<IntegerControl>(this, "trackingState", "Tracking State", "Integer");
            devicePosition = Make<Vector3Control>(this, "devicePosition", "Device Position", "Vector3");
            deviceRotation = Make<QuaternionControl>(this, "deviceRotation", "Device Rotation", "Quaternion");
        }

        public ButtonControl isTracked { get; }
        public IntegerControl trackingState { get; }
        public Vector3Control devicePosition { get; }
        public QuaternionControl deviceRotation { get; }
    }

    public static class CommonUsages
    {
        public static readonly string LeftHand = "LeftHand";
        public static readonly string RightHand = "RightHand";
    }

    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice>();

        // The desktop this runs on has a mouse and a keyboard; XR devices come only when added.
        static InputSystem()
        {
            AddDevice<Mouse>();
            AddDevice<Keyboard>();
        }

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
            // Null is silently ignored here, unlike Unity, whose InputSystem.RemoveDevice throws
            // ArgumentNullException.
            if (device == null || !s_Devices.Remove(device)) return;
            device.added = false;
            // Only a mouse has its current reset. A removed keyboard stays Keyboard.current here,
            // whereas Unity clears Keyboard.current when that keyboard is removed.
            if (device is Mouse mouse) mouse.OnRemoved();
        }

        public static void SetDeviceUsage(InputDevice device, string usage)
        {
            device.m_Usages.Clear();
            if (usage != null) device.m_Usages.Add(usage);
        }

        // Between test worlds: the actions of the last one stay out of the input update.
        internal static void ResetActions() => InputAction.s_Enabled.Clear();

        // The input update at the start of each player frame: the enabled actions take the values of their bound controls.
        public static void Update()
        {
            foreach (InputAction action in InputAction.s_Enabled.ToList()) action.ReadBindings();
        }

        // The controls a binding path ("<Layout>{Usage}/control", "<Layout>/control") names on the devices present.
        internal static IEnumerable<InputControl> FindControls(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '<') yield break;
            int close = path.IndexOf('>'), slash = path.IndexOf('/', close);
            if (close < 0 || slash < 0) yield break;
            string layoutName = path.Substring(1, close - 1), usage = null;
            string middle = path.Substring(close + 1, slash - close - 1);
            if (middle.StartsWith("{") && middle.EndsWith("}")) usage = middle.Substring(1, middle.Length - 2);
            foreach (InputDevice device in s_Devices.ToList())
            {
                bool layoutMatches = false;
                for (Type t = device.GetType(); t != null && t != typeof(InputControl); t = t.BaseType)
                    layoutMatches |= t.Name == layoutName;
                if (!layoutMatches || (usage != null && !device.m_Usages.Contains(usage))) continue;
                InputControl control = device.FindControl(path.Substring(slash + 1));
                if (control != null) yield return control;
            }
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
