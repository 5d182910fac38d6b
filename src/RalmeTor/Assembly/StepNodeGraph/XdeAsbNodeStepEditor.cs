/*
 * Provides the base node editor for assembly step nodes, along with the helpers its subclasses
 * call. The header pass caches the target node, rebuilds a SerializedObject for its step and
 * paints a status dot from the step's enabled, active and completed state. The body pass draws the
 * dependency and step ports around the step name and shows the owning scenario. It can also draw
 * the event fields, which are written back through that SerializedObject. Context-menu actions
 * toggle every selected step together, add selected nodes to a scenario, and frame a keypoint
 * preview while keeping the user's selection.
 */
using OCTOPCL_SDK;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using RalmeTor.Assembly.StepNodeGraph;
using XmlUnity;
using XNode;
using XNodeEditor;

namespace RalmeTor.Assembly.StepNodeGraph
{
	[CustomNodeEditor(typeof(XdeAsbNodeStep))]
	public class XdeAsbNodeStepEditor : NodeEditor
	{
		/// <summary>
		/// Tint for the header title; subclasses set it in their constructors.
		/// </summary>
		protected Color headLabelColor = Color.white;
		protected XdeAsbNodeStep node;
		/// <summary>
		/// Rebuilt for the current step on every header draw, and body methods read event
		/// properties from it, so they assume the header pass has already run.
		/// </summary>
		protected SerializedObject so;

		public override void OnHeaderGUI()
		{
			if (node == null)
			{
				node = target as XdeAsbNodeStep;
			}

			// Without a step or GameObject, only the colour reset below runs and so is not
			// rebuilt.
			if (node.step && node.step.gameObject)
			{
				so = new SerializedObject(node.step);
				Rect rect = new Rect(new Vector2(10.0f, 10.0f), new Vector2(16.0f, 16.0f));
				// Dot colours are checked in order. It is black when the component or its
				// GameObject is off. In play mode it is green or blue for active steps, depending
				// on whether they are completed, and darker green or red for inactive ones. It is
				// white in edit mode. The tooltip names the same state.
				if (!node.step.gameObject.activeInHierarchy || !node.step.enabled)
				{
					GUI.color = Color.black;
					node.toolTip = "Disabled";
				}
				else if (Application.isPlaying)
				{
					if (node.step.IsActive)
					{
						if (node.step.IsCompleted)
						{
							GUI.color = Color.green * 0.95f;
							node.toolTip = "Active and completed";
						}
						else
						{
							GUI.color = Color.blue;
							node.toolTip = "Active and unfinished";
						}
					}
					else
					{
						if (node.step.IsCompleted)
						{
							GUI.color = Color.green * 0.65f;
							node.toolTip = "Inactive and completed";
						}
						else
						{
							GUI.color = Color.red * 0.75f;
							node.toolTip = "Inactive and unfinished";
						}
					}
				}
				else
				{
					GUI.color = Color.white;
					node.toolTip = "Enabled";
				}

				GUI.DrawTexture(rect, NodeEditorResources.dot);
				GUI.color = this.headLabelColor;

				string name = XdeAsbNodeGraph.InsertSpaceBeforeUpperCase(node.step.GetType().ToString());
				// When the spaced type name contains the prefix, its first eight characters, the
				// prefix's length, are removed.
				if (name.Contains("Xde Asb "))
				{
					name = name.Remove(0, 8);
				}
				GUILayout.Label(name, NodeEditorResources.styles.nodeHeader, GUILayout.Height(30));
			}
			// Reset so later drawing in the window is not tinted.
			GUI.color = Color.white;
		}

		public override void OnBodyGUI()
		{
			// The base body also draws the events, while subclasses call UpdateGUI without the
			// flag and draw the events themselves.
			UpdateGUI(true);
		}

		protected void UpdateGUI(bool displayEvent = false)
		{
			if (node)
			{
				XdeAsbNodeGraph graph = node.graph as XdeAsbNodeGraph;
				DisplayPortFields(graph);

				DisplayScenario(graph);

				if (displayEvent)
				{
					FoldoutEvent();
					DisplayEvents();
				}

				// A double click seen while this body is drawn frames the step's first keypoint
				// preview.
				if (Event.current.clickCount == 2)
				{
					FocusOnPreview();
				}
			}
		}

