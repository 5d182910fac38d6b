using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the hollow cone mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(HollowCone)), CanEditMultipleObjects]
    public class HollowConeEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several hollow cones are edited.
            if (GUI.changed)
                ((HollowCone)target).ComputeMesh();
        }
    }
}
