/*
 * Draws the inspector for XdeAsbLogicalOperator, placing the logicTest field between the
 * dependency section and the event sections that the step inspector draws.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbLogicalOperator))]
    public class XdeAsbLogicalOperatorInspector : XdeAsbStepInspector
    {
        SerializedProperty logicTestProp;

        private void OnEnable()
        {
            FindProperties();

            logicTestProp = serializedObject.FindProperty("logicTest");
        }

        public override void OnInspectorGUI()
        {
            // Update runs before drawing and ApplyModifiedProperties after, so edits from the
            // shared sections and logicTest are written back together.
            serializedObject.Update();

            DisplayDependencies();

            EditorGUILayout.PropertyField(logicTestProp);

            DisplayFoldoutEvents();

            DisplayEvents();

            serializedObject.ApplyModifiedProperties();
        }
    }
}
