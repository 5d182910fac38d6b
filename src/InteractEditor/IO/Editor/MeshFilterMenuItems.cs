#if UNITY_EDITOR
using UnityEngine;
using UnityEditor;

namespace InteractEditor.IO.Editor
{
    static class MeshFilterMenuItems
    {
        [MenuItem("GameObject/INTERACT/Export/Export to STL", false, 10)]
        [MenuItem("INTERACT/Export/Export to STL", false, 7)]
        static void ExportMeshToStl(MenuCommand p_menuCommand)
        {
            var go = Selection.activeGameObject;
            if (go != null)
            {
                StlExporter.ExportFromMeshFilter(go.GetComponent<MeshFilter>());
            }
        }

        [MenuItem("GameObject/INTERACT/Export/Export to STL", true)]
        [MenuItem("INTERACT/Export/Export to STL", true)]
        static bool ValidateExportMeshToStl(MenuCommand p_menuCommand)
        {
            var go = Selection.activeGameObject;
            return (go != null) && (go.GetComponent<MeshFilter>() != null);
        }
    }
}
#endif
