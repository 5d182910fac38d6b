/*
 * Custom Unity inspector for XdeKinectSmartAttach that edits two index-aligned serialized arrays,
 * skeleton trackers and their per-tracker "detach when not visible" flags, as one list, plus a
 * foldout for the attach and detach timers. OnEnable caches the serialized properties, and
 * OnInspectorGUI reads and writes them between Update and ApplyModifiedProperties.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Human;

namespace XdeEditor.Human
{
    [CustomEditor(typeof(XdeKinectSmartAttach))]
    public class XdeKinectSmartAttachInspector : UnityEditor.Editor
    {
        /// <summary>
        /// Plain field, not serialized, so the foldout state is kept only while this inspector
        /// instance lives.
        /// </summary>
        bool showAdvanced;

        SerializedProperty attachTimerProp;
        SerializedProperty detachTimerProp;
        SerializedProperty detachChecks;
        SerializedProperty trackers;

        void OnEnable()
        {
            attachTimerProp = serializedObject.FindProperty("attachTimer");
            detachTimerProp = serializedObject.FindProperty("detachTimer");
            // Element i of this array belongs to tracker i, so every insert or delete here is
            // mirrored on trackers.
            detachChecks = serializedObject.FindProperty("detachWhenNotVisible");
            trackers = serializedObject.FindProperty("skeletonTrackers");
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();

            for (int i = 0; i < trackers.arraySize; i++)
            {
                // Tracker i
                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.PropertyField(trackers.GetArrayElementAtIndex(i), new GUIContent("Tracker " + i));
                bool removeTracker = false;
                if (GUILayout.Button("X"))
                    removeTracker = true;
                EditorGUILayout.EndHorizontal();
                EditorGUI.indentLevel = 1;
                // Detach when not visible i
                EditorGUILayout.PropertyField(detachChecks.GetArrayElementAtIndex(i), new GUIContent("Detach when not visible"));

                EditorGUI.indentLevel = 0;
                if (removeTracker)
                {
                    // Have to do both to force null value?
                    trackers.GetArrayElementAtIndex(i).objectReferenceValue = null;
                    trackers.DeleteArrayElementAtIndex(i);

                    // Removed at the same index to keep both arrays the same length and aligned.
                    detachChecks.DeleteArrayElementAtIndex(i);
                }
            }
            EditorGUILayout.BeginHorizontal();
            if (GUILayout.Button("Add Tracker"))
            {
                trackers.InsertArrayElementAtIndex(trackers.arraySize);
                detachChecks.InsertArrayElementAtIndex(detachChecks.arraySize);
            }
            EditorGUILayout.EndHorizontal();

            GUIContent advancedLabel = new GUIContent("Advanced");
            showAdvanced = EditorGUILayout.Foldout(showAdvanced, advancedLabel);
            if (showAdvanced)
            {
                EditorGUI.indentLevel = 1;
                // Attach timer
                EditorGUILayout.PropertyField(attachTimerProp);
                // Detach timer
                EditorGUILayout.PropertyField(detachTimerProp);
                EditorGUI.indentLevel = 0;
            }
            // Writes the edits back to the component, recording them for undo.
            serializedObject.ApplyModifiedProperties();
            
        }
    }
}
