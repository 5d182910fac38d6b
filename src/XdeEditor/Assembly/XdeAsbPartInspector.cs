using UnityEditor;
using UnityEngine;
using RalmeTor;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
    /// <summary>
    /// Custom editor for the XdeAsbPart script to display a specific button in the inspector.
    /// </summary>
    [CustomEditor(typeof(XdeAsbPart))]
    [CanEditMultipleObjects]
    public class XdeAsbPartInspector : Editor
    {
        SerializedProperty grabbableProp;
        SerializedProperty dismountableProp;
        GUIContent resetButtonContent;

        private void OnEnable()
        {
            // Properties.
            grabbableProp = serializedObject.FindProperty("grabbable");
            // Only these two fields are drawn; other serialized fields of the part are hidden from
            // this inspector.
            dismountableProp = serializedObject.FindProperty("dismountable");

            // GUI content for the button.
            resetButtonContent = new GUIContent("Reset to Initial Position", "Resets the part to its initial position stored at start. Only available during play mode.");
        }

        public override void OnInspectorGUI()
        {
            // Update the serialized object to handle the continuously changing properties.
            serializedObject.Update();

            // Draw only the public properties of XdeAsbPart.
            EditorGUILayout.PropertyField(grabbableProp);
            EditorGUILayout.PropertyField(dismountableProp);

            // Apply property changes.
            serializedObject.ApplyModifiedProperties();

            // Gap of 10 pixels between the properties and the button.
            GUILayout.Space(10);

            // Create a button for the new functionality.
            // Use a disabled group to prevent clicking the button outside of play mode.
            EditorGUI.BeginDisabledGroup(!Application.isPlaying);
            if (GUILayout.Button(resetButtonContent))
            {
                // Call the method on all selected targets.
                foreach (var t in targets)
                    if (t is XdeAsbPart part && part != null)
                        part.SetAtInitialPosition();
            }
            EditorGUI.EndDisabledGroup();
        }
    }
}
