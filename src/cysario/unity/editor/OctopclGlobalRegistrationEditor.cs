/*
 * Inspector for an OctopclGlobalRegistration component: draws its default fields, then a Compute
 * button that calls the component's Compute when clicked.
 */
using UnityEditor;
using UnityEngine;

namespace cysario.unity.editor
{
    [CustomEditor(typeof(OctopclGlobalRegistration))]
    public class OctopclGlobalRegistrationEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            OctopclGlobalRegistration globalRegistration = target as OctopclGlobalRegistration;
            // Called on each inspector redraw, so it always runs before a Compute click is
            // handled.
            globalRegistration.InitDefaultValues();

            if (GUILayout.Button("Compute"))
            {
                globalRegistration.Compute();
            }
        }
    }
}
