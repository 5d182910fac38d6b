using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the hollow sphere mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(HollowSphere)), CanEditMultipleObjects]
    public class HollowSphereEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several hollow spheres are edited.
            if (GUI.changed)
                ((HollowSphere)target).ComputeMesh();
        }
    }
}
