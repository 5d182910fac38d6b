/*
 * Base drawer for a device callback entry. The first row keeps a KeyWidth-wide strip (70 pixels
 * here) on the left for a key that subclasses draw, and puts the eventCode field beside it. The
 * caller field sits below it, three lines tall and full width.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    public class XdeDeviceCallbackInteractionDrawer : PropertyDrawer
    {
        static GUIContent noContent = new GUIContent("");

        /// <summary>
        /// Subclasses can override this to widen or narrow the left strip their key control is
        /// drawn into.
        /// </summary>
        public virtual float KeyWidth { get { return 70; } }
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            EditorGUI.PropertyField(new Rect(position.xMin + KeyWidth, position.y, position.width - KeyWidth, EditorGUIUtility.singleLineHeight),
                                        property.FindPropertyRelative("eventCode"), noContent);

            // The caller field starts one line plus 2 pixels down, just below the eventCode row.
            EditorGUI.PropertyField(new Rect(position.xMin, position.y + EditorGUIUtility.singleLineHeight + 2, position.width, EditorGUIUtility.singleLineHeight * 3),
                                            property.FindPropertyRelative("caller"));
        }
    }
}
