/*
 * Inspector for XdeART. Under the default fields it shows handId and fingerId when the type is
 * ART_FINGER and bodyId for every other type, so only the identifiers that matter for the chosen
 * tracking type appear.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;
using xde_types;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeART))]
    public class XdeARTInspector : Editor
    {
        SerializedProperty bodyIdProp;
        SerializedProperty fingerIdProp;
        SerializedProperty handIdProp;

        void OnEnable()
        {
            // Setup the SerializedProperties.
            bodyIdProp = serializedObject.FindProperty("bodyId");
            fingerIdProp = serializedObject.FindProperty("fingerId");
            handIdProp = serializedObject.FindProperty("handId");
        }

        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();
            XdeART script = target as XdeART;

            // Update and the closing ApplyModifiedProperties make edits to these extra fields
            // reach the component.
            serializedObject.Update();

            if (script.type!=art_device.ART_FINGER)
                EditorGUILayout.PropertyField(bodyIdProp);
            else
            {
                EditorGUILayout.PropertyField(handIdProp);
                EditorGUILayout.PropertyField(fingerIdProp);
            }

            serializedObject.ApplyModifiedProperties();
        }
    }
}
