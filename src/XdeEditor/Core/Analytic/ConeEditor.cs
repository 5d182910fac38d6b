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

            // Every selected cone is rebuilt when several cones are edited.
            if (GUI.changed)
                foreach (var t in targets)
                    ((Cone)t).ComputeMesh();
        }
    }
}
