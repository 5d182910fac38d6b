// Stand-in for the Unity editor's Hierarchy window (SceneHierarchyWindow): the active scene's objects, every item expanded, each
// row drawn with its name and then EditorApplication.hierarchyWindowItemOnGUI called for it, as the window does for each visible
// item; what the callbacks draw on a row is recorded on the row's line.
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;

namespace UnityEditor
{
    class SceneHierarchyWindow : EditorWindow
    {
        const float RowHeight = 16f, Indent = 14f;
        int m_Row;

        void OnGUI()
        {
            m_Row = 0;
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) DrawItem(root.transform, 0);
        }

        void DrawItem(Transform t, int depth)
        {
            int before = GuiHost.Drawn.Count;
            var row = new Rect(depth * Indent, m_Row++ * RowHeight, position.width - depth * Indent, RowHeight);
            EditorApplication.hierarchyWindowItemOnGUI?.Invoke(t.gameObject.GetInstanceID(), row);
            string drawn = string.Join(", ", GuiHost.Drawn.Skip(before));
            GuiHost.Drawn.RemoveRange(before, GuiHost.Drawn.Count - before);
            GuiHost.Drawn.Add(new string(' ', depth * 2) + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + (drawn.Length > 0 ? ": " + drawn : ""));
            for (int i = 0; i < t.childCount; i++) DrawItem(t.GetChild(i), depth + 1);
        }
    }
}
