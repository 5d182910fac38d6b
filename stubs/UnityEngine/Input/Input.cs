// Stand-in for the Unity engine: UnityEngine.Input (legacy input manager, with the default Input Manager's axes and
// buttons), whose keys and mouse the host or a test sets through UnityEngine.Host.InputState.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Host;

namespace UnityEngine
{
    /// <summary>
    /// Reads the sets that InputState keeps: the keys held, the keys pressed or released this
    /// frame, the eased keyboard axes and the mouse position. InputState.SetKey and the mouse calls
    /// fill these sets, pass the change on to the Input System's Mouse and Keyboard, and queue
    /// OnGUI events. BeginFrame eases Horizontal and Vertical toward their keys, and EndFrame
    /// clears the Down and Up sets and the mouse motion. Mouse X and Y read a tenth of the motion
    /// gathered this frame.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition => InputState.s_MousePosition;

        public static bool GetKey(KeyCode key) => InputState.s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputState.s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => InputState.s_Up.Contains(key);
        /// <summary>
        /// An unknown key name maps to KeyCode.None here, so it reads false rather than throwing
        /// ArgumentException as Unity does.
        /// </summary>
        public static bool GetKey(string name) => GetKey(InputState.KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(InputState.KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(InputState.KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis that is not in the table and is not Mouse X or Mouse Y gives 0 here, unlike
        /// Unity, which throws ArgumentException for an axis missing from the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => InputState.s_Axes.TryGetValue(axisName, out float v) ? v : InputState.MouseAxis(axisName);
        /// <summary>
        /// A button name that is not listed gives false here, while Unity throws ArgumentException.
        /// </summary>
        public static bool GetButtonUp(string buttonName) => InputState.ButtonKeys(buttonName).Any(GetKeyUp);
    }
}

namespace UnityEngine.Host
{
    /// Stand-in only: the keyboard and mouse of the machine, as the host's commands and the tests move them. Each change
    /// reaches UnityEngine.Input (Down/Up flags last until the end of the next PlayLoop.Frame()), the Input System's Keyboard
    /// and Mouse (and the actions bound to them, on the next frame) and the next frame's OnGUI events.
    public static class InputState
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Vector3 s_MousePosition;
        static Vector2 s_MouseDelta;
        static readonly List<Event> s_GuiEvents = new List<Event>();

        // The default Input Manager: its keyboard axes (negative, positive keys; sensitivity and gravity 3, snap) and buttons.
        static readonly (string axis, KeyCode[] negative, KeyCode[] positive)[] s_KeyAxes =
        {
            ("Horizontal", new[] { KeyCode.LeftArrow, KeyCode.A }, new[] { KeyCode.RightArrow, KeyCode.D }),
            ("Vertical", new[] { KeyCode.DownArrow, KeyCode.S }, new[] { KeyCode.UpArrow, KeyCode.W }),
        };
        static readonly Dictionary<string, KeyCode[]> s_Buttons = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } }, { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } }, { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space } }, { "Cancel", new[] { KeyCode.Escape } },
        };

        internal static KeyCode[] ButtonKeys(string button) => s_Buttons.TryGetValue(button, out KeyCode[] keys) ? keys : Array.Empty<KeyCode>();
        internal static float MouseAxis(string axis) => axis == "Mouse X" ? s_MouseDelta.x * 0.1f : axis == "Mouse Y" ? s_MouseDelta.y * 0.1f : 0f;

        /// Presses (true) or releases (false) a key or mouse button (KeyCode.Mouse0…).
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (!s_Held.Add(key)) return; s_Down.Add(key); }
            else if (s_Held.Remove(key)) s_Up.Add(key);
            else return;
            int button = key - KeyCode.Mouse0;
            if (button >= 0 && button <= 6)
            {
                InputSystem.Mouse mouse = InputSystem.Mouse.current;
                if (mouse != null && button < 3) InputSystem.HostInput.Set(new[] { mouse.leftButton, mouse.rightButton, mouse.middleButton }[button], pressed ? 1f : 0f);
                Gui(pressed ? EventType.MouseDown : EventType.MouseUp, KeyCode.None, button);
                return;
            }
            InputSystem.Keyboard.current?.SetKey(key, pressed);
            Gui(pressed ? EventType.KeyDown : EventType.KeyUp, key, 0);
        }

        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

        /// Moves the mouse to a screen point (pixels, origin bottom left): a move, or a drag with a button held.
        public static void SetMousePosition(Vector3 position)
        {
            Vector2 delta = (Vector2)(position - s_MousePosition);
            s_MousePosition = position;
            s_MouseDelta += delta;
            InputSystem.Mouse mouse = InputSystem.Mouse.current;
            if (mouse != null)
            {
                InputSystem.HostInput.Set(mouse.position, (Vector2)position);
                InputSystem.HostInput.Set(mouse.delta, mouse.delta.ReadValue() + delta);
            }
            int held = Enumerable.Range(0, 7).FirstOrDefault(b => s_Held.Contains(KeyCode.Mouse0 + b), -1);
            Gui(held >= 0 ? EventType.MouseDrag : EventType.MouseMove, KeyCode.None, Math.Max(0, held));
        }

        /// Turns the mouse wheel (the Input System's scroll value).
        public static void Scroll(Vector2 delta)
        {
            InputSystem.Mouse mouse = InputSystem.Mouse.current;
            if (mouse != null) InputSystem.HostInput.Set(mouse.scroll, mouse.scroll.ReadValue() + delta);
            Gui(EventType.ScrollWheel, KeyCode.None, 0);
        }

        static void Gui(EventType type, KeyCode key, int button)
        {
            EventModifiers modifiers = (Held(KeyCode.LeftShift, KeyCode.RightShift) ? EventModifiers.Shift : 0)
                | (Held(KeyCode.LeftControl, KeyCode.RightControl) ? EventModifiers.Control : 0) | (Held(KeyCode.LeftAlt, KeyCode.RightAlt) ? EventModifiers.Alt : 0);
            s_GuiEvents.Add(new Event { type = type, keyCode = key, button = button, modifiers = modifiers,
                mousePosition = new Vector2(s_MousePosition.x, Screen.height - s_MousePosition.y) });
        }

        static bool Held(params KeyCode[] keys) => keys.Any(s_Held.Contains);

        internal static List<Event> TakeGuiEvents()
        {
            List<Event> events = s_GuiEvents.ToList();
            s_GuiEvents.Clear();
            return events;
        }

        // The keyboard axes move toward their keys' value at the Input Manager's sensitivity (3 per second), snapping to 0 on a reversal.
        internal static void BeginFrame()
        {
            foreach ((string axis, KeyCode[] negative, KeyCode[] positive) in s_KeyAxes)
            {
                float target = (Held(positive) ? 1f : 0f) - (Held(negative) ? 1f : 0f);
                float value = s_Axes.TryGetValue(axis, out float v) ? v : 0f;
                if (target != 0f && Math.Sign(target) != Math.Sign(value)) value = 0f;
                value = Mathf.MoveTowards(value, target, 3f * Time.unscaledDeltaTime);
                if (value == 0f) s_Axes.Remove(axis);
                else s_Axes[axis] = value;
            }
        }

        /// Clears the one-frame flags and the mouse's motion (called at the end of each PlayLoop.Frame()).
        public static void EndFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            s_MouseDelta = Vector2.zero;
            InputSystem.Mouse mouse = InputSystem.Mouse.current;
            if (mouse != null)
            {
                if (mouse.delta.ReadValue() != Vector2.zero) InputSystem.HostInput.Set(mouse.delta, Vector2.zero);
                if (mouse.scroll.ReadValue() != Vector2.zero) InputSystem.HostInput.Set(mouse.scroll, Vector2.zero);
            }
        }

        public static void Reset()
        {
            foreach (KeyCode key in s_Held.ToList()) SetKey(key, false);
            EndFrame();
            s_Axes.Clear(); s_GuiEvents.Clear();
            s_MousePosition = Vector3.zero;
        }

        internal static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            string n = name.Trim().ToLowerInvariant();
            switch (n)
            {
                case "space": return KeyCode.Space;
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "delete": return KeyCode.Delete;
                case "backspace": return KeyCode.Backspace;
                case "tab": return KeyCode.Tab;
            }
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return (KeyCode)n[0];
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            return Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
        }
    }
}
