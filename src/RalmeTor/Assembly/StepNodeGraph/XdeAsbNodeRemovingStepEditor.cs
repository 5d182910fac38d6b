/*
 * Draws the body of removing-step nodes, starting with the shared port and scenario rows. A
 * Settings foldout edits the part, the reference body, the removal distance and the repeat flag
 * directly on the step under one undo record. The common events foldout follows.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly.StepNodeGraph;
using XmlUnity;
using XNode;
using XNodeEditor;

namespace RalmeTor.Assembly.StepNodeGraph
{
	[CustomNodeEditor(typeof(XdeAsbNodeRemovingStep))]
	public class XdeAsbNodeRemovingStepEditor : XdeAsbNodeStepEditor
	{
		/// <summary>
		/// Labels with tooltips, built on the first body draw and reused afterwards.
		/// </summary>
		private GUIContent _partLabel;
		private GUIContent _removedFromLabel;
		private GUIContent _thresholdLabel;
		private GUIContent _repeatableLabel;
		private GUIContent _settingsLabel;

		public XdeAsbNodeRemovingStepEditor() : base()
		{
			headLabelColor = Color.red * 0.75f;
		}

		public override void OnBodyGUI()
		{
			UpdateGUI();
			var removingStep = node.step as XdeAsbRemovingStep;
			if (removingStep != null)
			{
				// All five labels are created together, so testing one of them is enough.
				if (_partLabel == null)
				{
					_partLabel = new GUIContent("Part to Remove", "The part that must be removed from its current position");
					_thresholdLabel = new GUIContent("Removal Distance (m)", "Minimum distance the part must travel from its activation position to validate the step");
					_removedFromLabel = new GUIContent("Removed From", "The body the part is removed from. Travel is measured in this frame, so moving the support does not validate the step. Leave empty to use the part's physics parent at activation");
					_repeatableLabel = new GUIContent("Repeatable", "Step can be done and undone over and over again: bringing the part back near its initial position uncompletes it");
					_settingsLabel = new GUIContent("Settings");
				}
				removingStep.foldoutNode = EditorGUILayout.Foldout(removingStep.foldoutNode, _settingsLabel);
				if (removingStep.foldoutNode)
				{
                    Undo.RecordObject(removingStep, "Modify Removing Step");
                    removingStep.part = (XdeAsbPart)EditorGUILayout.ObjectField(_partLabel, removingStep.part, typeof(XdeAsbPart), true);
                    removingStep.removedFrom = (Transform)EditorGUILayout.ObjectField(_removedFromLabel, removingStep.removedFrom, typeof(Transform), true);
                    // There is no range check here, so any float typed in, zero or negative
                    // included, is stored as it is.
                    removingStep.removalDistanceThreshold = EditorGUILayout.FloatField(_thresholdLabel, removingStep.removalDistanceThreshold);
                    removingStep.repeatable = EditorGUILayout.Toggle(_repeatableLabel, removingStep.repeatable);
				}

				// DisplayEvents checks the foldout state itself, so no extra guard is needed here.
				FoldoutEvent();
				DisplayEvents();
			}
		}
	}
}
