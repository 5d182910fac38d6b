/*
 * Draws the XdeCollisionGroupsMonitor inspector from its serialized fields and passes each edited
 * setting straight to the component through its setter. Each field sits in its own change check,
 * so only the setting that was actually edited is sent. The chosen filter decides which one list
 * is shown: bodies, body pairs, groups or group pairs. In play mode a button asks the monitor to
 * refresh what it watches, and serialized values are written back last.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Collision.Monitoring;
using xde_types.core;

namespace XdeEditor.Core.Collision
{
    // Inspector for XdeCollisionGroupsMonitor
    [CustomEditor(typeof(XdeCollisionGroupsMonitor))]
    public class XdeCollisionGroupsMonitorEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            SerializedProperty enableMonitoringProp = serializedObject.FindProperty("enableMonitoring");
            SerializedProperty toleranceProp = serializedObject.FindProperty("tolerance");
            SerializedProperty filterProp = serializedObject.FindProperty("filter");
            SerializedProperty typeProp = serializedObject.FindProperty("type");
            SerializedProperty bodiesProp = serializedObject.FindProperty("bodies");
            SerializedProperty bodyPairsProp = serializedObject.FindProperty("bodyPairs");
            SerializedProperty groupsProp = serializedObject.FindProperty("groups");
            SerializedProperty groupPairProp = serializedObject.FindProperty("groupPairs");

            XdeCollisionGroupsMonitor monitor = target as XdeCollisionGroupsMonitor;

            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(enableMonitoringProp);
            if (EditorGUI.EndChangeCheck())
            {
                // The setter receives the new value here, before ApplyModifiedProperties stores it
                // in the serialized field at the end of the method.
                monitor.EnableMonitoring(enableMonitoringProp.boolValue);
            }

            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(toleranceProp);
            if (EditorGUI.EndChangeCheck())
            {
                monitor.SetTolerance(toleranceProp.floatValue);
            }
            
            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(typeProp);
            if (EditorGUI.EndChangeCheck())
            {
                // enumValueIndex is a position in the enum's declaration list, so this cast gives
                // the intended member only while declaration order and numeric values agree.
                monitor.SetType((monitoring_type)typeProp.enumValueIndex);
            }

            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(filterProp);
            // Read after the field is drawn, so a filter picked in this same pass already decides
            // which list appears below.
            monitoring_filter filter = (monitoring_filter)filterProp.enumValueIndex;

            if (EditorGUI.EndChangeCheck())
            {
                monitor.SetFilter(filter);
            }

            // FILTER_NONE matches no case, so no list is drawn.
            switch (filter)
            {
            case monitoring_filter.FILTER_BY_BODY:
                EditorGUILayout.PropertyField(bodiesProp);
                break;
            
            case monitoring_filter.FILTER_BY_BODY_PAIR:
                EditorGUILayout.PropertyField(bodyPairsProp);
                break;
            
            case monitoring_filter.FILTER_BY_GROUP:
                EditorGUILayout.PropertyField(groupsProp);
                break;
            
            case monitoring_filter.FILTER_BY_GROUP_PAIR:
                EditorGUILayout.PropertyField(groupPairProp);
                break;
            }

            // Because && short-circuits, the button is laid out only in play mode and with a
            // filter other than FILTER_NONE.
            if (Application.isPlaying && filter != monitoring_filter.FILTER_NONE && GUILayout.Button("Update monitored elements"))
            {
                monitor.UpdateMonitorings();
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
