/*
 * Inspector for OctopclTreeServer with a database file picker above the default fields and buttons
 * for CenterOrigin and AlignFloor below them.
 */
using UnityEngine;
using UnityEditor;

namespace xde.unity.editor{

[CustomEditor( typeof (OctopclTreeServer))  ]
public class OctoplcTreeServerEditor: Editor
{
    public override void OnInspectorGUI()
    {
        // Get target component 
        OctopclTreeServer comp = target as OctopclTreeServer ;
        if (GUILayout.Button ("Import Database"))
        {
            string path = EditorUtility.OpenFilePanelWithFilters("Import point cloud database", comp.filePath, 
                new string[] {
                    "DB file", "db,DB",
                });
            if (path != "")
            {
                Undo.RecordObject(comp, "Import Database");
                comp.filePath = path ;
                // A path inside the project's Assets folder is stored relative to the project, so
                // <dataPath>/Data/x.db becomes Assets/Data/x.db; other paths stay absolute. Undo
                // is recorded before the change.
                if (comp.filePath.StartsWith(Application.dataPath)) {
                    comp.filePath  = "Assets" + 
                        comp.filePath.Substring(Application.dataPath.Length);
                }
            }
        }
        DrawDefaultInspector();
        if (GUILayout.Button ("Center Octree Origin"))
        {
            comp.CenterOrigin();
        }
        if (GUILayout.Button ("Align To Floor"))
        {
            comp.AlignFloor();
        }
    }
}

}
