/*
 * Inspector for XdeInterferencesMonitor that shows a single body, a body pair or a group pair,
 * depending on the MonitorMode imported statically from that class. Editing the mode or any shown
 * field triggers the component's ResetId, and ApplyModifiedProperties runs last.
 */
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core;
using static RalmeTor.Core.Collision.Monitoring.XdeInterferencesMonitor;
using RalmeTor.Core.Collision.Monitoring;

namespace XdeEditor.Core.Collision
{
    // Inspector for XdeInterferencesMonitor
    [CustomEditor(typeof(XdeInterferencesMonitor))]
    public class XdeInterferencesMonitorEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            SerializedProperty monitorProp = serializedObject.FindProperty("monitor");
            SerializedProperty modeProp = serializedObject.FindProperty("mode");
            SerializedProperty groupAProp = serializedObject.FindProperty("groupA");
            SerializedProperty groupBProp = serializedObject.FindProperty("groupB");
            SerializedProperty bodyAProp = serializedObject.FindProperty("bodyA");
            SerializedProperty bodyBProp = serializedObject.FindProperty("bodyB");

            XdeInterferencesMonitor monitor = target as XdeInterferencesMonitor;

            EditorGUILayout.PropertyField(monitorProp);
            // The mode is taken before its popup is drawn, so a newly chosen mode changes the
            // shown fields only on the following repaint.
            MonitorMode mode = (MonitorMode)modeProp.enumValueIndex;

            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(modeProp);
            // Only MODE_BODY and MODE_BODY_PAIR are tested, and every other mode value shows
            // groupA and groupB.
            if (mode == MonitorMode.MODE_BODY)
            {
                EditorGUILayout.PropertyField(bodyAProp, new GUIContent("body"));
            }
            else if (mode == MonitorMode.MODE_BODY_PAIR)
            {
                EditorGUILayout.PropertyField(bodyAProp);
                EditorGUILayout.PropertyField(bodyBProp);
            }
            else
            {
                EditorGUILayout.PropertyField(groupAProp);
                EditorGUILayout.PropertyField(groupBProp);
            }

            if (EditorGUI.EndChangeCheck())
            {
                // The change check covers the mode popup and the body or group fields, so any of
                // these edits resets the id, before the new values are applied.
                monitor.ResetId();
            }

            serializedObject.ApplyModifiedProperties();
        }

    }
}
