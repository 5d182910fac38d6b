/*
 * Draws a boolean field tagged with GeneratedIdentifierAttribute as a yellow warning line with the
 * console warning icon while the value is true. While it is false, the height is 0 and nothing is
 * drawn, so the field takes no space.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(GeneratedIdentifierAttribute))]
    public class GeneratedIdentifierDrawer : PropertyDrawer
    {
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            if (property.boolValue)
            {
                return 18;
            }
            return 0;
        }

        public override void OnGUI(Rect position,
                           SerializedProperty prop,
                           GUIContent label)
        {
            if (prop.boolValue)
            {
                EditorGUI.LabelField(position, new GUIContent(" Generated component. Changes might be overridden.", EditorGUIUtility.IconContent("console.warnicon").image as Texture2D),
                    Styles.GeneratedLabelStyle);
            }
        }
    }
}
