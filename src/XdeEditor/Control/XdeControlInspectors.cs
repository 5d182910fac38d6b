/*
 * Editor inspectors for three control components. The robot monitor exporter inspector picks a CSV
 * file while no export runs and, in play mode only, offers Begin Export and Write Line or, during
 * an export, End Export. The robot monitor inspector edits the max-torque list through serialized
 * properties and shows eigenvalues, eigenvectors and force-polytope vertices as read-only values.
 * The URDF exporter inspector picks the output file and runs the export asynchronously when
 * physics is inactive, or synchronously when it is active.
 */
using System.IO;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor;
using RalmeTor.Core;
using RalmeTor.Control;
using XdeEditor.Core;

#pragma warning disable CS1591
#pragma warning disable CS0108
namespace XdeEditor.Control
{
	[CustomEditor(typeof(XdeControlRobotMonitorExporter))]
	public class XdeControlRobotMonitorExporterInspector : Editor
	{
		public override void OnInspectorGUI()
		{
			var exporter = target as XdeControlRobotMonitorExporter;

			DrawDefaultInspector();

			if (!exporter.IsExporting)
			{
				EditorGUILayout.BeginHorizontal();
				var fileProp = serializedObject.FindProperty("exportFile");
				if (GUILayout.Button("Select File"))
				{
					// The dialog opens in the folder of the current file, or in "." when none is
					// set, with the current file name as the default.
					var path = string.IsNullOrEmpty(fileProp.stringValue) ? "." : Path.GetDirectoryName(fileProp.stringValue);
					var file = EditorUtility.SaveFilePanel("Select a scene file", path,
												Path.GetFileName(fileProp.stringValue), "csv");
					// SaveFilePanel returns an empty string on cancel, which leaves the property
					// unchanged.
					if (file.Length != 0)
					{
						fileProp.stringValue = file;
						// This inspector has no other ApplyModifiedProperties call, so the chosen
						// path is written to the target only here.
						serializedObject.ApplyModifiedProperties();
					}
				}
				EditorGUILayout.LabelField(Path.GetFileName(fileProp.stringValue));
				EditorGUILayout.EndHorizontal();
			}
			// Outside play mode no export control is drawn. While exporting, only End Export is
			// shown, so Begin, Write and End never appear together.
			if (Application.isPlaying)
			{
				if (!exporter.IsExporting)
				{
					EditorGUILayout.BeginHorizontal();
					if (GUILayout.Button("Begin Export"))
					{
						exporter.BeginExport();
					}
					if (GUILayout.Button("Write Line"))
					{
						exporter.WriteLine();
					}
					EditorGUILayout.EndHorizontal();
				}
				else
				{
					if (GUILayout.Button("End Export"))
					{
						exporter.EndExport();
					}
				}
			}
		}
	}

