/*
 * Inspector for a group query that picks its group from a popup listing the groups in the shared
 * collision rule set. The labels and the matching selection are built once when the inspector is
 * enabled. A pick writes the chosen group back into the serialized group field.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Collision;
using UnityEditor;

namespace XdeEditor.Core.Collision
{
    [CustomEditor(typeof(XdeGroupQueryType))]
    public class XdeGroupQueryTypeInspector : Editor
    {
        private string[] groupLabels;
        private List<XdeCollisionGroup> groups;
        private int selectedGroup = 0;

        private XdeCollisionRuleSet ruleSet;

        /// <summary>
        /// Builds the labels in the rule set's UniqueGroups order and selects the index of the
        /// currently assigned group, or 0 if it is not found. Without a rule set the label list is
        /// empty, which hides the popup.
        /// </summary>
        private void UpdateGroups()
        {
            selectedGroup = 0;
            var value = serializedObject.FindProperty("group").objectReferenceValue as XdeCollisionGroup;
            if (ruleSet != null)
            {
                groups = ruleSet.UniqueGroups;
                groupLabels = new string[groups.Count];
                for (int i = 0; i < groupLabels.Length; i++)
                {
                    groupLabels[i] = groups[i].name;
                    if (groups[i] == value)
                        selectedGroup = i;
                }
            }
            else
            {
                groupLabels = new string[0];
            }
        }

        public void OnEnable()
        {
            ruleSet = XdeCollisionRuleSet.Instance;
            UpdateGroups();
        }

        public override void OnInspectorGUI()
        {
            var groupQ = target as XdeGroupQueryType;
            if (groupLabels != null && groupLabels.Length > 0)
            {
                var sp = serializedObject.FindProperty("group");
                EditorGUI.BeginChangeCheck();
                selectedGroup = EditorGUILayout.Popup(new GUIContent("Group"), selectedGroup, groupLabels);
                if (EditorGUI.EndChangeCheck())
                {
                    // The index maps into groups, which was filled in the same order as
                    // groupLabels.
                    sp.objectReferenceValue = groups[selectedGroup];
                }
            }
            
            EditorGUILayout.PropertyField(
                serializedObject.FindProperty("queryType"));

            // The update button is offered only while physics is active.
            if (XdeSceneInspector.IsPhysicActive)
                if (GUILayout.Button("Update Query Type"))
                {
                    groupQ.UpdateQueryType();
                }
            serializedObject.ApplyModifiedProperties();
        }
    }
}
