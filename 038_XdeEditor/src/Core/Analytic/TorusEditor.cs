using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the torus mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(Torus)), CanEditMultipleObjects]
    public class TorusEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several tori are edited.
            if (GUI.changed)
                ((Torus)target).ComputeMesh();
        }
    }
}
