/*
 * Inspector and scene view for a Conveyor. The inspector edits the serialized settings and calls
 * Generate on the target whenever the base element, length, gap or edit-mode flag changes; a speed
 * change alone does not regenerate. The scene view marks both ends of the conveyor with discs.
 */
using Interact.Library;
using UnityEditor;
using UnityEngine;

namespace InteractEditor.Library
{
	[CustomEditor(typeof(Conveyor))]
	internal class ConveyorInspector : Editor
	{
		private SerializedProperty m_baseElement;
		private SerializedProperty m_conveyorLength;
		private SerializedProperty m_gapBetweenElements;
		private SerializedProperty m_speed;
		private SerializedProperty m_updateInEditMode;

		private GUIContent m_baseElementContent;
		private GUIContent m_conveyorLengthContent;
		private GUIContent m_gapBetweenElementsContent;
		private GUIContent m_speedContent;
		private GUIContent m_updateInEditModeContent;

		/// <summary>
		/// Draws a disc facing along the local X axis at the start, and another at
		/// EffectiveConveyorLength along that axis.
		/// </summary>
		void OnSceneGUI()
		{
			Conveyor myTarget = (Conveyor)target;

			Vector3 pos = myTarget.transform.position;
			Vector3 posEnd = pos + myTarget.transform.TransformDirection(new Vector3(1f, 0f, 0f)) * myTarget.EffectiveConveyorLength;
			// The radius grows with the natural log of half the gap, with a floor. Gap 1 gives log
			// 0.5 ≈ -0.69, clamped to 0.001, so the radius is ≈ 0.1005. Gap 4 gives log 2 ≈ 0.69,
			// so the radius is ≈ 0.45.
			float radius = (0.1f + (Mathf.Max(Mathf.Log(myTarget.GapBetweenElements / 2.0f), 0.001f) / 2.0f));

			Handles.DrawWireDisc(pos, myTarget.transform.TransformDirection(new Vector3(1f, 0f, 0f)), radius);
			Handles.DrawWireDisc(posEnd, myTarget.transform.TransformDirection(new Vector3(1f, 0f, 0f)), radius);
		}

		/// <summary>
		/// Caches the property handles and tooltips once. The names must match the Conveyor's
		/// serialized field names, or FindProperty returns null.
		/// </summary>
		private void OnEnable()
		{
			m_baseElement = serializedObject.FindProperty("m_baseElement");
			m_conveyorLength = serializedObject.FindProperty("m_conveyorLength");
			m_gapBetweenElements = serializedObject.FindProperty("m_gapBetweenElements");
			m_speed = serializedObject.FindProperty("m_speed");
			m_updateInEditMode = serializedObject.FindProperty("m_updateInEditMode");

			m_baseElementContent = new GUIContent(m_baseElement.displayName, "Base element to repeat along the conveyor");
			m_conveyorLengthContent = new GUIContent(m_conveyorLength.displayName, "Total length of the conveyor");
			m_gapBetweenElementsContent = new GUIContent(m_gapBetweenElements.displayName, "Gap distance between repeated elements");
			m_speedContent = new GUIContent(m_speed.displayName, "Speed of the conveyor belt");
			m_updateInEditModeContent = new GUIContent(m_updateInEditMode.displayName, "Update conveyor in edit mode");
		}

		override public void OnInspectorGUI()
		{
			bool requireGeneration = false;

			using (EditorGUI.ChangeCheckScope cs = new EditorGUI.ChangeCheckScope())
			{
				EditorGUILayout.PropertyField(m_baseElement, m_baseElementContent);
				EditorGUILayout.PropertyField(m_conveyorLength, m_conveyorLengthContent);
				EditorGUILayout.PropertyField(m_gapBetweenElements, m_gapBetweenElementsContent);

				if (cs.changed)
				{
					requireGeneration = true;
				}
			}

			EditorGUILayout.PropertyField(m_speed, m_speedContent);

			using (EditorGUI.ChangeCheckScope cs = new EditorGUI.ChangeCheckScope())
			{
				EditorGUILayout.PropertyField(m_updateInEditMode, m_updateInEditModeContent);
				if (cs.changed)
				{
					requireGeneration = true;
				}
			}

			// Applied before Generate so the target already holds the new values when it rebuilds.
			serializedObject.ApplyModifiedProperties();

			Conveyor t = (Conveyor)target;
			if (requireGeneration)
			{
				t.Generate();
			}
		}
	}
}
