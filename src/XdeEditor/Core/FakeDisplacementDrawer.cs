/*
 * A custom inspector drawer for Displacement values, drawn as two rows: a "Pos" vector field and a
 * "Rot" field that shows the rotation as Euler angles. It reads the serialized "position" and
 * "rotation" children and writes a value back only when that row was edited, so drawing alone
 * never rewrites stored data. Rotation edits go from Euler angles back to a quaternion before they
 * are stored.
 */
using UnityEditor;
using UnityEngine;
using xde.unity.math;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(Displacement))]
    public class FakeDisplacementDrawer : PropertyDrawer
    {
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            // Two 16-pixel rows plus a 2-pixel gap give 34 pixels, which is why the second row's
            // rects start at y + 18.
            return 16 * 2 + 2;
        }

        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            EditorGUI.BeginProperty(position, label, property);

            // PrefixLabel draws the field's label and returns the space to its right, so every
            // rect below sits beside the label.
            position = EditorGUI.PrefixLabel(position, GUIUtility.GetControlID(FocusType.Passive), label);

            // Calculate rects
            Rect posLabelRect = new Rect(position.x, position.y, 40, 16);
            Rect rotLabelRect = new Rect(position.x, position.y + 18, 40, 16);
            // Each row gives 40 pixels to its short label and the rest of the width to the vector
            // field.
            Rect posFieldRect = new Rect(position.x + 40, position.y, position.width - 40, 16);
            Rect rotFieldRect = new Rect(position.x + 40, position.y + 18, position.width - 40, 16);

            // Draw fields
            SerializedProperty posProperty = property.FindPropertyRelative("position");
            Vector3 localPos = posProperty.vector3Value;
            EditorGUI.LabelField(posLabelRect, "Pos");
            EditorGUI.BeginChangeCheck();
            Vector3 newPos = EditorGUI.Vector3Field(posFieldRect, GUIContent.none, localPos);
            // Written back only after an edit.
            if (EditorGUI.EndChangeCheck())
                posProperty.vector3Value = newPos;

            SerializedProperty rotProperty = property.FindPropertyRelative("rotation");
            Quaternion localRot = rotProperty.quaternionValue;
            // Converting through Euler angles can give back a different but equal quaternion; for
            // example, -90 becomes 270. It is written back only after an edit.
            Vector3 localEuler = localRot.eulerAngles;
            EditorGUI.LabelField(rotLabelRect, "Rot");
            EditorGUI.BeginChangeCheck();
            Vector3 newEuler = EditorGUI.Vector3Field(rotFieldRect, GUIContent.none, localEuler);
            if (EditorGUI.EndChangeCheck())
            {
                localEuler = newEuler;
                // The edited angles are set on the local copy and then assigned as a whole,
                // because changing the copy alone would not reach the serialized property.
                localRot.eulerAngles = localEuler;
                rotProperty.quaternionValue = localRot;
            }

            EditorGUI.EndProperty();
        }
    }
}
