/*
 * Draws the inspector for XdeAsbManipulatorTargetAccordingScenario: a scene-object picker for its
 * scenario and the serialized manipulator field.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    [CustomEditor(typeof(XdeAsbManipulatorTargetAccordingScenario))]
    public class XdeAsbManipulatorTargetAccordingScenarioInspector : Editor
    {
        XdeAsbManipulatorTargetAccordingScenario mtas;
        protected SerializedProperty manipulatorProp;

        protected void OnEnable()
        {
            mtas = target as XdeAsbManipulatorTargetAccordingScenario;
            manipulatorProp = serializedObject.FindProperty("manipulator");
        }

        public override void OnInspectorGUI()
        {
            // The scenario goes through the component's Scenario property instead of a serialized
            // property, so the setter runs on the component itself.
            XdeAsbScenario newScenario = EditorGUILayout.ObjectField("Scenario", mtas.Scenario,
                typeof(XdeAsbScenario), true) as XdeAsbScenario;
            // The setter is called only when the picked object differs from the current one.
            if (newScenario != mtas.Scenario)
            {
                mtas.Scenario = newScenario;
            }

            EditorGUILayout.PropertyField(manipulatorProp);
            serializedObject.ApplyModifiedProperties();
        }
    }
}
