/*
 * Draws a tempo step node: the shared header and ports come first, then an "Options" foldout edits
 * the wait duration with undo and dirty marking, and the event section follows.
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
	/// <summary>
	/// Node editor for timed waits; yellow header.
	/// </summary>
	[CustomNodeEditor(typeof(XdeAsbNodeTempo))]
	public class XdeAsbNodeTempoEditor : XdeAsbNodeStepEditor
	{
		public XdeAsbNodeTempoEditor() : base()
		{
			headLabelColor = Color.yellow * 0.75f;
		}

		public override void OnBodyGUI()
		{
			UpdateGUI();
			// The cast yields null when the node holds another step kind, and then nothing below
			// the header is drawn.
			var tempo = node.step as XdeAsbTempo;
			if (tempo != null)
			{
				tempo.foldoutNode = EditorGUILayout.Foldout(tempo.foldoutNode, "Options");
				if (tempo.foldoutNode)
				{
					// Recording before the field is drawn lets Undo restore the earlier duration.
					Undo.RecordObject(tempo, "Edit Tempo");
					GUILayout.BeginHorizontal();
					EditorGUILayout.LabelField("Tempo (s)", GUILayout.Width(60));
					// The value is in seconds, and no range is enforced here.
					tempo.tempo = EditorGUILayout.FloatField(tempo.tempo);
					GUILayout.EndHorizontal();
					if (GUI.changed)
						EditorUtility.SetDirty(tempo);

				}

				FoldoutEvent();
				DisplayEvents();
			}
		}
	}
}
