using UnityEngine;
using UnityEditor;

using RalmeTor;
using RalmeTor.Core.UI;

namespace XdeEditor.Core
{
    /// <summary>
    /// custom editor for keyboard interaction callback
    /// </summary>
    [CustomPropertyDrawer(typeof(KeyCallback))]
    public class XdeKeyInteractionDrawer : PropertyDrawer
    {
        /// <summary>
        /// rectangle of editor area
        /// </summary>
        private Rect bRect;

        /// <summary>
        /// the field associated whith the keyboard interaction
        /// takes two lines plus a margin
        /// </summary>
        /// <param name="property"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            // Fixed height: an 18px row for key and hotkey, then 42px left for the caller, whose
            // own drawer asks for 52 and is given 52 below, so it runs past this area unless the
            // list row height (76) absorbs it.
            return 60f;
        }

        /// <summary>
        /// display the two first line (key code and caller)
        /// </summary>
        /// <param name="position"></param>
        /// <param name="property"></param>
        /// <param name="label"></param>
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {

            // Using BeginProperty / EndProperty on the parent property means that
            // prefab override logic works on the entire property.
            EditorGUI.BeginProperty(position, label, property);

            // bRect is a field reused across calls, so every coordinate is reset here before use
            // rather than relying on a previous frame's values.
            bRect.yMin = position.yMin + 2f;
            bRect.height = 16f;
            float textWidth = 50;
            float halfWidth = position.width / 2;
            bRect.xMin = position.xMin + 5f;
            bRect.width = textWidth;
            EditorGUI.LabelField(bRect, "key");
            bRect.xMin += textWidth;
            // Each half keeps a 5px outer margin and a 2.5px gap to the centre; e.g. width 400
            // gives 200 - 7.5 - 50 = 142.5px for the field.
            bRect.width = halfWidth - 5f - 2.5f - textWidth;
            EditorGUI.PropertyField(bRect, property.FindPropertyRelative("keyCode"), GUIContent.none);

            // Starts the right half at the centre line, mirroring the left half's margins.
            bRect.xMin = position.xMin + 5f + halfWidth - 2.5f;
            bRect.width = textWidth;
            EditorGUI.LabelField(bRect, "hotkey");

            bRect.xMin += textWidth;
            bRect.width = halfWidth - 5f - 2.5f - textWidth;
            EditorGUI.PropertyField(bRect, property.FindPropertyRelative("hotkey"), GUIContent.none);


            // Second row: the caller spans the full width minus 5px on each side, drawn by the
            // MethodCaller drawer.
            bRect.xMin = position.xMin + 5f;
            bRect.yMin += 18;
            bRect.width = position.width - 10f;
            bRect.height = 52f;

            EditorGUI.PropertyField(bRect, property.FindPropertyRelative("caller"));

            EditorGUI.EndProperty();

        }
    }
}
