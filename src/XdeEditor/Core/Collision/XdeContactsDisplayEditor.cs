/*
 * Inspector for the contact arrow display settings, with two tabs. The base tab merges the active,
 * violated and inactive scales into one field and the three materials into one picker. A single
 * edit writes to all three, and a mixed-value marker shows when they differ. The advanced tab
 * exposes each of the three separately, plus the tolerance.
 */
using System;
using UnityEngine;
using RalmeTor.Core.Collision.Monitoring;
using UnityEditor;

namespace XdeEditor.Core.Collision
{
    [CustomEditor(typeof(XdeContactsDisplay))]
    public class XdeContactsDisplayEditor : Editor
    {
        private string[] toolbarStrings = { "Base Settings", "Advanced Settings" };
        /// <summary>
        /// Per inspector instance and not persisted, so each new inspector starts on the base tab.
        /// </summary>
        private int toolbarIndex;

        public override void OnInspectorGUI()
        {
            toolbarIndex = GUILayout.Toolbar(toolbarIndex, toolbarStrings);
            if (toolbarIndex == 0)
            {
                BasicGUI();
                return;
            }

            AdvancedGUI();
        }

        private void BasicGUI()
        {
            var scaleActive = serializedObject.FindProperty("scaleActive");
            var scaleViolated = serializedObject.FindProperty("scaleViolated");
            var scaleInactive = serializedObject.FindProperty("scaleInactive");

            // The violated scale is shown as the common value, and the field shows mixed whenever
            // any of the three differs from it.
            float val = scaleViolated.floatValue;
            EditorGUI.showMixedValue = !(val == scaleActive.floatValue && val == scaleInactive.floatValue);
            EditorGUI.BeginChangeCheck();
            val = EditorGUILayout.FloatField("Scale", val);
            // Only a real edit copies the typed value into all three scales; merely viewing leaves
            // differing values as they are.
            if (EditorGUI.EndChangeCheck())
            {
                scaleActive.floatValue = val;
                scaleViolated.floatValue = val;
                scaleInactive.floatValue = val;
            }

            var showI = serializedObject.FindProperty("showI");
            var showJ = serializedObject.FindProperty("showJ");
            var size = serializedObject.FindProperty("size");
            var arrowShader = serializedObject.FindProperty("arrowShader");
            EditorGUILayout.PropertyField(showI, new GUIContent("Display I"));
            EditorGUILayout.PropertyField(showJ, new GUIContent("Display J"));
            EditorGUILayout.PropertyField(size, new GUIContent("Scaling Method", "How is arrow size computed"));
            EditorGUILayout.PropertyField(arrowShader, new GUIContent("Shader"));
            var materialActive = serializedObject.FindProperty("materialActive");
            var materialViolated = serializedObject.FindProperty("materialViolated");
            var materialInactive = serializedObject.FindProperty("materialInactive");

            UnityEngine.Object materialVal = materialActive.objectReferenceValue;
            // Here the active material is the reference, and a change to it is copied to the
            // violated and inactive slots.
            EditorGUI.showMixedValue = !(materialVal == materialViolated.objectReferenceValue && materialVal == materialInactive.objectReferenceValue);
            EditorGUI.BeginChangeCheck();
            EditorGUILayout.PropertyField(materialActive, new GUIContent("Material"));
            if (EditorGUI.EndChangeCheck())
            {
                materialViolated.objectReferenceValue = materialActive.objectReferenceValue;
                materialInactive.objectReferenceValue = materialActive.objectReferenceValue;
            }

            // Pushes all property edits back to the target; without it the changes made through
            // these properties would not be saved.
            serializedObject.ApplyModifiedProperties();
        }

        private void AdvancedGUI()
        {
            var scaleActive = serializedObject.FindProperty("scaleActive");
            var scaleViolated = serializedObject.FindProperty("scaleViolated");
            var scaleInactive = serializedObject.FindProperty("scaleInactive");
            var arrowShader = serializedObject.FindProperty("arrowShader");

            EditorGUILayout.LabelField("Scales", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(scaleActive, new GUIContent("Active scale", "Scale of arrows for currently active contacts within the tolerance distance"));
            EditorGUILayout.PropertyField(scaleViolated, new GUIContent("Violated scale", "Scale of arrows for currently active contact in violation with the tolerance distance"));
            EditorGUILayout.PropertyField(scaleInactive, new GUIContent("Inactive scale", "Scale of contact arrows for inactive contacts"));
            EditorGUILayout.PropertyField(arrowShader, new GUIContent("Shader"));
            var materialActive = serializedObject.FindProperty("materialActive");
            var materialViolated = serializedObject.FindProperty("materialViolated");
            var materialInactive = serializedObject.FindProperty("materialInactive");

            EditorGUILayout.LabelField("Materials", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(materialActive, new GUIContent("Active material", "Material of arrows for currently active contacts within the tolerance distance"));
            EditorGUILayout.PropertyField(materialViolated, new GUIContent("Violated material", "Material of arrows for currently active contact in violation with the tolerance distance"));
            EditorGUILayout.PropertyField(materialInactive, new GUIContent("Inactive material", "Material of contact arrows for inactive contacts"));

            EditorGUILayout.LabelField("Others", EditorStyles.boldLabel);
            EditorGUILayout.PropertyField(serializedObject.FindProperty("tolerance"), new GUIContent("Tolerance", "Contact tolerance distance, should be set to Gauss Seidel tolerance."));

            // Every field here is edited through its serialized property, so this single apply
            // saves all of them.
            serializedObject.ApplyModifiedProperties();
        }
    }
}
