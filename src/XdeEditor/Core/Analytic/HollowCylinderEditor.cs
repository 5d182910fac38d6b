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

            // Every selected hollow cylinder is rebuilt when a field is edited.
            if (GUI.changed)
                foreach (var t in targets)
                    ((HollowCylinder)t).ComputeMesh();
        }
    }
}
