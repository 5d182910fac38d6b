/*
 * Draws the XdeContactsMonitor inspector and shows only the body or group fields that the current
 * monitor mode uses. Any edit to the mode or to those fields makes the component reset its id
 * before serialized values are written back.
 */
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using static RalmeTor.Core.Collision.Monitoring.XdeInterferencesMonitor;
using RalmeTor.Core.Collision.Monitoring;

namespace XdeEditor.Core.Collision
{
    // Inspector for XdeContactsMonitor
    [CustomEditor(typeof(XdeContactsMonitor))]
    public class XdeContactsMonitorEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            SerializedProperty monitorProp = serializedObject.FindProperty("monitor");
            SerializedProperty modeProp = serializedObject.FindProperty("mode");
            SerializedProperty groupAProp = serializedObject.FindProperty("groupA");
            SerializedProperty groupBProp = serializedObject.FindProperty("groupB");
            SerializedProperty bodyAProp = serializedObject.FindProperty("bodyA");
            SerializedProperty bodyBProp = serializedObject.FindProperty("bodyB");

            XdeContactsMonitor monitor = target as XdeContactsMonitor;

            EditorGUILayout.PropertyField(monitorProp);
            // Mode is read before its field is drawn, so after a new mode is picked, the matching
            // fields appear on the next repaint.
            MonitorMode mode = (MonitorMode)modeProp.enumValueIndex;

            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(modeProp);
            // MODE_BODY needs one body and relabels bodyA as "body", MODE_BODY_PAIR shows both
            // bodies, and any other mode falls through to the group pair.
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
                // Called before ApplyModifiedProperties, so the component's own fields still hold
                // their previous values when the id is reset.
                monitor.ResetId();
            }

            serializedObject.ApplyModifiedProperties();
        }

    }
}
