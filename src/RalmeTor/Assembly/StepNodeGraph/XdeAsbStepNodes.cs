/*
 * Node editors for three step node types. Each one sets a header color, calls UpdateGUI(false),
 * edits fields of the linked step, and then draws the base foldout and events. The action step
 * edits its type and scenario, the call step shows its serialized calls list behind a foldout, and
 * the logical operator edits its test through a popup with undo.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.Events;
using XNode;
using XNodeEditor;


namespace RalmeTor.Assembly.StepNodeGraph
{
	// Draw all editable asb steps
	[CustomNodeEditor(typeof(XdeAsbNodeActionStep))]
	public class XdeAsbNodeActionStepEditor : XdeAsbNodeStepEditor
	{
		public XdeAsbNodeActionStepEditor()
		{
			headLabelColor = new Color(0.1f, 0.1f, 0.1f);
		}
		public override void OnBodyGUI()
		{
			UpdateGUI(false);

			XdeAsbActionStep target = node.step as XdeAsbActionStep;
			if (target != null)
			{
				EditorGUILayout.BeginHorizontal();
				EditorGUILayout.LabelField("Type", GUILayout.Width(65));
				// Both fields are written straight onto the step component each time the body is
				// drawn.
				target.type = (XdeAsbActionStep.XdeAsbActionType)EditorGUILayout.EnumPopup(target.type);
				EditorGUILayout.EndHorizontal();

				EditorGUILayout.BeginHorizontal();
				EditorGUILayout.LabelField("Scenario", GUILayout.Width(65));
				target.scenario = (XdeAsbScenario)EditorGUILayout.ObjectField(target.scenario, typeof(XdeAsbScenario), true);
				EditorGUILayout.EndHorizontal();
			}

			FoldoutEvent();

			DisplayEvents();
		}
	}

	[CustomNodeEditor(typeof(XdeAsbNodeCall))]
	public class XdeAsbNodeCallEditor : XdeAsbNodeStepEditor
	{
		GUIContent _callsLabel;
		GUIContent _settingsLabel;
		public XdeAsbNodeCallEditor()
		{
			headLabelColor = new Color(0.55f, 0.8f, 1f);
		}

		public override void OnBodyGUI()
		{
			UpdateGUI(false);

			XdeAsbCall target = node.step as XdeAsbCall;
			// so comes from the base editor. If it or the call step is missing, the whole body,
			// events included, is skipped.
			if (target != null && so != null)
			{
				// Labels are created once, on the first draw that reaches here.
				if (_callsLabel == null)
                {
					_callsLabel = new GUIContent("Calls", "Invoked when the step becomes active. The step completes immediately after");
					_settingsLabel = new GUIContent("Settings");
                }

				target.foldoutNode = EditorGUILayout.Foldout(target.foldoutNode, _settingsLabel);

				if (target.foldoutNode)
				{
					EditorGUILayout.PropertyField(so.FindProperty("calls"), _callsLabel, true);
				}
				// Applied on every draw so edits to the calls list are written back to the step.
				so.ApplyModifiedProperties();

				FoldoutEvent();

				DisplayEvents();
			}
		}
	}

	[CustomNodeEditor(typeof(XdeAsbNodeLogicalOperator))]
	public class XdeAsbNodeLogicalOperatorEditor : XdeAsbNodeStepEditor
    {

		/// <summary>
		/// The selected popup index is cast straight to LogicTest, so this order has to match the
		/// enum's integer values.
		/// </summary>
		string[] options = new string[] {"AND", "OR", "XOR", "NOR", "XNOR", "NAND", "NOT"};
		public XdeAsbNodeLogicalOperatorEditor()
		{
			headLabelColor = new Color(0.1f, 0.1f, 0.1f);
		}

		public override void OnBodyGUI()
		{
			UpdateGUI(false);

			XdeAsbLogicalOperator target = node.step as XdeAsbLogicalOperator;
			if (target != null)
			{
				// Recorded before the popup on each draw so a change made this frame can be
				// undone, and GUI.changed then marks the step dirty.
				Undo.RecordObject(target, "Edit Logical Operator");
				EditorGUILayout.BeginHorizontal();
				EditorGUILayout.LabelField("Operator", GUILayout.Width(65));
				target.logicTest = (XdeAsbLogicalOperator.LogicTest)EditorGUILayout.Popup((int)target.logicTest, options);
				EditorGUILayout.EndHorizontal();
				if (GUI.changed)
					EditorUtility.SetDirty(target);
			}

			FoldoutEvent();

			DisplayEvents();
		}
	}
}