	[CustomEditor(typeof(XdeControlRobotMonitor))]
	public class XdeControlRobotMonitorInspector : Editor
	{
		bool showTorques = false;
		bool showManipParams = false;
		bool showMassParams = false;
		bool showForcePolytopeParams = false;
		SerializedProperty defaultMaxTorqueProp;
		SerializedProperty maxTorques;
		void OnEnable()
		{
			// These names must match serialized fields of XdeControlRobotMonitor; FindProperty
			// returns null otherwise.
			defaultMaxTorqueProp = serializedObject.FindProperty("defaultMaxTorque");
			maxTorques = serializedObject.FindProperty("maxTorques");
		}
		public override void OnInspectorGUI()
		{			
			var monitor = target as XdeControlRobotMonitor;

			DrawDefaultInspector();

			// Pulls the current target values into serializedObject before the torque fields are
			// drawn. ApplyModifiedProperties at the end writes edits back.
			serializedObject.Update();

			showTorques = EditorGUILayout.Foldout(showTorques, new GUIContent("Max Torques"));
			if (showTorques)
			{
				EditorGUI.indentLevel = 1;
				{
					EditorGUILayout.BeginHorizontal();
					EditorGUILayout.PropertyField(defaultMaxTorqueProp);
					// The && short-circuits, so the Update button is not even drawn unless physics
					// is active.
					if (XdeSceneInspector.IsPhysicActive && GUILayout.Button("Update"))
					{
						monitor.UpdateMaxTorques();
					}
					EditorGUILayout.EndHorizontal();

					for (int i = 0; i < maxTorques.arraySize; i++)
					{
						var param = maxTorques.GetArrayElementAtIndex(i);
						EditorGUILayout.BeginHorizontal();
						EditorGUILayout.PropertyField(param.FindPropertyRelative("body"));
						EditorGUILayout.PropertyField(param.FindPropertyRelative("torque"), GUIContent.none);
						if (GUILayout.Button("X"))
						{
							// The array shrinks at once, and arraySize is read again on each loop
							// test, so the loop stays in range.
							maxTorques.DeleteArrayElementAtIndex(i);
						}
						EditorGUILayout.EndHorizontal();
					}

					EditorGUILayout.BeginHorizontal();
					if (GUILayout.Button("Add Segment"))
					{
						maxTorques.InsertArrayElementAtIndex(maxTorques.arraySize);
					}
					EditorGUILayout.EndHorizontal();
				}
				EditorGUI.indentLevel = 0;
			}

			showManipParams = EditorGUILayout.Foldout(showManipParams, new GUIContent("Manip Params"));
			if (showManipParams)
			{
				EditorGUILayout.LabelField("Manip Eigen Values");
				EditorGUI.indentLevel = 1;
				{
					for (int i = 0; i < monitor.manipulatibilityEigenValues.Count; i++)
					{
						EditorGUILayout.BeginHorizontal();
						// The returned value of DoubleField is discarded, so these eigenvalues are
						// display-only and typing in the field changes nothing.
						EditorGUILayout.DoubleField("v" + i, monitor.manipulatibilityEigenValues[i]);
						EditorGUILayout.EndHorizontal();
					}
				}
				EditorGUI.indentLevel = 0;

				EditorGUILayout.LabelField("Manip Eigen Vectors");
				EditorGUI.indentLevel = 1;
				{
					for (int i = 0; i < monitor.manipulatibilityEigenVectors.Count; i++)
					{
						EditorGUILayout.BeginHorizontal();
						EditorGUILayout.Vector3Field("v" + i, monitor.manipulatibilityEigenVectors[i]);
						EditorGUILayout.EndHorizontal();
					}
				}
				EditorGUI.indentLevel = 0;
			}

			showMassParams = EditorGUILayout.Foldout(showMassParams, new GUIContent("Mass Params"));
			if (showMassParams)
			{
				EditorGUILayout.LabelField("Mass Eigen Values");
				EditorGUI.indentLevel = 1;
				{
					for (int i = 0; i < monitor.massEigenValues.Count; i++)
					{
						EditorGUILayout.BeginHorizontal();
						EditorGUILayout.DoubleField("v" + i, monitor.massEigenValues[i]);
						EditorGUILayout.EndHorizontal();
					}
				}
				EditorGUI.indentLevel = 0;

				EditorGUILayout.LabelField("Mass Eigen Vectors");
				EditorGUI.indentLevel = 1;
				{
					for (int i = 0; i < monitor.massEigenVectors.Count; i++)
					{
						EditorGUILayout.BeginHorizontal();
						EditorGUILayout.Vector3Field("v" + i, monitor.massEigenVectors[i]);
						EditorGUILayout.EndHorizontal();
					}
				}
				EditorGUI.indentLevel = 0;
			}

			showForcePolytopeParams = EditorGUILayout.Foldout(showForcePolytopeParams, new GUIContent("Force Polytope Params"));
			if (showForcePolytopeParams)
			{
				// ComputeForcePolytope is set on the monitor directly, not through
				// serializedObject. SetDirty is needed outside play mode for the edit to be saved.
				var computeFp = EditorGUILayout.Toggle("Compute Force Polytope", monitor.ComputeForcePolytope);
				if (computeFp != monitor.ComputeForcePolytope)
				{
					monitor.ComputeForcePolytope = computeFp;
					if (!Application.isPlaying)
					{
						EditorUtility.SetDirty(monitor);
					}
				}

				EditorGUILayout.LabelField("Force Polytope Vertices");
				EditorGUI.indentLevel = 1;
				{
					for (int i = 0; i < monitor.forcePolytopeVertices.Count; i++)
					{
						EditorGUILayout.BeginHorizontal();
						EditorGUILayout.Vector3Field("v" + i, monitor.forcePolytopeVertices[i]);
						EditorGUILayout.EndHorizontal();
					}
				}
				EditorGUI.indentLevel = 0;
			}

			// Writes back the max-torque edits: deletions, insertions and field changes.
			serializedObject.ApplyModifiedProperties();
		}
	}

	[CustomEditor(typeof(XdeControlUrdfExporter))]
	public class XdeControlUrdfExporterInspector : Editor
	{
		/// <summary>
		/// One EditorAsyncCommand per inspector instance drives ExportModelAsync from the button
		/// drawn by OnGui.
		/// </summary>
		private EditorAsyncCommand asyncCmd = new EditorAsyncCommand();
		public override void OnInspectorGUI()
		{
			var exporter = target as XdeControlUrdfExporter;

			DrawDefaultInspector();

			EditorGUILayout.BeginHorizontal();
			var fileProp = serializedObject.FindProperty("fileName");
			if (GUILayout.Button("Select File"))
			{
				// Same dialog behaviour as the CSV picker: starts in the current file's folder or
				// ".", and a cancel returns an empty string that is ignored.
				var path = string.IsNullOrEmpty(fileProp.stringValue) ? "." : Path.GetDirectoryName(fileProp.stringValue);
				var file = EditorUtility.SaveFilePanel("Select a urdf file", path,
											Path.GetFileName(fileProp.stringValue), "urdf");
				if (file.Length != 0)
				{
					fileProp.stringValue = file;
					serializedObject.ApplyModifiedProperties();
				}
			}
			EditorGUILayout.LabelField(Path.GetFileName(fileProp.stringValue));
			EditorGUILayout.EndHorizontal();


			// Without active physics the export goes through the asynchronous path. With physics
			// running, the button calls ExportModel synchronously.
			if (!XdeSceneInspector.IsPhysicActive)
			{
				asyncCmd.OnGui(target, "Export Model", () => exporter.ExportModelAsync());
			}
			else
			{
				if (GUILayout.Button("Export Model"))
				{
					exporter.ExportModel();
				}
			}
		}
	}

}
