// Stand-in for the Unity editor: the user's mouse and key events in the scene view (not a Unity API) — the host sends one, the
// scene view runs its GUI pass with it as Event.current (the active editor tool, then duringSceneGui), then the editor updates.
using UnityEngine;

namespace UnityEditor.Host
{
    public static class SceneViewInput
    {
        public static void Send(Event e)
        {
            SceneView view = EditorWindow.GetWindow<SceneView>();
            Event.current = e;
            try { view.DrawGUI(); }
            finally { Event.current = null; }
            EditorApplication.Tick();
        }
    }
}
