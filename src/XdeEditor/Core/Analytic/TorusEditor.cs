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

            // Every selected torus is rebuilt when several tori are edited.
            if (GUI.changed)
                foreach (Object t in targets)
                    ((Torus)t).ComputeMesh();
        }
    }
}
