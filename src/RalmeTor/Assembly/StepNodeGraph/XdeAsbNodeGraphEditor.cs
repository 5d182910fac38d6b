/*
 * Graph editor that keeps the xNode graph in step with the XdeAsbStep components. UpdateNodes runs
 * on open and on focus: it relinks nodes to steps by id, creates nodes for steps that have none
 * using a type-name convention, refreshes connections, removes nodes whose step is gone, and marks
 * the scene dirty. A selection listener shows part previews for the selected step nodes and clears
 * the previews of the previous selection. The context menu adds scenario and display toggles,
 * layout actions and focus actions on the graph.
 */
using System.Collections.Generic;
using System.Linq;
using XNode;
using XNodeEditor;
using UnityEngine;
using UnityEditor;
using UnityEngine.SceneManagement;
using UnityEditor.SceneManagement;
using System;

namespace RalmeTor.Assembly.StepNodeGraph
{

	[CustomNodeGraphEditor(typeof(XdeAsbNodeGraph), "xNode.Settings")]
	public class XdeAsbNodeGraphEditor : NodeGraphEditor
	{
		/// <summary>
		/// Steps whose part previews are currently shown. Emptied and refilled on each selection
		/// change.
		/// </summary>
		public List<XdeAsbStep> previousSelections;
		public override void OnOpen()
		{
			// Removing the handler before adding it keeps repeated OnOpen calls from subscribing
			// twice.
			Selection.selectionChanged -= OnSelectionChanged;
			Selection.selectionChanged += OnSelectionChanged;
			UpdateNodes();
		}

		public override void OnFocus()
		{

			UpdateNodes();
		}

		public override void OnDropObjects(UnityEngine.Object[] objects) { }

		/// <summary>
		/// Called when the selection changes. Removes the parts previews of the previously selected steps and displays those of the selected ones.
		/// </summary>
		public void OnSelectionChanged()
		{
			if (this.previousSelections == null) this.previousSelections = new List<XdeAsbStep>();
			foreach(XdeAsbStep step in previousSelections)
            {
				XdeAsbPlacing xdeAsbPlacing = step as XdeAsbPlacing;
				if (xdeAsbPlacing) {
					xdeAsbPlacing.RemovePartsPreview();
					continue;
                }
				else
                {
					XdeAsbRobotMove xdeRobotMove  = step as XdeAsbRobotMove;
					// A robot move's preview is removed only when none of its keypoints is null. A
					// null keypoint leaves the preview in place.
					if(xdeRobotMove && xdeRobotMove.keypoints!=null)
                    {
						if(!xdeRobotMove.keypoints.Any(item =>item == null))
							xdeRobotMove.RemovePartsPreview();
					}
                }
            }
			previousSelections.Clear();
			foreach (UnityEngine.Object obj in Selection.objects)
			{
				XdeAsbNodeStep nodeStep = obj as XdeAsbNodeStep;
				// Only node objects linked to a step count. The step's GameObject is pinged in the
				// hierarchy as well as previewed.
				if (nodeStep && nodeStep.step != null)
				{
					EditorGUIUtility.PingObject(nodeStep.step.gameObject);
					this.previousSelections.Add(nodeStep.step);

					XdeAsbPlacing xdeAsbPlacing = nodeStep.step as XdeAsbPlacing;
					if (xdeAsbPlacing)
                    {
						xdeAsbPlacing.DisplayPartsPreview();
                    }
					else
                    {
						XdeAsbRobotMove xdeRobotMove = nodeStep.step as XdeAsbRobotMove;
						if (xdeRobotMove)
							xdeRobotMove.DisplayPartsPreview();
                    }
				}
			}
		}

