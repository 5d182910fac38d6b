/*
 * Draws one ButtonCallback as two stacked fields: the event code on the first line, shifted 70
 * pixels right with no label, and the match field in a three-line block below it.
 */
using Interact.Library;
using UnityEditor;
using UnityEngine;

namespace InteractEditor.Library
{
	[CustomPropertyDrawer(typeof(ButtonController.ButtonCallback))]
	internal class ButtonCallbackDrawer : PropertyDrawer
	{
		override public void OnGUI(Rect p_position, SerializedProperty p_property, GUIContent p_label)
		{
			EditorGUI.PropertyField(
				new Rect(
					p_position.xMin + 70,
					p_position.y,
					p_position.width - 70,
					EditorGUIUtility.singleLineHeight),
				p_property.FindPropertyRelative("m_eventCode"),
				NoContent
			);

			// This block starts one line plus 2 pixels down. Its space comes from the list's fixed
			// element height, because this drawer does not report its own height.
			EditorGUI.PropertyField(
				new Rect(
					p_position.xMin,
					p_position.y + EditorGUIUtility.singleLineHeight + 2,
					p_position.width,
					EditorGUIUtility.singleLineHeight * 3),
				p_property.FindPropertyRelative("m_cbMatch")
			);
		}

		private static readonly GUIContent NoContent = new GUIContent("");
	}
}
