/*
 * Shared label styles: yellow text for the generated-component warning, bold white for information
 * and bold red for failures.
 */
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    public static class Styles
    {
        public static readonly GUIStyle GeneratedLabelStyle = new GUIStyle("label") { normal = { textColor = Color.yellow } };
        public static readonly GUIStyle InfoLabelStyle = new GUIStyle("label") { normal = { textColor = Color.white }, fontStyle = FontStyle.Bold };
        public static readonly GUIStyle FailedLabelStyle = new GUIStyle("label") { normal = { textColor = Color.red }, fontStyle = FontStyle.Bold };
        public static readonly GUIStyle FailedMessagesStyle;
    }
}
