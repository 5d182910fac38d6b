/*
 * Draws one ArtFlystickCallback on two rows: a 70-pixel button popup beside the event code field,
 * then the cbMatch field, three lines tall and 2 pixels lower. The drawer reports no height of its
 * own, so the reorderable list's element height sets the space.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Device;

namespace XdeEditor.Core.Device
{
    [CustomPropertyDrawer(typeof(ArtFlystickMatcher.ArtFlystickCallback))]
    public class ArtFlystickCallbackDrawer : PropertyDrawer
    {
        /// <summary>
        /// Shared empty label, so the event code field shows no caption.
        /// </summary>
        private static GUIContent no_content = new GUIContent("");
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {            
            int ev = property.FindPropertyRelative("buttonCode").intValue;
            // buttonCode is stored as an int; it is cast to the button enum for the popup and cast
            // back.
            ev = (int)(ArtFlystickMatcher.ArtFlystickButton)EditorGUI.EnumPopup(
                new Rect(position.xMin, position.y, 70, EditorGUIUtility.singleLineHeight), 
                new GUIContent(""), (ArtFlystickMatcher.ArtFlystickButton)ev);
            property.FindPropertyRelative("buttonCode").intValue = ev;            
            EditorGUI.PropertyField(
                new Rect(position.xMin + 70, position.y, position.width - 70, EditorGUIUtility.singleLineHeight),
                property.FindPropertyRelative("eventCode"), no_content);
            EditorGUI.PropertyField(
                new Rect(position.xMin, position.y + EditorGUIUtility.singleLineHeight + 2, position.width, EditorGUIUtility.singleLineHeight * 3),
                property.FindPropertyRelative("cbMatch"));

        }        
    }
}
