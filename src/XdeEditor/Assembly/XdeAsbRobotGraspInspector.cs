/*
 * Draws the inspector for a robot grasp step: the shared step dependencies, then the effector,
 * gripper, object to grasp and gripper action, then the event foldout and events. All edits go
 * through the serialized object and are applied in one batch at the end of each GUI pass.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
	/// <summary>
	/// Editor Inspector for the class <c>XdeAsbRobotGrasp</c>.
	/// </summary>
	/// <cref><see cref="RalmeTor.Assembly.XdeAsbRobotGrasp"/></cref>
	[CustomEditor(typeof(XdeAsbRobotGrasp))]
	public class XdeAsbRobotGraspInspector : XdeAsbStepInspector
	{
		// Properties
		private SerializedProperty effectorProp;
		private SerializedProperty gripperActionProp;
		private SerializedProperty gripperProp;
		private SerializedProperty objectToGraspProp;

		private void OnEnable()
		{
			FindProperties();
			// Base properties are looked up first, and the grasp-specific ones are only fetched
			// when the target really is a grasp step.
			if (target is not XdeAsbRobotGrasp)
				return;
			effectorProp = serializedObject.FindProperty("effector");
			gripperActionProp = serializedObject.FindProperty("gripperAction");
			gripperProp = serializedObject.FindProperty("gripper");
			objectToGraspProp = serializedObject.FindProperty("objectToGrasp");
		}
		
		/// <inheritdoc/>
		public override void OnInspectorGUI()
		{
			// Serialisation du modèle
			serializedObject.Update();

			DisplayDependencies();
			EditorGUILayout.PropertyField(effectorProp);
			EditorGUILayout.PropertyField(gripperProp);
			EditorGUILayout.PropertyField(objectToGraspProp);
			EditorGUILayout.PropertyField(gripperActionProp);

			// Display events
			DisplayFoldoutEvents();
			DisplayEvents();

			// Apply modifications
			serializedObject.ApplyModifiedProperties();
		}
	}
}
