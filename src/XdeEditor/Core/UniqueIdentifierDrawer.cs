/*
 * Draws a string field tagged with UniqueIdentifierAttribute as a label that can't be edited. The
 * first time the field is drawn with an empty value, it is filled with a new GUID, so each
 * identifier is created once and then only shown.
 */
using System;
using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(UniqueIdentifierAttribute))]
    public class UniqueIdentifierDrawer : PropertyDrawer
    {
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            return 18;
        }

        public override void OnGUI(Rect position,
                           SerializedProperty prop,
                           GUIContent label)
        {
            if (prop.stringValue == "")
            {
                Guid guid = Guid.NewGuid();
                // The GUID's default string form, 32 hex digits in hyphenated groups, is stored.
                prop.stringValue = guid.ToString();
            }

            Rect labelRect = position;
            // The row is 18 high, but the label uses 16, which leaves a small gap under it.
            labelRect.height = 16;
            DrawLabelField(labelRect, prop, label);
        }

        private void DrawLabelField(Rect position, SerializedProperty prop, GUIContent label)
        {
            EditorGUI.LabelField(position, label, new GUIContent(prop.stringValue));
        }
    }
}
