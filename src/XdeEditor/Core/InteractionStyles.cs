/*
 * Shared GUIStyles for interaction views: a red label for errors, bold red and bold yellow labels
 * for contacts and interferences, a bold title, and a bold orange mini button.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    public static class InteractionStyles
    {
        public static readonly GUIStyle ErrorStyle = new GUIStyle("label") { normal = { textColor = Color.red } };
        public static readonly GUILayoutOption MiniButton;

        public static readonly GUIStyle ContactStyle = new GUIStyle("label") { normal = { textColor = Color.red }, fontStyle = FontStyle.Bold };
        public static readonly GUIStyle InterferenceStyle = new GUIStyle("label") { normal = { textColor = Color.yellow }, fontStyle = FontStyle.Bold };

        public static readonly GUIStyle TitleStyle = new GUIStyle("label") { fontStyle = FontStyle.Bold };

        /// <summary>
        /// Built from a copy of the editor's mini-button style, so the colour change does not alter
        /// the built-in style.
        /// </summary>
        public static readonly GUIStyle ConvertButtonStyle = new GUIStyle(EditorStyles.miniButton)
        {
            normal = { textColor = new Color(1, 0.75f, 0.3f) },
            fontStyle = FontStyle.Bold
        };
    }
}
