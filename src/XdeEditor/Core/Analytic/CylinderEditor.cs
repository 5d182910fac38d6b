/*
 * Unity inspector for Cylinder components that draws the default fields and regenerates each
 * selected cylinder's mesh after an edit.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    [CustomEditor(typeof(Cylinder)), CanEditMultipleObjects]
    public class CylinderEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            // Must run before the check, because GUI.changed is set by these fields.
            DrawDefaultInspector();

            // Every selected cylinder is rebuilt when a field changes.
            if (GUI.changed)
                foreach (var t in targets)
                    ((Cylinder)t).ComputeMesh();
        }
    }
}
