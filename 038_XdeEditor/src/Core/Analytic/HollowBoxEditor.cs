using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the hollow box mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(HollowBox)), CanEditMultipleObjects]
    public class HollowBoxEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several hollow boxes are edited.
            if (GUI.changed)
                ((HollowBox)target).ComputeMesh();
        }
    }
}
