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

            // Every selected sphere is rebuilt when several spheres are edited.
            if (GUI.changed)
                foreach (var t in targets)
                    ((Sphere)t).ComputeMesh();
        }
    }
}
