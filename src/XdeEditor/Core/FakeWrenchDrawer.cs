/*
 * Draws a Wrench value in the inspector as two labelled rows, Force on top and Torque below. Each
 * row edits a Vector3 taken from the matching "force" or "torque" sub-property and writes it back
 * only when that row changed.
 */
using UnityEngine;
using UnityEditor;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(xde.unity.math.Wrench))]
    public class FakeWrenchDrawer : PropertyDrawer
    {

        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            // Two rows of 16 px, with the second starting 18 px down, end at 18 + 16 = 34 px.
            // Changing lineHeight or lineOffset in OnGUI needs this value changed too.
            return 34f;
        }


        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            // BeginProperty and EndProperty wrap all controls so the whole wrench acts as one
            // property for prefab overrides and the context menu.
            EditorGUI.BeginProperty(position, label, property);

            // PrefixLabel draws the field label and returns the rectangle left to its right, which
            // the two rows share.
            position = EditorGUI.PrefixLabel(position, GUIUtility.GetControlID(FocusType.Passive), label);

            float labelWidth = 40f;
            float lineHeight = 16f;
            float lineOffset = 18f;

            var forceLabelRect = new Rect(position.x, position.y, labelWidth, lineHeight);
            var torqueLabelRect = new Rect(position.x, position.y + lineOffset, labelWidth, lineHeight);
            // Each vector field takes the width left after the 40 px caption. For example, 200 px
            // left gives a 160 px field starting at x + 40.
            var forceRect = new Rect(position.x + labelWidth, position.y, position.width - labelWidth, lineHeight);
            var torqueRect = new Rect(position.x + labelWidth, position.y + lineOffset, position.width - labelWidth, lineHeight);

            // The sub-property names must match the serialized fields of Wrench. Otherwise
            // FindPropertyRelative returns null and reading vector3Value throws.
            SerializedProperty forceProperty = property.FindPropertyRelative("force");
            Vector3 currentForce = forceProperty.vector3Value;
            EditorGUI.LabelField(forceLabelRect, "Force");
            EditorGUI.BeginChangeCheck();
            Vector3 newForce = EditorGUI.Vector3Field(forceRect, GUIContent.none, currentForce);
            // The value is written back only when the field has changed.
            if (EditorGUI.EndChangeCheck())
                forceProperty.vector3Value = newForce;

            SerializedProperty torqueProperty = property.FindPropertyRelative("torque");
            Vector3 currentTorque = torqueProperty.vector3Value;
            EditorGUI.LabelField(torqueLabelRect, "Torque");
            EditorGUI.BeginChangeCheck();
            Vector3 newTorque = EditorGUI.Vector3Field(torqueRect, GUIContent.none, currentTorque);
            if (EditorGUI.EndChangeCheck())
                torqueProperty.vector3Value = newTorque;

            EditorGUI.EndProperty();
        }
    }
}
