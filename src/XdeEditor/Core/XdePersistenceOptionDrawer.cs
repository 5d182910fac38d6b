using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    /// <summary>
    /// Drawer of the PersistenceData structure
    /// </summary>
    [CustomPropertyDrawer(typeof(XdePersistenceWindow.PersistenceData))]
    public class XdePersistenceOptionDrawer : PropertyDrawer
    {

        /// <summary>
        /// Empty label for the elements drawn in the unity inspector
        /// </summary>
        private static GUIContent no_content = new GUIContent("");


        /// <summary>
        /// Draws one row on a single line: a tick box, then the read-only scene, body name and size
        /// fields.
        /// </summary>
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            // Must be done before any EditorGUILayout calls and restored at the end of OnGUI method otherwise no layout change has any effect
            bool savedGUIState = GUI.enabled;

            EditorGUILayout.BeginVertical();


            float toggleWidth = 30f;
            float sizeLabelWidth = 80f;

            EditorGUI.PropertyField(new Rect(position.xMin, position.y, toggleWidth, EditorGUIUtility.singleLineHeight), property.FindPropertyRelative("enabled"), no_content);

            GUI.enabled = false;
            // The widths scale with the row. Example: at width 400, the scene field is 400/4 - 38
            // = 62 px wide at x + 30, and the name field starts at x + 30 + 100 - 50.
            EditorGUI.PropertyField(new Rect(position.xMin + toggleWidth, position.y, (position.width/4) - 38, EditorGUIUtility.singleLineHeight), property.FindPropertyRelative("scene"), no_content);
            EditorGUI.PropertyField(new Rect(position.xMin + toggleWidth + (position.width/4) - 50, position.y,
                3 * position.width / 4f - 50, EditorGUIUtility.singleLineHeight), property.FindPropertyRelative("rbName"), no_content);


            // The size field is placed from position.width, 80 px from the right edge.
            EditorGUI.PropertyField(new Rect(position.width - sizeLabelWidth, position.y, sizeLabelWidth, EditorGUIUtility.singleLineHeight), property.FindPropertyRelative("size"), no_content);

            // Restores the caller's enabled state, so the disabled fields do not grey out the rest
            // of the window.
            GUI.enabled = savedGUIState;

            EditorGUILayout.EndVertical();

        }
    }
}
