using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the cone mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(Cone)), CanEditMultipleObjects]
    public class ConeEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several cones are edited.
            if (GUI.changed)
                ((Cone)target).ComputeMesh();
        }
    }
}
