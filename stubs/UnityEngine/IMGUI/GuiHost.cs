// Stand-in for the Unity editor/engine IMGUI: host-facing state (pressed buttons, drawn labels); not a Unity API.
using System.Collections.Generic;

namespace UnityEngine.Host
{
    // What the host asked to press and what the last draw showed. Used by the IMGUI stand-in and the editor stand-in's EditorHost.
    public static class GuiHost
    {
        static readonly List<string> s_Pressed = new List<string>();

        public static List<string> Drawn { get; } = new List<string>();
        public static bool OpenFoldouts { get; set; } = true;

        public static void Press(string label) => s_Pressed.Add(label ?? string.Empty);
        public static IReadOnlyList<string> Pending => s_Pressed;
        public static void ClearPressed() => s_Pressed.Clear();

        // True once for a pressed label (consumed).
        public static bool TryPress(string label)
        {
            if (label == null) return false;
            int i = s_Pressed.FindIndex(p => p.Trim() == label.Trim());
            if (i < 0) return false;
            s_Pressed.RemoveAt(i);
            return true;
        }

        public static void Label(string text)
        {
            if (!string.IsNullOrEmpty(text)) Drawn.Add(text);
        }

        public static void Field(string label, object value)
        {
            Drawn.Add((string.IsNullOrEmpty(label) ? "" : label.Trim() + ": ") + (value is Object o ? (o == null ? "None" : o.name) : value?.ToString() ?? ""));
        }

        // Records a button; true (and GUI.changed) when the host pressed it, unless it is disabled (GUI.enabled off).
        public static bool Button(string text, string tooltip = null)
        {
            string shown = !string.IsNullOrEmpty(text) ? text : tooltip ?? "";
            Drawn.Add("[" + shown + "]");
            bool pressed = TryPress(text) || (!string.IsNullOrEmpty(tooltip) && string.IsNullOrWhiteSpace(text) && TryPress(tooltip));
            if (pressed && !GUI.enabled)
            {
                System.Console.WriteLine("click: \"" + shown + "\" is disabled");
                return false;
            }
            if (pressed) GUI.changed = true;
            return pressed;
        }

        public static void Reset()
        {
            s_Pressed.Clear();
            Drawn.Clear();
            OpenFoldouts = true;
        }
    }
}
