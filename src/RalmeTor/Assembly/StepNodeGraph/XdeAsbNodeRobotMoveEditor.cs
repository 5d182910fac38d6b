/*
 * Draws the body of robot-move nodes, starting with the shared port and scenario rows. A Settings
 * foldout edits the Cartesian coupling and the ordered robot keypoint list under one undo record.
 * An Events foldout adds a keypoint-reached event to the common step events.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly.StepNodeGraph;
using RalmeTor.Core;
using XmlUnity;
using XNode;
using XNodeEditor;

namespace RalmeTor.Assembly.StepNodeGraph
{
	[CustomNodeEditor(typeof(XdeAsbNodeRobotMove))]
	public class XdeAsbNodeRobotMoveEditor : XdeAsbNodeStepEditor
	{
		public XdeAsbNodeRobotMoveEditor() : base()
		{
			headLabelColor = Color.blue * 0.75f;
		}

		public override void OnBodyGUI()
		{
			UpdateGUI();
			var robotMove = node.step as XdeAsbRobotMove;
			if (robotMove != null)
			{
				robotMove.foldoutNode = EditorGUILayout.Foldout(robotMove.foldoutNode, "Settings");
				if (robotMove.foldoutNode)
				{
					// Recorded before the fields below change the step, so these edits can be
					// undone.
					Undo.RecordObject(robotMove, "Edit Robot Move");
					EditorGUILayout.BeginHorizontal();
					EditorGUILayout.LabelField("Robot Coupling", GUILayout.Width(125));
					EditorGUILayout.EndHorizontal();

					robotMove.robotCoupling = (XdeCartesianPDcoupling)EditorGUILayout.ObjectField(robotMove.robotCoupling, typeof(XdeCartesianPDcoupling), true);

					EditorGUILayout.BeginHorizontal();
					EditorGUILayout.LabelField("Robot Keypoints", GUILayout.Width(125));
					if (GUILayout.Button("+", GUILayout.Width(20)))
					{
						// When the list is null it stays null: the buttons do nothing and no
						// keypoint rows are drawn.
						if (robotMove.keypoints != null)
							robotMove.keypoints.Add(null);
					}
					if (GUILayout.Button("-", GUILayout.Width(20)))
					{
						if (robotMove.keypoints != null && robotMove.keypoints.Count > 0)
							robotMove.keypoints.RemoveAt(robotMove.keypoints.Count - 1);
					}
					EditorGUILayout.EndHorizontal();
					if (robotMove.keypoints != null && robotMove.keypoints.Count > 0)
					{
						for (int i = 0; i < robotMove.keypoints.Count; i++)
						{
							robotMove.keypoints[i] = (XdeAsbRobotKeypoint)EditorGUILayout.ObjectField(robotMove.keypoints[i], typeof(XdeAsbRobotKeypoint), true);
						}
					}
					// Flags the step as modified so the direct writes above are saved.
					if (GUI.changed)
						EditorUtility.SetDirty(robotMove);
				}
				FoldoutEvent();
				if (node.foldoutEvent)
				{
					// DisplayEvents runs right after and applies this field's edits together with
					// the common ones.
					EditorGUILayout.PropertyField(so.FindProperty("keypointReached"), new GUIContent("On Keypoint Reached", "Invoked when a keypoint is reached during robot movement"));
					DisplayEvents();
				}

			}
		}
	}
}
