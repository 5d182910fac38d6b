using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core;
namespace XdeEditor.Core
{
    /// <summary>
    /// Draws one CheckScene.Option on a single line: a 30-pixel checkbox for its enabled field,
    /// then its name as a greyed, read-only field.
    /// </summary>
    [CustomPropertyDrawer(typeof(CheckScene.Option))]
    public class OptionDrawer : PropertyDrawer
    {

        /// <summary>
        /// no content
        /// </summary>
        static GUIContent no_content = new GUIContent("");

        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            bool old_value = GUI.enabled;

            EditorGUILayout.BeginVertical();

            float buttonWidth = 30;
            
            EditorGUI.PropertyField(new Rect(position.xMin, position.y, buttonWidth, EditorGUIUtility.singleLineHeight),
                        property.FindPropertyRelative("enabled"), no_content);

            // Disabling the GUI only around the name keeps it from being edited while the checkbox
            // stays usable; the earlier enabled state is restored right after.
            GUI.enabled = false;
            EditorGUI.PropertyField(new Rect(position.xMin + buttonWidth, position.y, position.width - buttonWidth, EditorGUIUtility.singleLineHeight),
                        property.FindPropertyRelative("name"),no_content);
            GUI.enabled = old_value;
            EditorGUILayout.EndVertical();
        }
    }

}
