/*
 * Custom inspector for OctopclPlaneIdealization that draws the default fields and adds a Compute
 * button, which runs the point cloud import and then Compute.
 */
using UnityEngine;
using UnityEditor;
using UnityEditor.Animations;


namespace xde.unity.editor
{
    [CustomEditor(typeof(OctopclPlaneIdealization))]
    public class OctopclPlaneIdealizationEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            var octopclPlaneIdealization = target as OctopclPlaneIdealization;
            // This runs on each OnInspectorGUI pass, ahead of the button check.
            octopclPlaneIdealization.InitDefaultValues();

            if (GUILayout.Button("Compute"))
            {
                // Compute runs only after the import reports success.
                if(!octopclPlaneIdealization.ImportPointCloud())
                    return;
                    
                octopclPlaneIdealization.Compute();
            }
        }
    }

}
