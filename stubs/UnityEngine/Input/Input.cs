// Stand-in for the Unity engine: UnityEngine.Input (legacy input manager), whose state the host or a test sets
// through UnityEngine.Host.InputState.
using System;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => InputState.s_MousePosition;

        public static bool GetKey(KeyCode key) => InputState.s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => InputState.s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => InputState.s_Up.Contains(key);
        public static bool GetKey(string name) => GetKey(InputState.KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(InputState.KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(InputState.KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => InputState.s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButtonUp(string buttonName) => InputState.s_ButtonsUp.Contains(buttonName);
    }
}

namespace UnityEngine.Host
{
    /// Stand-in only: sets what UnityEngine.Input reports. Down/Up flags last until the end of the next PlayLoop.Frame().
    public static class InputState
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        internal static readonly HashSet<string> s_ButtonsHeld = new HashSet<string>();
        internal static readonly HashSet<string> s_ButtonsDown = new HashSet<string>();
        internal static readonly HashSet<string> s_ButtonsUp = new HashSet<string>();
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Vector3 s_MousePosition;
        internal static Vector2 s_MouseScrollDelta;
        internal static string s_InputString = string.Empty;

        /// Presses (true) or releases (false) a key; the change shows as GetKeyDown/GetKeyUp for one frame.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (s_Held.Add(key)) s_Down.Add(key); }
            else if (s_Held.Remove(key)) s_Up.Add(key);
        }
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        public static void SetMousePosition(Vector3 position) { s_MousePosition = position; }
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
        public static void SetButton(string buttonName, bool pressed)
        {
            if (pressed) { if (s_ButtonsHeld.Add(buttonName)) s_ButtonsDown.Add(buttonName); }
            else if (s_ButtonsHeld.Remove(buttonName)) s_ButtonsUp.Add(buttonName);
        }

        /// Clears the one-frame flags (called at the end of each PlayLoop.Frame()).
        public static void EndFrame()
        {
            s_Down.Clear(); s_Up.Clear(); s_ButtonsDown.Clear(); s_ButtonsUp.Clear();
            s_MouseScrollDelta = Vector2.zero;
            s_InputString = string.Empty;
        }

        public static void Reset()
        {
            EndFrame();
            s_Held.Clear(); s_ButtonsHeld.Clear(); s_Axes.Clear();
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
