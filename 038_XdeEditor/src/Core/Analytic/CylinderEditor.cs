using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Rebuilds the cylinder mesh whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(Cylinder)), CanEditMultipleObjects]
    public class CylinderEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Only the primary target is rebuilt, even when several cylinders are edited.
            if (GUI.changed)
                ((Cylinder)target).ComputeMesh();
        }
    }
}
