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

            // Only the primary target is rebuilt, even when several boxes are edited.
            if (GUI.changed)
                ((Box)target).ComputeMesh();
        }

    }
}
