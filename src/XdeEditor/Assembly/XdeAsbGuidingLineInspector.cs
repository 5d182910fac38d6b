/*
 * Custom Unity inspector for XdeAsbGuidingLine that always shows colour and line width and puts
 * material, grasp manipulator and both operator hands under a collapsible section.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Assembly;


namespace XdeEditor.Assembly
{
	[CustomEditor(typeof(XdeAsbGuidingLine))]
	public class XdeAsbGuidingLineInspector : UnityEditor.Editor
	{
		/// <summary>
		/// Per-inspector-instance state, not serialized, so the foldout starts collapsed each time
		/// the inspector is re-created.
		/// </summary>
		bool showOptions;

		protected SerializedProperty defaultVisualGuideColorProp;
		protected SerializedProperty operatorGraspManipulatorProp;
		protected SerializedProperty operatorHandLeftProp;
		protected SerializedProperty operatorHandRightProp;
		protected SerializedProperty materialProp;
		protected SerializedProperty lineWidthProp;

		protected virtual void OnEnable()
		{
			// The serialized field is named "color" even though the property handle uses a
			// different name.
			defaultVisualGuideColorProp = serializedObject.FindProperty("color");
			operatorGraspManipulatorProp	= serializedObject.FindProperty("operatorGraspManipulator");
			operatorHandLeftProp = serializedObject.FindProperty("operatorHandLeft");
			operatorHandRightProp = serializedObject.FindProperty("operatorHandRight");
			materialProp = serializedObject.FindProperty("material");
			lineWidthProp = serializedObject.FindProperty("lineWidth");
		}

		public override void OnInspectorGUI()
		{
			XdeAsbGuidingLine visualGuide = (XdeAsbGuidingLine) target;

			EditorGUILayout.PropertyField(defaultVisualGuideColorProp);
			EditorGUILayout.PropertyField(lineWidthProp);

			showOptions = EditorGUILayout.Foldout(showOptions, "Optional properties");
			if(showOptions) {
				EditorGUILayout.PropertyField(materialProp);
				EditorGUILayout.PropertyField(operatorGraspManipulatorProp);
				// Runs on the target object on every inspector repaint while the foldout is open,
				// before the hand fields are drawn.
				visualGuide.SetOperatorHandsFromGraspManipulator();
				EditorGUILayout.PropertyField(operatorHandLeftProp);
				EditorGUILayout.PropertyField(operatorHandRightProp);
			}

			// Writes back any edits made through the property fields above.
			serializedObject.ApplyModifiedProperties();	
		}

	}
}
