/*
 * Custom inspector for ButtonController. It writes the button joint and trigger position straight
 * onto the target, then shows the m_callbacks array as a reorderable list whose elements are drawn
 * by their property drawer.
 */
using Interact.Library;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;

namespace InteractEditor.Library
{
	[CustomEditor(typeof(ButtonController))]
	internal class ButtonControllerInspector : Editor
	{
		private void DrawKeyMatchCallback(Rect p_rect, int p_index, bool p_isActive, bool p_isFocused)
		{
			SerializedProperty element = m_list.serializedProperty.GetArrayElementAtIndex(p_index);

			EditorGUI.PropertyField(p_rect, element);
		}

		private void OnEnable()
		{
			// The list is not draggable and has a header plus add and remove buttons. The 76-pixel
			// element height must fit the callback drawer's one line plus three lines.
			this.m_list = new ReorderableList(serializedObject, serializedObject.FindProperty("m_callbacks"), false, true, true, true)
			{
				elementHeight = 76,
				drawElementCallback = DrawKeyMatchCallback
			};

			m_triggerPositionContent = new GUIContent("Trigger Position", "Target length or angle to trigger button");
		}

		override public void OnInspectorGUI()
		{
			ButtonController t = this.target as ButtonController;
			if (t != null)
			{
				t.m_button = (RalmeTor.Core.XdeJoint) EditorGUILayout.ObjectField("Button", t.m_button, typeof(RalmeTor.Core.XdeJoint), true);
				t.m_triggerPosition = EditorGUILayout.FloatField(m_triggerPositionContent, t.m_triggerPosition);
			}

			// Refresh, let the list edit, then write back; dropping either end loses or overwrites
			// list edits.
			serializedObject.Update();
			m_list.DoLayoutList();
			serializedObject.ApplyModifiedProperties();
		}

		private ReorderableList m_list;
		private GUIContent m_triggerPositionContent;
	}
}
