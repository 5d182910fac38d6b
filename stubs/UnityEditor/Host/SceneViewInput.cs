// Stand-in for the Unity editor: the user's hand in the scene view (not a Unity API). The host sends mouse and key events (each
// after a Layout pass, as the editor does), chooses the active tool as from the Tools overlay, shows overlays and presses their
// toggles, and frames objects; the scene view runs its GUI pass with each event as Event.current (the active editor tool, then
// duringSceneGui), then the editor updates.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.EditorTools;
using UnityEditor.Overlays;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UIElements;

namespace UnityEditor.Host
{
    public static class SceneViewInput
    {
        static Vector2 s_Mouse;
        static bool s_ButtonDown;

        // The scene view of the default layout (opened at the editor's start).
        public static SceneView Open() => EditorWindow.GetWindow<SceneView>();

        public static void Send(Event e) => Send(e, null);

        static void Send(Event e, Action beforeEvent)
        {
            SceneView view = Open();
            foreach (Event pass in new[] { new Event { type = EventType.Layout, mousePosition = e.mousePosition, modifiers = e.modifiers }, e })
            {
                if (pass == e) beforeEvent?.Invoke();
                Event.current = pass;
                try { view.DrawGUI(); }
                finally { Event.current = null; }
            }
            EditorApplication.Tick();
        }

        // The view repainted, as after each input event: what its GUI pass shows (labels, measures, buttons).
        public static List<string> Repaint()
        {
            Send(new Event { type = EventType.Repaint, mousePosition = s_Mouse }, GuiHost.Drawn.Clear);
            return GuiHost.Drawn;
        }

        // The mouse (button 0) going down, dragged, up or moved to a GUI point of the view; the hand moves there first (a move, or a
        // drag while the button is held) when it is elsewhere.
        public static void Mouse(EventType type, Vector2 point, EventModifiers modifiers = EventModifiers.None)
        {
            if ((type == EventType.MouseDown || type == EventType.MouseUp) && point != s_Mouse)
                Send(new Event { type = s_ButtonDown ? EventType.MouseDrag : EventType.MouseMove, mousePosition = point, modifiers = modifiers });
            if (type == EventType.MouseDown) s_ButtonDown = true;
            if (type == EventType.MouseUp) s_ButtonDown = false;
            s_Mouse = point;
            Send(new Event { type = type, mousePosition = point, modifiers = modifiers });
        }

        // Where an object is seen in the view: the centre of its renderers' bounds (else its position) as a GUI point.
        public static Vector2 PointOf(GameObject go)
        {
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
            Vector3 centre = go.transform.position;
            if (renderers.Length > 0)
            {
                Bounds b = renderers[0].bounds;
                foreach (Renderer r in renderers) b.Encapsulate(r.bounds);
                centre = b.center;
            }
            return HandleUtility.WorldToGUIPoint(centre);
        }

        // A key pressed and released in the view, at the mouse.
        public static void Key(KeyCode key, EventModifiers modifiers = EventModifiers.None)
        {
            Send(new Event { type = EventType.KeyDown, keyCode = key, modifiers = modifiers, mousePosition = s_Mouse });
            Send(new Event { type = EventType.KeyUp, keyCode = key, modifiers = modifiers, mousePosition = s_Mouse });
        }

        // The Tools overlay: a built-in tool (View, Move, Rotate, Scale, Rect, Transform), a global editor tool, or a component tool
        // of the selection, by its display name or class name. Null when done, else what the editor says.
        public static string ChooseTool(string name)
        {
            Open();
            if (Enum.TryParse(name, true, out Tool builtIn) && builtIn != Tool.Custom && builtIn != Tool.None)
            {
                ToolManager.SetBuiltInTool(builtIn);
                return null;
            }
            foreach (Type t in EditorReflection.AllTypes().Where(t => typeof(EditorTool).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var a = (EditorToolAttribute)Attribute.GetCustomAttribute(t, typeof(EditorToolAttribute));
                if (a == null || !(a.displayName == name || t.Name == name || t.FullName == name)) continue;
                if (a.targetType != null && !Selection.gameObjects.Any(g => g.GetComponent(a.targetType) != null))
                    return "the tool '" + name + "' is for a selected " + a.targetType.Name + " (none is selected)";
                ToolManager.SetActiveTool(t);
                return ToolManager.activeToolType == t ? null : "the tool '" + name + "' is not available";
            }
            return "no editor tool named '" + name + "'";
        }

        // The overlay with this id or display name: "on"/"off" shows or hides it, any other word presses the toggle or button of its
        // content with that text, tooltip or name. Null when done (with whether it is shown, its toggles' states and the labels its
        // content shows), else what the editor says.
        public static string Overlay(string id, string action, out bool shown, out List<string> toggles, out List<string> labels)
        {
            string answer = Overlay(id, action, out shown, out toggles);
            labels = shown ? Find(id).overlay.content?.Query<Label>().ToList().Select(l => l.text).ToList() ?? new List<string>() : new List<string>();
            return answer;
        }

        static (string id, Overlay overlay) Find(string id) => Open().Overlays.FirstOrDefault(o => o.id == id ||
            ((OverlayAttribute)Attribute.GetCustomAttribute(o.overlay.GetType(), typeof(OverlayAttribute)))?.displayName == id);

        public static string Overlay(string id, string action, out bool shown, out List<string> toggles)
        {
            shown = false;
            toggles = new List<string>();
            (string id, Overlay overlay) found = Find(id);
            if (found.overlay == null) return "no overlay '" + id + "' (" + string.Join(", ", Open().Overlays.Select(o => o.id)) + ")";
            shown = found.overlay.displayed;
            if (action == "on" || action == "off")
            {
                found.overlay.displayed = shown = action == "on";
                EditorApplication.Tick();
                return null;
            }
            if (!shown) return "the overlay '" + id + "' is hidden";
            List<VisualElement> content = found.overlay.content?.Query<VisualElement>().ToList() ?? new List<VisualElement>();
            foreach (Toggle t in content.OfType<Toggle>()) toggles.Add((t.text ?? t.tooltip ?? t.name) + ": " + (t.value ? "on" : "off"));
            VisualElement pressed = content
                .FirstOrDefault(e => (e is Toggle || e is Button) && new[] { (e as Toggle)?.text, (e as Button)?.text, e.tooltip, e.name }.Contains(action));
            if (pressed == null) return "no toggle '" + action + "' in the overlay '" + id + "'";
            if (!pressed.enabledInHierarchy) return "'" + action + "' is disabled";
            if (pressed is Toggle toggle) toggle.value = !toggle.value;
            else ((Button)pressed).clickable?.SimulateClick();
            EditorApplication.Tick();
            toggles = content.OfType<Toggle>().Select(t => (t.text ?? t.tooltip ?? t.name) + ": " + (t.value ? "on" : "off")).ToList();
            return null;
        }

        // Edit/Frame Selected on the object: selected, and the view centred on it.
        public static void Frame(GameObject go)
        {
            Selection.activeGameObject = go;
            Open().FrameSelected();
            EditorApplication.Tick();
        }

        // Between test cases: the hand up, at the view's corner.
        internal static void Reset()
        {
            s_Mouse = Vector2.zero;
            s_ButtonDown = false;
            GUIUtility.hotControl = 0;
        }
    }
}
