/*
 * Draws the inspector for a gripper move step: dependencies, the gripper, its posture and the
 * gripping action, then events. When the inspector is enabled and no gripper is assigned, it picks
 * one from the open scenes.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
	/// <summary>
	/// Editor Inspector for the class <c>XdeAsbRobotGripperMove</c>.
	/// </summary>
	/// <cref><see cref="RalmeTor.Assembly.XdeAsbRobotGripperMove"/></cref>
	[CustomEditor(typeof(XdeAsbRobotGripperMove))]
	public class XdeAsbRobotGripperMoveInspector : XdeAsbStepInspector
	{
		// Properties
		private SerializedProperty gripperProp;
		private SerializedProperty gripperPostureProp;
		private SerializedProperty grippingActionProp;

		private void OnEnable()
		{
			FindProperties();
			if (target is not XdeAsbRobotGripperMove)
				return;
			gripperProp = serializedObject.FindProperty("gripper");
			gripperPostureProp = serializedObject.FindProperty("gripperPosture");
			grippingActionProp = serializedObject.FindProperty("grippingAction");
			var step = target as XdeAsbRobotGripperMove;
			// FindAnyObjectByType returns any matching object or null, so with several grippers
			// the choice is not fixed. The value is written straight to the component and reaches
			// the serialized copy at the next Update.
			if (step.gripper == null)
				step.gripper = GameObject.FindAnyObjectByType<XdeAsbRobotGripper>();
		}
		
		/// <inheritdoc/>
		public override void OnInspectorGUI()
		{
			// Serialisation du modèle
			serializedObject.Update();

			DisplayDependencies();
			EditorGUILayout.PropertyField(gripperProp);
			EditorGUILayout.PropertyField(gripperPostureProp);
			EditorGUILayout.PropertyField(grippingActionProp);

			// Display events
			DisplayFoldoutEvents();
			DisplayEvents();

			// Apply modifications
			serializedObject.ApplyModifiedProperties();
		}
	}
}
