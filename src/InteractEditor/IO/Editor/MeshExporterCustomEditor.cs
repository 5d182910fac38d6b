/*
 * Adds an "Export to STL" entry to the right-click menu of a MeshFilter's mesh property, exporting
 * each selected MeshFilter through StlExporter. The menu handler is a global editor event, so it
 * is attached while the inspector is enabled and detached when disabled.
 */
using UnityEditor;
using UnityEngine;

namespace InteractEditor.IO.Editor
{
    [CanEditMultipleObjects]
    [CustomEditor(typeof(MeshFilter))]
    class MeshExporterCustomEditor : UnityEditor.Editor
    {
        private void OnEnable()
        {
            EditorApplication.contextualPropertyMenu += OnPropertyContextMenu;
        }

        private void OnDisable()
        {
            // Without this removal, closed inspectors would keep adding duplicate menu items.
            EditorApplication.contextualPropertyMenu -= OnPropertyContextMenu;
        }

        private void OnPropertyContextMenu(GenericMenu p_menu, SerializedProperty p_property)
        {
            if (p_property.name == "m_Mesh")
            {
                p_menu.AddItem(new GUIContent("Export to STL"),
                    false,
                    () =>
                    {
                        // Multi-object editing is allowed, so every selected MeshFilter is
                        // exported, not just the one clicked.
                        foreach (Object target in targets)
                            StlExporter.ExportFromMeshFilter((MeshFilter)target);
                    });
            }
        }
    }
}
