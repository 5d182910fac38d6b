/*
 * Inspector for OctopclAmbientOcclusion that draws the default fields, refreshes defaults and
 * offers a Compute button.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity.editor
{
    [CustomEditor(typeof(OctopclAmbientOcclusion))]
    public class OctopclAmbientOcclusionEditor : Editor
    {
        public override void OnInspectorGUI()
        {

            DrawDefaultInspector();

            OctopclAmbientOcclusion self = this.target as OctopclAmbientOcclusion;

            // Runs on every inspector repaint, after the default fields are drawn, not only when
            // Compute is pressed.
            self.InitDefaultValues();

            if (GUILayout.Button("Compute"))
            {
                self.Compute();
            }
        }
    }
}
