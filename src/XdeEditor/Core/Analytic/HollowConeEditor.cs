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

            // Every selected hollow cone is rebuilt when several hollow cones are edited.
            if (GUI.changed)
                foreach (Object t in targets)
                    ((HollowCone)t).ComputeMesh();
        }
    }
}
