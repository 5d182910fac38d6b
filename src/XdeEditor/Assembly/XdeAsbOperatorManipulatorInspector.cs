/*
 * Draws the inspector for XdeAsbOperatorManipulator and, through a subclass, for its grasp
 * variant. The left and right manipulators and the weld option are always shown. Turning on pull
 * to disassemble reveals the distance threshold and the physical and tracked body fields for each
 * hand. The grasp variant also gets a button that fills the palms automatically.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbOperatorManipulator))]
    public class XdeAsbOperatorManipulatorInspector : Editor
    {
        protected SerializedProperty physicBodyLeftProp;
        protected SerializedProperty trackedBodyLeftProp;
        protected SerializedProperty physicBodyRightProp;
        protected SerializedProperty trackedBodyRightProp;
        protected SerializedProperty manipulatorLeftProp;
        protected SerializedProperty manipulatorRightProp;

        protected SerializedProperty weldOnDetachProp;

        protected XdeAsbOperatorManipulator operatorManipulator;
        protected XdeAsbOperatorGraspManipulator operatorGraspManipulator;

        /// <summary>
        /// Protected, so the derived grasp inspector uses the same setup when it is enabled.
        /// </summary>
        protected void OnEnable()
        {
            operatorManipulator = target as XdeAsbOperatorManipulator;
            // This cast gives null unless the target is an XdeAsbOperatorGraspManipulator, which
            // hides the palm-finding button for other targets.
            operatorGraspManipulator = target as XdeAsbOperatorGraspManipulator;
            manipulatorLeftProp = serializedObject.FindProperty("manipulatorLeft");
            manipulatorRightProp = serializedObject.FindProperty("manipulatorRight");
            physicBodyLeftProp = serializedObject.FindProperty("physicBodyLeft");
            trackedBodyLeftProp = serializedObject.FindProperty("trackedBodyLeft");
            physicBodyRightProp = serializedObject.FindProperty("physicBodyRight");
            trackedBodyRightProp = serializedObject.FindProperty("trackedBodyRight");

            weldOnDetachProp = serializedObject.FindProperty("weldOnDetach");
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();
            EditorGUILayout.PropertyField(manipulatorLeftProp);
            EditorGUILayout.PropertyField(manipulatorRightProp);
            EditorGUILayout.PropertyField(weldOnDetachProp, new GUIContent("Weld object to void when detached"));

            // Toggle and FloatField write directly onto the component instead of going through
            // serialized properties, so these two values are not part of ApplyModifiedProperties.
            operatorManipulator.pullToDisassemble =
                EditorGUILayout.Toggle(new GUIContent("Pull to disassemble parts"),
                operatorManipulator.pullToDisassemble);

            if (operatorManipulator.pullToDisassemble)
            {
                operatorManipulator.disassembleThreshold =
                EditorGUILayout.FloatField(new GUIContent("Distance threshold to disassemble parts"),
                operatorManipulator.disassembleThreshold);

                // The button is drawn only for the grasp variant; FindPalms fills the body fields
                // shown just below it.
                if (operatorGraspManipulator != null && GUILayout.Button("Try to find physical and tracked palms automatically"))
                    operatorGraspManipulator.FindPalms();

                // The body fields are drawn only while pull to disassemble is on, since the
                // threshold and these fields are shown together.
                EditorGUILayout.PropertyField(physicBodyLeftProp);
                EditorGUILayout.PropertyField(trackedBodyLeftProp);
                EditorGUILayout.PropertyField(physicBodyRightProp);
                EditorGUILayout.PropertyField(trackedBodyRightProp);
            }
            serializedObject.ApplyModifiedProperties();
        }

    }
}
