using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the box mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(Box)), CanEditMultipleObjects]
    public class BoxEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Every selected box is rebuilt when several boxes are edited.
            if (GUI.changed)
                foreach (var t in targets)
                    ((Box)t).ComputeMesh();
        }

    }
}
