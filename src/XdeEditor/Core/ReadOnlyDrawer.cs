/*
 * Draws any field tagged with ReadOnlyAttribute greyed out, so its value is visible but can't be
 * edited, including nested children.
 */
using UnityEngine;
using UnityEditor;

using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(ReadOnlyAttribute))]
    public class ReadOnlyDrawer : PropertyDrawer
    {
        public override float GetPropertyHeight(SerializedProperty property,
                                                GUIContent label)
        {
            // includeChildren is true both here and in OnGUI, so the reserved height matches the
            // expanded child fields drawn.
            return EditorGUI.GetPropertyHeight(property, label, true);
        }

        public override void OnGUI(Rect position,
                                   SerializedProperty property,
                                   GUIContent label)
        {
            GUI.enabled = false;
            EditorGUI.PropertyField(position, property, label, true);
            // GUI.enabled is set back to true afterwards so that fields drawn after this one stay
            // editable.
            GUI.enabled = true;
        }
    }
}
