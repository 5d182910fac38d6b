using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the hollow cylinder mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(HollowCylinder)), CanEditMultipleObjects]
    public class HollowCylinderEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several hollow cylinders are edited.
            if (GUI.changed)
                ((HollowCylinder)target).ComputeMesh();
        }
    }
}
