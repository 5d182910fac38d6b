/*
 * Draws the body of placing-step nodes below the shared port and scenario rows. A Settings foldout
 * edits the step's interest points, keypoints and four flags, writing straight to the step under
 * one undo record. An Events foldout then adds two keypoint events to the common step events.
 * These event fields go through the SerializedObject that the base header pass builds, and
 * DisplayEvents writes all of them back at once.
 */
using OCTOPCL_SDK;
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly.StepNodeGraph;
using XmlUnity;
using XNode;
using XNodeEditor;

namespace RalmeTor.Assembly.StepNodeGraph
{ 
	[CustomNodeEditor(typeof(XdeAsbNodePlacing))]
	public class XdeAsbNodePlacingEditor : XdeAsbNodeStepEditor
	{
		public XdeAsbNodePlacingEditor() : base() 
		{
			// Multiplying a Unity Color by a float scales all four channels, alpha included, so
			// the title is darker and partly transparent.
			headLabelColor = Color.green * 0.75f;
		}

		public override void OnBodyGUI()
		{
			// No flag is passed, so the base events are not drawn here; they appear at the end
			// together with the placing-specific ones.
			UpdateGUI();
			var placing = node.step as XdeAsbPlacing;
			if (placing != null)
			{
				placing.foldoutNode = EditorGUILayout.Foldout(placing.foldoutNode, "Settings");
				if (placing.foldoutNode)
				{
					// Recorded before any field below writes to the step, so each edit in this
					// foldout can be undone.
					Undo.RecordObject(placing, "Edit Placing");
					GUILayout.BeginHorizontal();
					EditorGUILayout.LabelField("Assembly Parts / Interest Points");
					if (GUILayout.Button("+", GUILayout.Width(25)))
					{
						placing.interestPoints.Add(null);
					}
					// The button is evaluated before the count check, so it is always laid out; on
					// an empty list a click does nothing.
					if (GUILayout.Button("-", GUILayout.Width(25)) && placing.interestPoints.Count > 0)
					{
						placing.interestPoints.RemoveAt(placing.interestPoints.Count - 1);
					}
					GUILayout.EndHorizontal();

					for (int i = 0; i < placing.interestPoints.Count; i++)
					{
						placing.interestPoints[i] = (XdeAsbInterestPoint)EditorGUILayout.ObjectField(placing.interestPoints[i], typeof(XdeAsbInterestPoint), true);
					}

					GUILayout.BeginHorizontal();
					EditorGUILayout.LabelField("Assembly Keypoints");
					if (GUILayout.Button("+", GUILayout.Width(25)))
					{
						placing.keypoints.Add(null);
					}
					if (GUILayout.Button("-", GUILayout.Width(25)) && placing.keypoints.Count > 0)
					{
						placing.keypoints.RemoveAt(placing.keypoints.Count - 1);
					}
					GUILayout.EndHorizontal();

					for (int i = 0; i < placing.keypoints.Count; i++)
					{
						placing.keypoints[i] = (XdeAsbKeypoint)EditorGUILayout.ObjectField(placing.keypoints[i], typeof(XdeAsbKeypoint), true);
					}

					GUILayout.BeginHorizontal();
					GUILayout.Label("Unweld Parts at activation", GUILayout.MinWidth(160));
					placing.unweldParts = EditorGUILayout.Toggle(placing.unweldParts);
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal();
					GUILayout.Label("Parts have to be held", GUILayout.MinWidth(160));
					placing.heldParts = EditorGUILayout.Toggle(placing.heldParts);
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal();
					GUILayout.Label("Repeatable", GUILayout.MinWidth(160));
					placing.repeatable = EditorGUILayout.Toggle(placing.repeatable);
					GUILayout.EndHorizontal();

					GUILayout.BeginHorizontal();
					GUILayout.Label("Release parts from hands", GUILayout.MinWidth(160));
					placing.releaseHand = EditorGUILayout.Toggle(placing.releaseHand);
					GUILayout.EndHorizontal();
					// Marks the step dirty so the direct field writes above get saved.
					if (GUI.changed)
						EditorUtility.SetDirty(placing);
				}

				FoldoutEvent();
				if (node.foldoutEvent)
				{
					// Drawn before DisplayEvents, whose ApplyModifiedProperties call also writes
					// back edits made to these two fields.
					EditorGUILayout.PropertyField(so.FindProperty("keypointReached"), new GUIContent("On Keypoint Reached", "Invoked when a keypoint is reached during placing"));
					EditorGUILayout.PropertyField(so.FindProperty("keypointReleased"), new GUIContent("On Keypoint Released", "Invoked when a keypoint is released during placing"));
					DisplayEvents();
				}
			}
		}
	}
}