		/// <summary>
		/// Lays out one row with the dependency input, the step name and the step output. The ports
		/// get zero max width so they reserve no label space, and the name is limited to the node
		/// width minus 40. With full names on, the name wraps instead of being cut.
		/// </summary>
		public void DisplayPortFields(XdeAsbNodeGraph graph)
		{
			NodePort DepPort = node.GetPort("dependencies"); // Get reference to dependencies port
			NodePort stepPort = node.GetPort("step"); // Get reference to step port

			GUILayout.BeginHorizontal();
			if (DepPort != null)
				NodeEditorGUILayout.PortField(GUIContent.none, DepPort, GUILayout.MaxWidth(0));
			if (node.step)
			{
				if (graph && graph.showFullStepNames)
				{
					GUIStyle myStyle = new GUIStyle();
					myStyle.alignment = TextAnchor.MiddleLeft;
					myStyle.fontStyle = FontStyle.Normal;
					myStyle.fixedWidth = GetWidth() - 40;
					myStyle.wordWrap = true;
					GUILayout.Label(node.step.name, myStyle);
				}
				else
				{
					GUILayout.Label(node.step.name, GUILayout.MaxWidth(GetWidth() - 40));
				}
			}
			if (stepPort != null)
				NodeEditorGUILayout.PortField(GUIContent.none, stepPort, GUILayout.MaxWidth(0));
			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// The nearest parent XdeAsbScenario counts only if it takes its steps from the hierarchy.
		/// Otherwise every active scenario is searched for one whose explicit steps list contains
		/// this step, and the first match wins in unsorted order.
		/// </summary>
		public void DisplayScenario(XdeAsbNodeGraph graph)
		{
			if (node.step && graph && graph.showScenario)
			{
				GUILayout.BeginHorizontal();
				XdeAsbScenario scenarioFromTransform = node.step.transform.GetComponentInParent<XdeAsbScenario>();
				if (scenarioFromTransform == null || !scenarioFromTransform.setStepsFromHierarchy)
				{
					scenarioFromTransform = null;
					UnityEngine.Object[] objects = UnityEngine.Object.FindObjectsByType(typeof(XdeAsbScenario), FindObjectsSortMode.None);
					foreach (UnityEngine.Object obj in objects)
					{
						XdeAsbScenario scenario = obj as XdeAsbScenario;
						if (!scenario.setStepsFromHierarchy && scenario.steps.Contains(node.step))
						{
							scenarioFromTransform = scenario;
							break;
						}
					}
				}
				// The caption is 55 pixels wide, and the name takes the node width minus 80 when
				// wrapped or minus 85 when cut with an ellipsis.
				GUIStyle myStyle = new GUIStyle();
				myStyle.alignment = TextAnchor.MiddleLeft;
				myStyle.fontStyle = FontStyle.Italic;
				myStyle.fixedWidth = 55;
				if (scenarioFromTransform)
				{
					GUILayout.Label("Scenario: ", myStyle);
					if (graph.showFullStepNames)
					{
						myStyle.alignment = TextAnchor.MiddleLeft;
						myStyle.fontStyle = FontStyle.Normal;
						myStyle.fixedWidth = GetWidth() - 80;
						myStyle.wordWrap = true;
						GUILayout.Label(scenarioFromTransform.name, myStyle);
					}
					else
					{
						myStyle.alignment = TextAnchor.MiddleLeft;
						myStyle.fontStyle = FontStyle.Normal;
						myStyle.fixedWidth = GetWidth() - 85;
						myStyle.stretchWidth = false;
						myStyle.clipping = TextClipping.Ellipsis;
						GUILayout.Label(scenarioFromTransform.name, myStyle);
					}
				}
				else
				{
					GUILayout.Label("Not part of any scenario!", myStyle);
				}
				GUILayout.EndHorizontal();
			}
		}

		public void FoldoutEvent()
		{
			node.foldoutEvent = EditorGUILayout.Foldout(node.foldoutEvent, "Events");
		}

		/// <summary>
		/// FindProperty looks fields up by name, so these strings must match the step's serialized
		/// fields. ApplyModifiedProperties also writes back fields that a subclass drew through so
		/// before calling this.
		/// </summary>
		public void DisplayEvents()
		{
			if (node.foldoutEvent && node.step != null)
			{
				EditorGUILayout.PropertyField(so.FindProperty("activationEvent"), new GUIContent("On Activation", "Invoked when the step becomes active"));
				EditorGUILayout.PropertyField(so.FindProperty("deactivationEvent"), new GUIContent("On Deactivation", "Invoked when the step becomes inactive"));
				EditorGUILayout.PropertyField(so.FindProperty("completedEvent"), new GUIContent("On Completed", "Invoked when the step is completed"));
				EditorGUILayout.PropertyField(so.FindProperty("uncompletedEvent"), new GUIContent("On Uncompleted", "Invoked when the step transitions from completed to uncompleted"));

				so.ApplyModifiedProperties();
			}
		}

		/// <summary>
		/// Setting a component's name renames its GameObject, so the step object follows the node's
		/// new name.
		/// </summary>
		public override void OnRename()
		{
			var xdeNode = target as XdeAsbNodeStep;
			xdeNode.step.name = xdeNode.name;
		}

		/// <summary>
		/// Reads the selected node rather than target. The Enable check mark shows whether that
		/// step is enabled and active, and the focus item is offered only for placing steps.
		/// </summary>
		public override void AddContextMenuItems(GenericMenu menu)
		{
			var activeNode = Selection.activeObject as XdeAsbNodeStep;
			if (activeNode != null && activeNode.step != null)
			{
				menu.AddItem(new GUIContent("Enable step"),
						 activeNode.step.enabled && activeNode.step.gameObject.activeInHierarchy,
						 EnableSteps);
				if (activeNode.step as XdeAsbPlacing != null)
				{
					menu.AddItem(new GUIContent("Focus on preview"), false, FocusOnPreview);
				}
			}

			// Resources.FindObjectsOfTypeAll also returns inactive objects, so this list can
			// differ from the scenarios DisplayScenario searches. The slash nests each entry in a
			// submenu.
			foreach (XdeAsbScenario scnr in Resources.FindObjectsOfTypeAll(typeof(XdeAsbScenario)))
			{
				menu.AddItem(new GUIContent("Add to scenario/" + scnr.name), false, AddToScenario, scnr);
			}
			menu.AddSeparator("");
			base.AddContextMenuItems(menu);
		}

		/// <summary>
		/// The scenario arrives as the menu item's user data, and each selected node is added to
		/// it.
		/// </summary>
		public void AddToScenario(object obj)
		{
			var scenario = obj as XdeAsbScenario;
			if (scenario != null)
			{
				foreach (UnityEngine.Object item in Selection.objects)
				{
					if (item is Node)
					{
						(item as XdeAsbNodeStep).AddToScenario(scenario);
					}
				}
			}
		}

		/// <summary>
		/// One target state applies to the whole selection: the inverse of this node's state. For
		/// example, if this step is enabled and its GameObject is active, enable is false and every
		/// selected step is disabled.
		/// </summary>
		public void EnableSteps()
		{
			if (node != null && node.step != null)
			{
				bool enable = !node.step.enabled || !node.step.gameObject.activeInHierarchy;
				foreach (UnityEngine.Object item in Selection.objects)
				{
					if (item is Node)
					{
						XdeAsbNodeStep stepNode = item as XdeAsbNodeStep;
						if (enable && !stepNode.step.gameObject.activeInHierarchy)
						{
							// Ensure GameObject is active before enabling the MonoBehaviour
							stepNode.step.gameObject.SetActive(true);
						}
						// Disabling clears only the component flag and leaves the GameObject
						// active.
						stepNode.step.enabled = enable;
					}
				}
			}
		}

		/// <summary>
		/// Tries a placing step first, then a robot move, and acts only when the first keypoint
		/// exists and has a preview.
		/// </summary>
		public void FocusOnPreview()
		{
			if (node != null && node.step != null)
			{
				var placingNode = node.step as XdeAsbPlacing;
				if (placingNode && placingNode.keypoints.Count > 0 && placingNode.keypoints[0] != null && placingNode.keypoints[0].HasPreview)
				{
					// FrameSelected acts on the current selection, so the keypoint is selected
					// just long enough to frame it, and then the earlier selection comes back.
					var initialSelection = Selection.activeObject;
					Selection.activeGameObject = placingNode.keypoints[0].gameObject;
					SceneView.lastActiveSceneView.FrameSelected();
					Selection.activeObject = initialSelection;
				}
				else
				{
					var robotNode = node.step as XdeAsbRobotMove;
					if (robotNode && robotNode.keypoints.Count > 0 && robotNode.keypoints[0] != null && robotNode.keypoints[0].HasPreview)
					{
						var initialSelection = Selection.activeObject;
						Selection.activeGameObject = robotNode.keypoints[0].gameObject;
						SceneView.lastActiveSceneView.FrameSelected();
						Selection.activeObject = initialSelection;
					}
				}
			}
		}
	}
}
