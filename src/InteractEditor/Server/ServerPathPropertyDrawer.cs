/*
 * Draws a ServerPath in the inspector as one unlabeled m_filePath field behind a fixed "File Path"
 * prefix. The passed label is used only by BeginProperty, not shown.
 */
using UnityEditor;
using UnityEngine;
using Interact.Server;

namespace InteractEditor.Server
{
    [CustomPropertyDrawer(typeof(ServerPath))]
    public class ServerPathPropertyDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect p_position, SerializedProperty p_property, GUIContent p_label)
        {
            // Start drawing the property
            EditorGUI.BeginProperty(p_position, p_label, p_property);

            // Draw the prefix label
            p_position = EditorGUI.PrefixLabel(p_position, GUIUtility.GetControlID(FocusType.Passive), new GUIContent("File Path"));

            var indentLevel = EditorGUI.indentLevel;
            // PrefixLabel has already shifted the rect past the label, so indentation is zeroed to
            // keep the field from being indented again. It is then restored for the fields that
            // follow.
            EditorGUI.indentLevel = 0;

            // Draw the Path property with no label
            EditorGUI.PropertyField(new Rect(p_position.x, p_position.y, p_position.width, p_position.height),
                p_property.FindPropertyRelative("m_filePath"),
                GUIContent.none);

            EditorGUI.indentLevel = indentLevel;

            // End drawing the property
            EditorGUI.EndProperty();
        }
    }
}
