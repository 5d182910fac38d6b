/*
 * Draws one Issue across two lines: on the left a help box with the issue message and an icon
 * chosen from its level, and on the right a 100-pixel column holding the linked object field and,
 * when a solution text exists, a disabled Resolution button whose tooltip shows that text.
 * XdeCheckSceneWindow shows its four issue lists through this drawer, since it draws them as
 * serialized properties.
 */
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(Issue))]
    /// <summary>
    /// custom editor class to exibit the result of a check
    /// </summary>
    public class XdeCheckSceneIssueDrawer : PropertyDrawer
    {
        /// <summary>
        /// no content
        /// </summary>
        static readonly GUIContent no_content = new GUIContent("");

        /// <summary>
        /// the height of two lines
        /// </summary>
        /// <param name="property"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            // Matches the help box, which spans both lines.
            return EditorGUIUtility.singleLineHeight * 2;
        }


        /// <summary>
        /// the display of the issue
        /// </summary>
        /// <param name="position"></param>
        /// <param name="property"></param>
        /// <param name="label"></param>
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            GUI.enabled = true;

            // The help box width leaves room for both widths, while the object field and button
            // use linkWidth.
            float linkWidth = 100;
            float buttonWidth = 35;

            // The level is read back from its stored integer value.
            var level = (Issue.LEVEL)property.FindPropertyRelative("level").intValue;
            switch (level)
            {
                // Deprecations share the error icon.
                case Issue.LEVEL.DEPRECATION:
                case Issue.LEVEL.ERROR:
                    EditorGUI.HelpBox(new Rect(position.xMin, position.y, position.width - linkWidth - buttonWidth, EditorGUIUtility.singleLineHeight * 2), property.FindPropertyRelative("message").stringValue, MessageType.Error);
                    break;

                case Issue.LEVEL.WARNING:
                    EditorGUI.HelpBox(new Rect(position.xMin, position.y, position.width - linkWidth - buttonWidth, EditorGUIUtility.singleLineHeight * 2), property.FindPropertyRelative("message").stringValue, MessageType.Warning);
                    break;

                case Issue.LEVEL.INFO:
                    EditorGUI.HelpBox(new Rect(position.xMin, position.y, position.width - linkWidth - buttonWidth, EditorGUIUtility.singleLineHeight * 2), property.FindPropertyRelative("message").stringValue, MessageType.Info);
                    break;
            }
            EditorGUI.PropertyField(new Rect(position.width - linkWidth, position.y, linkWidth, EditorGUIUtility.singleLineHeight),
                        property.FindPropertyRelative("obj"), no_content);

            // Second line of the right column, below the object field.
            Rect rbutton = new Rect(position.width - linkWidth, position.y + EditorGUIUtility.singleLineHeight, linkWidth, EditorGUIUtility.singleLineHeight);

            string info = property.FindPropertyRelative("solutionProposed").stringValue;
            if (!string.IsNullOrEmpty(info))
            {
                bool old_value = GUI.enabled;
                // Drawn disabled, the button only carries the tooltip with the proposed solution.
                GUI.enabled = false;

                GUI.Button(rbutton, new GUIContent("Resolution", info));
                GUI.enabled = old_value;
            }
        }
    }
}
