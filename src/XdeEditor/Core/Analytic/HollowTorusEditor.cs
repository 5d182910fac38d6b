/*
 * Unity inspector for HollowTorus components that draws the default fields and regenerates each
 * selected hollow torus's mesh after an edit.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    [CustomEditor(typeof(HollowTorus)), CanEditMultipleObjects]
    public class HollowTorusEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            // Must run before the check, because GUI.changed is set by these fields.
            DrawDefaultInspector();

            // Every selected hollow torus is rebuilt.
            if (GUI.changed)
                foreach (var t in targets)
                    ((HollowTorus)t).ComputeMesh();
        }
    }
}
