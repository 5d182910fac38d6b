/*
 * Draws the inspector for a robot move step: dependencies, the robot coupling, the full keypoint
 * list, and the wait-for-robot flag with its distance and angle thresholds. Inside the events
 * foldout it adds the keypoint-reached event before the base events. It then asks the step to
 * display its parts preview on every GUI pass.
 */
using UnityEditor;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
	/// <summary>
	/// Editor Inspector for the class <c>XdeAsbRobotMove</c>.
	/// </summary>
	/// <cref><see cref="RalmeTor.Assembly.XdeAsbRobotMove"/></cref>
	[CustomEditor(typeof(XdeAsbRobotMove))]
	public class XdeAsbRobotMoveInspector : XdeAsbStepInspector
	{
		private XdeAsbRobotMove robotMove;
		// Properties
		private SerializedProperty robotCouplingProp;
		private SerializedProperty keypointsProp;
		private SerializedProperty keypointReachedProp;
		private SerializedProperty waitForRobotProp;
		private SerializedProperty waitDistanceThresholdProp;
		private SerializedProperty waitAngleThresholdProp;

		private void OnEnable()
		{
			FindProperties();
			if (target is not XdeAsbRobotMove)
				return;
			robotMove = (XdeAsbRobotMove)target;
			robotCouplingProp = serializedObject.FindProperty("robotCoupling");
			keypointsProp = serializedObject.FindProperty("keypoints");
			keypointReachedProp = serializedObject.FindProperty("keypointReached");
			waitForRobotProp = serializedObject.FindProperty("waitForRobot");
			waitDistanceThresholdProp = serializedObject.FindProperty("waitDistanceThreshold");
			waitAngleThresholdProp = serializedObject.FindProperty("waitAngleThreshold");
		}
		
		/// <inheritdoc/>
		public override void OnInspectorGUI()
		{
			// Serialisation du modèle
			serializedObject.Update();

			DisplayDependencies();
			EditorGUILayout.PropertyField(robotCouplingProp);
			EditorGUILayout.PropertyField(keypointsProp, true);
			EditorGUILayout.PropertyField(waitForRobotProp);
			// Reads the serialized property rather than the target field, so the thresholds appear
			// in the same pass in which the flag is ticked.
			if (waitForRobotProp.boolValue)
			{
				EditorGUI.indentLevel++;
				EditorGUILayout.PropertyField(waitDistanceThresholdProp);
				EditorGUILayout.PropertyField(waitAngleThresholdProp);
				EditorGUI.indentLevel--;
			}

			// Display foldouts
			DisplayFoldoutEvents();
			if (step.foldoutEvents)
			{
				// Drawn only while the events foldout kept by the base step is open, ahead of the
				// shared events.
				EditorGUILayout.PropertyField(keypointReachedProp);
				DisplayEvents();
			}

			// Display controllers and parts
			robotMove.DisplayPartsPreview();

			// Apply modifications
			serializedObject.ApplyModifiedProperties();
		}
	}
}