		public void UpdateNodes()
		{
			//Get references
			XdeAsbNodeGraph target = this.target as XdeAsbNodeGraph;
			// With no graph target, a fresh graph is created and a window is opened on it, and the
			// rest of the sync runs on that new instance.
			if (target == null)
			{
				target = ScriptableObject.CreateInstance(typeof(XdeAsbNodeGraph)) as XdeAsbNodeGraph;
				XdeAsbNodeEditorWindow.Open(target);
			}
			// FindObjectsOfTypeAll also returns assets and inactive objects. Persistent ones are
			// skipped when nodes are created.
			UnityEngine.Object[] objs = Resources.FindObjectsOfTypeAll(typeof(XdeAsbStep));
			Scene curScene = SceneManager.GetActiveScene();

			//Run through nodes and apply changes
			foreach (Node n in target.nodes)
			{
				//Match nodes to asb steps by unique ID
				XdeAsbNodeStep node = n as XdeAsbNodeStep;
				if (node != null && node.step == null)
				{
					foreach (XdeAsbStep step in objs)
					{
						// A node is relinked when its stored stepId equals the step's instance id.
						// curScene ends as the scene of the last relinked step, and that is the
						// scene marked dirty at the end.
						if (step.GetInstanceID() == node.stepId)
						{
							node.step = step;
							step.node = node;
							step.nodePosition = node.position;
							if (curScene != step.gameObject.scene)
							{
								curScene = step.gameObject.scene;
							}
						}
					}
				}
			}

			//Create missing nodes
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(XdeAsbNodeStep));
			foreach (XdeAsbStep step in objs)
			{
				if (EditorUtility.IsPersistent(step)) continue;
				XdeAsbNodeStep node = step.node as XdeAsbNodeStep;

				if (node == null || !target.nodes.Contains(node))
				{ //missing in node graph
					// Example: step type XdeAsbPlacing gives "<namespace>.XdeAsbNodePlacing", and
					// the fallback tries "<namespace>.NodeXdeAsbPlacing". A step type matching
					// neither class gets no node.
					string nodeName = typeof(XdeAsbNodeStep).Namespace + "." + step.GetType().Name.Replace("XdeAsb", "XdeAsbNode");
					Type nodeType = assembly.GetType(nodeName);
					if (nodeType == null)
					{
						nodeName = typeof(XdeAsbNodeStep).Namespace + ".Node" + step.GetType().Name;
						nodeType = assembly.GetType(nodeName);
					}

					if (nodeType != null)
					{ //exists in code
						node = target.CreateNode(nodeType, step) as XdeAsbNodeStep;
					}
				}
				else if (node != null && node.step != step)
				{ //node step was null, or not assigned that property
					// The step's node is in the graph but linked to a different step, so a new
					// node of the same type is created for this step.
					node = target.CreateNode(node.GetType(), step);
				}
			}

			//Update connections in case old ones were overwritten or failed
			foreach (UnityEngine.Object obj in objs)
			{
				// Runs after all nodes exist, so connections can resolve to nodes created just
				// above.
				XdeAsbNodeStep tmpNode = ((XdeAsbStep)obj).node as XdeAsbNodeStep;
				if (tmpNode != null)
				{
					tmpNode.UpdateConnections();
				}
			}

			//Remove obsolete nodes
			List<Node> toRemove = new List<Node>();
			foreach (Node node in target.nodes)
			{
				XdeAsbNodeStep n = node as XdeAsbNodeStep;
				if (n != null)
				{
					// A node is dropped when its step is gone or the step now points at another
					// node. Kept nodes take their position from the step, so the step's stored
					// nodePosition decides the layout.
					if (n.step == null || n != n.step.node)
					{
						toRemove.Add(node);
					}
                    else
                    {
						n.position = n.step.nodePosition;
                    }
				}
			}
			// Removal is deferred to this second loop because removing inside the foreach would
			// change target.nodes while it is being enumerated.
			for (int i = toRemove.Count - 1; i >= 0; i--)
			{
				if (toRemove[i] != null) target.RemoveNode(toRemove[i]);
			}

			//Save changes
			if (!Application.isPlaying)
			{
				EditorSceneManager.MarkSceneDirty(curScene);
			}
		}

		public override string GetNodeMenuName(Type type)
		{
			if (type.Namespace == "RalmeTor.Assembly.StepNodeGraph")
			{
				// Strips the "Xde Asb Node/" segment from the base menu path for this namespace's
				// node types.
				return base.GetNodeMenuName(type).Replace("Xde Asb Node/", "");
			}
			else return null; //Default to the Attribute name
		}

