/*
 * Draws a custom inspector for OctopclCollisionScene: property handles are looked up once on
 * enable, then each GUI pass edits resolution and min_point_intersected through delayed fields.
 */
using UnityEditor;
using UnityEngine;
using xde.unity;

namespace InteractEditor.PointCloud
{
    [CustomEditor(typeof(OctopclCollisionScene))]
    public class OctopclCollisionSceneInspector : UnityEditor.Editor
    {
        private SerializedProperty resolution;
        private SerializedProperty min_point_intersected;

        private void OnEnable()
        {
            this.resolution = serializedObject.FindProperty("resolution");
            this.min_point_intersected = serializedObject.FindProperty("min_point_intersected");
        }
        public override void OnInspectorGUI()
        {
            serializedObject.Update();

            // Delayed fields return a new value only when Enter is pressed or focus leaves, not on
            // every keystroke.
            this.resolution.floatValue = EditorGUILayout.DelayedFloatField(new GUIContent("resolution"),
                this.resolution.floatValue);

            this.min_point_intersected.intValue = EditorGUILayout.DelayedIntField(new GUIContent("min_point_intersected"),
                this.min_point_intersected.intValue);

            // Writes the edits back to the target and records them for undo.
            serializedObject.ApplyModifiedProperties();
        }
    }
}
