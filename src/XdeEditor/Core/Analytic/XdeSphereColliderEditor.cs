using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Analytic;

namespace XdeEditor.Core.Analytic
{
    /// <summary>
    /// Calls Build on the sphere collider whenever an inspector field changes.
    /// </summary>
    [CustomEditor(typeof(XdeSphereCollider)), CanEditMultipleObjects]
    public class XdeSphereColliderEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            // Every selected target is built when several colliders are edited.
            if (GUI.changed)
                foreach (var t in targets)
                    (t as XdeSphereCollider).Build();
        }
    }
}
