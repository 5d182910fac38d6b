/*
 * Draws the inspector for a robot keypoint on top of the base keypoint inspector. It shows
 * labelled rows for linear speed, angular speed and the stand-still flag, and the two speed
 * tolerances when stand-still is on. It then draws the base tolerance block, an optional welding
 * and alignment foldout and a preview toggle. The part preview is switched with
 * RemovePartPreview(true) when the inspector is enabled and RemovePartPreview(false) when it is
 * destroyed, so OnDestroy relies on the keypoint cached in OnEnable.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
	/// <summary>
	/// Editor Inspector for the class <c>XdeAsbRobotKeypoint</c>.
	/// </summary>
	/// <cref><see cref="RalmeTor.Assembly.XdeAsbRobotKeypoint"/></cref>
	[CustomEditor(typeof(XdeAsbRobotKeypoint))]
	[CanEditMultipleObjects]
	public class XdeAsbRobotKeypointInspector : XdeAsbKeypointInspector
	{
		// Properties
		private SerializedProperty angularSpeedProp;
		private SerializedProperty linearSpeedProp;
		private SerializedProperty angularSpeedToleranceProp;
		private SerializedProperty linearSpeedToleranceProp;
		private SerializedProperty standStillProp;
		private XdeAsbRobotKeypoint robotKeypoint;

		// Inspector properties
		private bool foldoutWeldingAndAlignment = false;

		/// <inheritdoc/>
		protected override void OnEnable()
		{
			base.OnEnable();
			angularSpeedProp = serializedObject.FindProperty("angularSpeed");
			linearSpeedProp = serializedObject.FindProperty("linearSpeed");
			standStillProp = serializedObject.FindProperty("standStill");
			EditorGUI.indentLevel++;
			angularSpeedToleranceProp = serializedObject.FindProperty("angularSpeedTolerance");
			linearSpeedToleranceProp = serializedObject.FindProperty("linearSpeedTolerance");
			EditorGUI.indentLevel--;
			robotKeypoint = target as XdeAsbRobotKeypoint;
			robotKeypoint.RemovePartPreview(true);
		}
		
		/// <inheritdoc/>
		protected override void OnDestroy()
		{
			robotKeypoint.RemovePartPreview(false);
		}

		/// <inheritdoc/>
		public override void OnInspectorGUI()
		{
			// Serialisation du modèle
			serializedObject.Update();

			GUILayout.Label("Robot speed movement");
			EditorGUI.indentLevel++;
			// Each row is built by hand from a fixed-width label and a label-less field, so all
			// labels line up at LabelWidth after the indent margin.
			GUILayout.BeginHorizontal();
			GUILayout.Space(indentMargin);
			GUILayout.Label("Linear Speed", GUILayout.Width(LabelWidth));
			EditorGUILayout.PropertyField(linearSpeedProp, GUIContent.none, true, GUILayout.MinWidth(100));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(indentMargin);
			GUILayout.Label("Angular Speed", GUILayout.Width(LabelWidth));
			EditorGUILayout.PropertyField(angularSpeedProp, GUIContent.none, true, GUILayout.MinWidth(100));
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(indentMargin);
			GUILayout.Label("Stand still to validate", GUILayout.Width(LabelWidth));
			EditorGUILayout.PropertyField(standStillProp, GUIContent.none, true, GUILayout.MinWidth(100));
			GUILayout.EndHorizontal();
			// Reads the field on the target, not the serialized property. Toggling stand-still
			// therefore shows or hides the tolerance rows on the next repaint, after
			// ApplyModifiedProperties has written the new value.
			if (robotKeypoint.standStill)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Space(indentMargin);
				GUILayout.Label("Linear Speed Tolerance", GUILayout.Width(LabelWidth));
				EditorGUILayout.PropertyField(linearSpeedToleranceProp, GUIContent.none, true, GUILayout.MinWidth(100));
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Space(indentMargin);
				GUILayout.Label("Angular Speed Tolerance", GUILayout.Width(LabelWidth));
				EditorGUILayout.PropertyField(angularSpeedToleranceProp, GUIContent.none, true, GUILayout.MinWidth(100));
				GUILayout.EndHorizontal();
			}
			EditorGUI.indentLevel--;

			UpdateTolerance();

			// Afficher le Drop-down
			foldoutWeldingAndAlignment = EditorGUILayout.Foldout(foldoutWeldingAndAlignment, "Properties useful only in case of keypoint shared with a XdeAsbPlacing");
			if (foldoutWeldingAndAlignment)
			{
				UpdateWeldingAndAlignment();
			}
			keypoint.SetShowPreview(GUILayout.Toggle(keypoint.showPreview, "Show preview"));

			// Marks the keypoint dirty only in edit mode, so edits made while playing are not
			// flagged by this call.
			if (GUI.changed && !Application.isPlaying)
				EditorUtility.SetDirty(robotKeypoint);

			serializedObject.ApplyModifiedProperties();
		}
	}
}
