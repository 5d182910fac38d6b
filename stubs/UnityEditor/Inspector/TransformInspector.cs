// Stand-in for the Unity editor: the Transform's built-in inspector (local position, rotation as Euler angles, scale).
using UnityEngine;

namespace UnityEditor
{
    [CustomEditor(typeof(Transform))]
    internal sealed class TransformInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            var t = (Transform)target;
            EditorGUI.BeginChangeCheck();
            Vector3 position = EditorGUILayout.Vector3Field("Position", t.localPosition);
            Vector3 rotation = EditorGUILayout.Vector3Field("Rotation", t.localEulerAngles);
            Vector3 scale = EditorGUILayout.Vector3Field("Scale", t.localScale);
            if (!EditorGUI.EndChangeCheck()) return;
            Undo.RecordObject(t, "Inspector");
            (t.localPosition, t.localEulerAngles, t.localScale) = (position, rotation, scale);
        }
    }
}
