// Stand-in for the Unity engine IMGUI: Event (the current GUI event; the host's draws run as one Repaint event).
using System;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12,
        ValidateCommand = 13, ExecuteCommand = 14, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21
    }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public enum FocusType { Keyboard = 1, Passive = 2 }

    public sealed class Event
    {
        static Event s_Current;

        public static Event current
        {
            // With no event set, this stub creates and keeps a Repaint event, unlike Unity, where
            // Event.current is null outside OnGUI calls.
            get => s_Current ?? (s_Current = new Event { type = EventType.Repaint });
            set => s_Current = value;
        }

        public EventType type { get; set; } = EventType.Repaint;
        public EventModifiers modifiers { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public KeyCode keyCode { get; set; }

        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;

        public EventType GetTypeForControl(int controlID) => type;

        public void Use() => type = EventType.Used;
    }
}
