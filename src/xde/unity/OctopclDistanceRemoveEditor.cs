/*
 * Inspector for OctopclDistanceRemove that draws the default fields plus a Remove button.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity
{
    [CustomEditor(typeof(OctopclDistanceRemove))]
    public class OctopclDistanceRemoveEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            OctopclDistanceRemove appearance = this.target as OctopclDistanceRemove;

            DrawDefaultInspector();

            if( GUILayout.Button("Remove") )
            {
                // The output name comes from the assigned pointcloud object, so a cloud named Scan
                // gives Scan_remove.
                appearance.Remove(appearance.pointcloud.name + "_remove");
            }
        }
    }
}
