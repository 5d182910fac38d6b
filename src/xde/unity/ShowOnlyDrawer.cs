/*
 * Property drawer for fields marked with ShowOnlyAttribute that shows the value as label text
 * instead of an editable control. Booleans, integers, floats and strings are converted to text,
 * and every other property type shows a placeholder.
 */
using System;
using UnityEditor;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity
{
    [CustomPropertyDrawer(typeof(ShowOnlyAttribute))]
    public class ShowOnlyDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty prop, GUIContent label)
        {
            string value;

            switch (prop.propertyType)
            {
            case SerializedPropertyType.Boolean:
                value = prop.boolValue.ToString();
                break;

            case SerializedPropertyType.Integer:
                    // Integers are read through longValue, so 64-bit fields show their full value.
                    value = prop.longValue.ToString();
                break;

            case SerializedPropertyType.Float:
                value = prop.floatValue.ToString();
                break;

            case SerializedPropertyType.String:
                value = prop.stringValue;
                break;

            // Vectors, object references and any other type fall through to this placeholder text.
            default:
                value = "( Not Supported )";
                break;
            }

            EditorGUI.LabelField(position, label.text, value);
        }
    }
}
