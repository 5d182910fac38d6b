/*
 * Custom inspector for OctopclSphereIdealization: it draws the default fields, and a Compute
 * button imports the point cloud and then computes.
 */
using UnityEngine;
using UnityEditor;
using UnityEditor.Animations;


namespace xde.unity.editor
{
    [CustomEditor(typeof(OctopclSphereIdealization))]
    public class OctopclSphereIdealizationEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            var octopclSphereIdealization = target as OctopclSphereIdealization;
            // Called on every redraw, so it always comes before import and Compute.
            octopclSphereIdealization.InitDefaultValues();

            if (GUILayout.Button("Compute"))
            {
                // A false return stops the click here, without calling Compute.
                if(!octopclSphereIdealization.ImportPointCloud())
                    return;

                octopclSphereIdealization.Compute();
            }
        }
    }

}