		public override Gradient GetNoodleGradient(NodePort output, NodePort input)
		{
			// A noodle still being dragged has no input and keeps the default look. Connected
			// noodles are drawn solid gray.
			if(input == null)
				return base.GetNoodleGradient(output, input);
			Gradient gradient = new Gradient();
			gradient.SetKeys(
				new GradientColorKey[] { new GradientColorKey(Color.gray, 0f)
			},
			new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f) }
			);
			return gradient;
		}

		public override Color GetTypeColor(Type type)
		{
			if (type == typeof(XdeAsbStep))
			{
				return Color.gray;
			}
			else return base.GetTypeColor(type);
		}

		public override void AddContextMenuItems(GenericMenu menu)
		{
			base.AddContextMenuItems(menu);

			menu.AddSeparator("");

			XdeAsbScenario[] assemblies = GameObject.FindObjectsByType<XdeAsbScenario>(FindObjectsInactive.Include, FindObjectsSortMode.None);
			XdeAsbNodeGraph target = this.target as XdeAsbNodeGraph;
			for (int i = 0; i < assemblies.Length; i++)
			{
				// defaultScenario holds the position in this unsorted array. The index is passed
				// as the menu item's user data to SetDefaultScenario.
				menu.AddItem(new GUIContent("Select default scenario/" + assemblies[i].name), i == target.defaultScenario, new GenericMenu.MenuFunction2(SetDefaultScenario), i);
			}

			menu.AddItem(new GUIContent("Display/ scenarios name"), target.showScenario, new GenericMenu.MenuFunction(ShowScenario));

			menu.AddItem(new GUIContent("Display/ full names "), target.showFullStepNames, new GenericMenu.MenuFunction(ShowFullStepNames));

			menu.AddItem(new GUIContent("Organize nodes/Organize nodes layout"), false, new GenericMenu.MenuFunction(OrganiseNodes));

			menu.AddItem(new GUIContent("Organize nodes/Compact all "), false, new GenericMenu.MenuFunction(CompactNodes));

			menu.AddItem(new GUIContent("Organize nodes/Expand all "), false, new GenericMenu.MenuFunction(ExpandNodes));

			menu.AddItem(new GUIContent("View/Focus on selected nodes "), false, new GenericMenu.MenuFunction(FocusOnSelectedNode));

			menu.AddItem(new GUIContent("View/Focus on selected step "), false, new GenericMenu.MenuFunction(FocusOnSelectedStep));
		}

		public void ShowScenario()
        {
			XdeAsbNodeGraph target = this.target as XdeAsbNodeGraph;
			target.showScenario = !target.showScenario;
		}
		public void SetDefaultScenario(object obj)
        {
			int target = (int)obj;
			(this.target as XdeAsbNodeGraph).defaultScenario = target;
        }

		public void ShowFullStepNames()
        {
			XdeAsbNodeGraph target = this.target as XdeAsbNodeGraph;
			target.showFullStepNames = !target.showFullStepNames;
		}
		public void OrganiseNodes()
		{
			XdeAsbNodeGraph target = this.target as XdeAsbNodeGraph;
			for (int i = 0; i < 5; i++) { // perform layout multiple times to let nodes settle
				target.OrganiseNodes();
			}
		}

		public void CompactNodes()
		{
			XdeAsbNodeGraph target = this.target as XdeAsbNodeGraph;

			target.FoldoutNodes(false);
		}
		public void ExpandNodes()
		{
			XdeAsbNodeGraph target = this.target as XdeAsbNodeGraph;

			target.FoldoutNodes(true);
		}
		public void FocusOnSelectedNode()
        {
			NodeEditorWindow.current.Home();
		}

		public void FocusOnSelectedStep()
        {

			// Does nothing without selected GameObjects. Objects without a step are skipped, and
			// if none has one the node selection is left unchanged before Home is called.
			if (Selection.gameObjects.Length != 0)
			{
				List<XdeAsbStep> selectedSteps = new List<XdeAsbStep>();
				foreach (GameObject asbGameObject in Selection.gameObjects)
				{
					XdeAsbStep step = asbGameObject.GetComponent<XdeAsbStep>();
					if (step != null)
					{
						selectedSteps.Add(step);
					}
				}
				if (selectedSteps.Count > 0)
				{
					UnityEngine.Object[] objsList = new UnityEngine.Object[selectedSteps.Count];
					// The selection is replaced by the graph nodes of the selected steps.
					for (int i = 0; i < selectedSteps.Count; i++) { objsList[i] = selectedSteps[i].node; }
					Selection.objects = objsList;
				}

				NodeEditorWindow.current.Home();
			}
		}
    }
}
