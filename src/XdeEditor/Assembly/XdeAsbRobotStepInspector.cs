/*
 * Draws the inspector for a robot step: dependencies, the robot mode and, unless that mode is
 * Standby, the robot coupling, followed by the events.
 */
using UnityEditor;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
	/// <summary>
	/// Editor Inspector for the class <c>XdeAsbRobotStep</c>.
	/// </summary>
	/// <cref><see cref="RalmeTor.Assembly.XdeAsbRobotStep"/></cref>
	[CustomEditor(typeof(XdeAsbRobotStep))]
	public class XdeAsbRobotStepInspector : XdeAsbStepInspector
	{
		// Properties
		private SerializedProperty robotCoupling;
		private SerializedProperty robotMode;
		private XdeAsbRobotStep robotStep;

		private void OnEnable()
		{
			FindProperties();
			robotCoupling = serializedObject.FindProperty("robotCoupling");
			robotMode = serializedObject.FindProperty("robotMode");
			robotStep = (target as XdeAsbRobotStep);
		}
		
		/// <inheritdoc/>
		public override void OnInspectorGUI()
		{
			// Serialisation du modèle
			serializedObject.Update();

			DisplayDependencies();
			EditorGUILayout.PropertyField(robotMode);
			// Compares the target's field rather than the serialized property, so switching the
			// mode to or from Standby changes the coupling row on the next repaint.
			if (robotStep.robotMode != XdeAsbRobotStep.RobotMode.Standby)
			{
				EditorGUILayout.PropertyField(robotCoupling);
			}

			// Display events
			DisplayFoldoutEvents();
			DisplayEvents();

			// Apply modifications
			serializedObject.ApplyModifiedProperties();
		}
	}
}
