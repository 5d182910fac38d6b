/*
 * Draws the Inspector for XdeAsbEndlessPlacing through serialized properties and reuses the base
 * step inspector for the dependencies and the events foldout.
 */
using UnityEditor;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbEndlessPlacing))]
    public class XdeAsbEndlessPlacingInspector : XdeAsbStepInspector
    {

        private XdeAsbEndlessPlacing endlessPlacing;

        //Displayed variables
        SerializedProperty intpointsProp;
        SerializedProperty keypointsProp;
        SerializedProperty keypointReachedProp;

        private void OnEnable()
        {
            this.FindProperties();

            endlessPlacing = target as XdeAsbEndlessPlacing;
            // These strings must match serialized field names in XdeAsbEndlessPlacing;
            // FindProperty returns null for a name it cannot find.
            intpointsProp = serializedObject.FindProperty("interestPoints");
            keypointsProp = serializedObject.FindProperty("keypoints");
            keypointReachedProp = serializedObject.FindProperty("keypointReached");
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();

            this.DisplayDependencies();

            //Displayed variables
            EditorGUILayout.PropertyField(intpointsProp, new UnityEngine.GUIContent("Parts to place"), true);
            // Passing true draws each list with all its elements, not just its header.
            EditorGUILayout.PropertyField(keypointsProp, new UnityEngine.GUIContent("Keypoints to reach"), true);



            this.DisplayFoldoutEvents();
            // The keypoint-reached event is drawn only while the events foldout is open, ahead of
            // the shared events.
            if (step.foldoutEvents)
            {
                EditorGUILayout.PropertyField(keypointReachedProp, new UnityEngine.GUIContent("On keypoint reached"), true);
                this.DisplayEvents();
            }

            // Writes the edited values back to the object, which also records them for undo.
            serializedObject.ApplyModifiedProperties();
        }

    }
}
