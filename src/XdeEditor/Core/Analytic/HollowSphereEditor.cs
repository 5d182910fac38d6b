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

            // Every selected hollow sphere is rebuilt when several are edited.
            if (GUI.changed)
                foreach (var t in targets)
                    ((HollowSphere)t).ComputeMesh();
        }
    }
}
