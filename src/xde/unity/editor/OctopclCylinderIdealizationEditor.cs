/*
 * Custom inspector for OctopclCylinderIdealization: the default fields plus a Compute button that
 * imports a point cloud, then computes.
 */
using UnityEngine;
using UnityEditor;
using UnityEditor.Animations;


namespace xde.unity.editor
{
    [CustomEditor(typeof(OctopclCylinderIdealization))]
    public class OctopclCylinderIdealizationEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            var octopclCylinderIdealization = target as OctopclCylinderIdealization;
            // Runs on every inspector redraw, before any click is handled.
            octopclCylinderIdealization.InitDefaultValues();

            if (GUILayout.Button("Compute"))
            {
                // If the import returns false, the click ends here and Compute is skipped.
                if(!octopclCylinderIdealization.ImportPointCloud())
                    return;

                octopclCylinderIdealization.Compute();
            }
        }
    }

}
