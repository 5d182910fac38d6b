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

            // Every selected hollow box is rebuilt when several are edited.
            if (GUI.changed)
                foreach (Object t in targets)
                    ((HollowBox)t).ComputeMesh();
        }
    }
}
