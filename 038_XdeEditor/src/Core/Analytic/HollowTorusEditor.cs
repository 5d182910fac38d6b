using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the hollow torus mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(HollowTorus)), CanEditMultipleObjects]
    public class HollowTorusEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several hollow tori are edited.
            if (GUI.changed)
                ((HollowTorus)target).ComputeMesh();
        }
    }
}
