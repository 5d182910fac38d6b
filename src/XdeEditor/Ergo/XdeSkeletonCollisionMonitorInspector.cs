/*
 * Replaces the XdeSkeletonCollisionMonitor inspector with four serialized fields, skeleton,
 * rightHand, leftHand and groupMonitor, plus two buttons that create contact and interference
 * monitors. The buttons appear only outside play mode.
 */
using UnityEditor;
using UnityEngine;

using RalmeTor.Ergo;

namespace XdeEditor.Ergo
{
    [CustomEditor(typeof(XdeSkeletonCollisionMonitor))]
    public class XdeSkeletonCollisionMonitorInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            XdeSkeletonCollisionMonitor script = target as XdeSkeletonCollisionMonitor;

            // Refreshes serializedObject before the fields are drawn; their edits are written back
            // by ApplyModifiedProperties at the end.
            serializedObject.Update();

            EditorGUILayout.PropertyField(serializedObject.FindProperty("skeleton"));
            EditorGUILayout.PropertyField(serializedObject.FindProperty("rightHand"));
            EditorGUILayout.PropertyField(serializedObject.FindProperty("leftHand"));
            EditorGUILayout.PropertyField(serializedObject.FindProperty("groupMonitor"));

            // The create calls run directly on the component, outside the serializedObject update
            // and apply pair.
            if (!Application.isPlaying)
            {
                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Create Contact Monitors"))
                {
                    script.CreateContactMonitors();
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                if (GUILayout.Button("Create Interference Monitors"))
                {
                    script.CreateInterferenceMonitors();
                }
                EditorGUILayout.EndHorizontal();
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
