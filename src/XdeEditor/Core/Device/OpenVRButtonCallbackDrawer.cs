/*
 * Draws one OpenVRButtonCallback on two rows: a button popup KeyWidth pixels wide beside the event
 * code field, then the cbMatch field, three lines tall and 2 pixels lower. With KeyWidth at 80,
 * the event code field starts 80 pixels in and fills the rest of the width.
 */
using System;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Device;

namespace XdeEditor.Core.Device
{
    [CustomPropertyDrawer(typeof(OpenVRButtonMatcher.OpenVRButtonCallback))]
    public class OpenVRButtonCallbackDrawer : PropertyDrawer
    {
        /// <summary>
        /// Shared empty label, so the event code field shows no caption.
        /// </summary>
        private static GUIContent no_content = new GUIContent("");

        public float KeyWidth
        {
            get
            {
                return 80;
            }
        }

        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            int ev = property.FindPropertyRelative("buttonCode").intValue;
            // buttonCode is stored as an int; it is cast to the OpenVRButton enum for the popup
            // and cast back.
            ev = (int)(OpenVRButtonMatcher.OpenVRButton)EditorGUI.EnumPopup(
                new Rect(position.xMin, position.y, KeyWidth, EditorGUIUtility.singleLineHeight),
                new GUIContent(""), (OpenVRButtonMatcher.OpenVRButton)ev);
            property.FindPropertyRelative("buttonCode").intValue = ev;

            EditorGUI.PropertyField(
                new Rect(position.xMin + KeyWidth, position.y, position.width - KeyWidth, EditorGUIUtility.singleLineHeight),
                property.FindPropertyRelative("eventCode"), no_content);
            EditorGUI.PropertyField(
                new Rect(position.xMin, position.y + EditorGUIUtility.singleLineHeight + 2, position.width, EditorGUIUtility.singleLineHeight * 3),
                property.FindPropertyRelative("cbMatch"));

        }
    }
}
