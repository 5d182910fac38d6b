/*
 * Inspector for OctopclDistanceCrop that draws the default fields plus a Crop button.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity
{
    [CustomEditor(typeof(OctopclDistanceCrop))]
    public class OctopclDistanceCropEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            OctopclDistanceCrop appearance = this.target as OctopclDistanceCrop;

            DrawDefaultInspector();

            if( GUILayout.Button("Crop") )
            {
                // The output name comes from the assigned pointcloud object, not from this
                // GameObject, so a cloud named Scan gives Scan_crop.
                appearance.Crop(appearance.pointcloud.name + "_crop");
            }
        }
    }
}
