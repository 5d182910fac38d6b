/*
 * Callback drawer for space-mouse matchers. It fills the base drawer's left strip with an enum
 * popup of XdeSpaceMouse buttons, stored in the integer buttonCode field, then lets the base draw
 * eventCode and caller.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomPropertyDrawer(typeof(XdeSpaceMouseMatcher.XdeSpaceMouseCallback))]
    public class XdeSpaceMouseInteractionDrawer : XdeDeviceCallbackInteractionDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            int buttonCode = property.FindPropertyRelative("buttonCode").intValue;
            XdeSpaceMouse.Button buttonCodeEnum = (XdeSpaceMouse.Button)buttonCode;
            buttonCodeEnum = (XdeSpaceMouse.Button)EditorGUI.EnumPopup(new Rect(position.xMin, position.y, KeyWidth, EditorGUIUtility.singleLineHeight),
                                        new GUIContent(""), buttonCodeEnum);
            // The value is written back on every draw, not just on change, and the enum is stored
            // as its integer value.
            property.FindPropertyRelative("buttonCode").intValue = (int)buttonCodeEnum;

            base.OnGUI(position, property, label);
        }
    }
}
