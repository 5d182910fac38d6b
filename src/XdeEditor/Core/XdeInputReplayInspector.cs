/*
 * Adds record, replay, save and load buttons below the default inspector of an XdeInputReplay
 * component while physics is active. Save and load run as tasks kept in fields; each repaint
 * checks them, logs an error for a fault or a nonzero result, and clears them. No buttons are
 * shown while either task is pending. Which buttons appear depends on the component's RecordState.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;
using RalmeTor.Core;

namespace XdeEditor.Core
{
	[CustomEditor(typeof(XdeInputReplay))]
	public class XdeInputReplayInspector : Editor
	{
		/// <summary>
		/// Held across repaints; completion is only noticed on a later OnInspectorGUI call.
		/// </summary>
		private Task<int> saveTask;
		private Task<int> loadTask;

		override public void OnInspectorGUI()
		{
			DrawDefaultInspector();
			if (saveTask !=null)
			{
				if (saveTask.IsCompleted || saveTask.IsFaulted)
				{
					// The || short-circuits, so Result is read only after a successful run;
					// reading it on a faulted task would throw.
					if (saveTask.Status != TaskStatus.RanToCompletion || saveTask.Result != 0)
					{
						Debug.LogError("Error while saving replay data");
					}
					saveTask = null;
				}
			}
			if (loadTask !=null)
			{
				if (loadTask.IsCompleted || loadTask.IsFaulted)
				{
					if (loadTask.Status != TaskStatus.RanToCompletion || loadTask.Result != 0)
					{
						Debug.LogError("Error while loading replay data");
					}
					loadTask = null;
				}
			}

			// A pending task hides every button, so a second save or load cannot start while one
			// is running.
			if (XdeSceneInspector.IsPhysicActive && saveTask == null && loadTask == null)
			{
				XdeInputReplay tBeh = (XdeInputReplay)target;
				// Returns early for a component disabled in its hierarchy, leaving only the
				// default inspector.
				if (!XdeBehaviour.EnabledInHierarchy(tBeh))
					return;
				// Idle offers recording, the three replay modes, save and load; Recording offers
				// only stop recording; Playing offers only stop replay.
				if (tBeh.state == RecordState.Idle)
				{
					if (GUILayout.Button("Record...", XdeEditorStyles.HelperButton))
					{
						tBeh.StartRecording();
					}
				}
				if( tBeh.state == RecordState.Recording)
				{
					if (GUILayout.Button("Stop Recording", XdeEditorStyles.HelperButton))
					{
						tBeh.StopRecording();
					}
				}
				if( tBeh.state == RecordState.Idle)
				{
					if (GUILayout.Button("Replay inputs - no restore", XdeEditorStyles.HelperButton))
					{
						tBeh.Replay(false);
					}
				}
				if( tBeh.state == RecordState.Idle)
				{
					if (GUILayout.Button("Replay inputs - restore", XdeEditorStyles.HelperButton))
					{
						tBeh.Replay(true);
					}
				}
				if( tBeh.state == RecordState.Idle)
				{
					if (GUILayout.Button("Replay positions", XdeEditorStyles.HelperButton))
					{
						tBeh.ReplayPositions();
					}
				}
				if( tBeh.state == RecordState.Playing)
				{
					if (GUILayout.Button("Stop Replay", XdeEditorStyles.HelperButton))
					{
						tBeh.StopReplay();
					}
				}
				if (tBeh.state == RecordState.Idle)
				{
					if (GUILayout.Button("Save recorded data...", XdeEditorStyles.HelperButton))
					{
						Scene scene = SceneManager.GetActiveScene();
						// The scene name is the default file name; a cancelled dialog returns an
						// empty path and starts nothing.
						string savePath = EditorUtility.SaveFilePanel("Select record file", "", scene.name, "msgpack");
						if (!string.IsNullOrEmpty(savePath))
						{
							saveTask = tBeh.SaveReplayDataAsync(savePath);
						}
					}
				}
				if (tBeh.state == RecordState.Idle)
				{
					if (GUILayout.Button("Load recorded data...", XdeEditorStyles.HelperButton))
					{
						string loadPath = EditorUtility.OpenFilePanel("Select record file", "", "msgpack");
						if (!string.IsNullOrEmpty(loadPath))
						{
							loadTask = tBeh.LoadReplayDataAsync(loadPath);
						}
					}				
				}

			}

		}
	}
}
