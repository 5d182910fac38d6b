// Stand-in for the Unity editor's Inspector window (InspectorWindow, Window/General/Inspector): it draws the selection's editors,
// as the host's `inspect` with no argument does.
using UnityEditor.Host;

namespace UnityEditor
{
    class InspectorWindow : EditorWindow
    {
        [MenuItem("Window/General/Inspector")]
        static void ShowInspector() => GetWindow<InspectorWindow>(false, "Inspector");

        void OnGUI()
        {
            if (Selection.activeObject != null) EditorHost.DrawInspector(Selection.activeObject);
        }
    }
}
