using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the sphere mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(Sphere)), CanEditMultipleObjects]
    public class SphereEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several spheres are edited.
            if (GUI.changed)
                ((Sphere)target).ComputeMesh();
        }
    }
}
