/*
 * Replaces the Unity inspector for an OctopclFourPointsRegistration component with its default
 * fields plus a Compute button that runs the component's Compute.
 */
using UnityEditor;
using UnityEngine;

namespace cysario.unity.editor
{
    [CustomEditor(typeof(OctopclFourPointsRegistration))]
    public class OctopclFourPointsRegistrationEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            OctopclFourPointsRegistration pointsRegistration = target as OctopclFourPointsRegistration;
            // Runs on every inspector redraw, before the button check.
            pointsRegistration.InitDefaultValues();

            if(GUILayout.Button("Compute"))
            {
                pointsRegistration.Compute();
            }
        }
    }
}
