using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;
using XNode;

namespace RalmeTor.Assembly.StepNodeGraph
{
    /// <summary>
    /// Editor graph that is rebuilt from the scene's steps. Nodes are matched to steps by
    /// reference, with the instance id as a fallback.
    /// </summary>
    public class XdeAsbNodeGraph : NodeGraph
    {
        public static string logicalOperatorsParentName = "Logical Operators";
        public bool showScenario = false;
        public bool showFullStepNames = false;

        [HideInInspector]
        public List<XdeAsbNodeStep> nodeStepsToAdd;

        [HideInInspector]
        public List<XdeAsbNodeStep> nodeStepsToRemove;

        public Int32 defaultScenario = -1;

        public void OnEnable()
        {
        }

        // Step through the read node graph and update the models.
        // If a xdeStep is missing in a node, is connect it to create one;
        // Add missing nodegraph nodes for any existing xdeSteps;
        // Remove nodegraph nodes for any missing xdeSteps.
        public void UpdateNodes()
        {
            // FindObjectsOfTypeAll also returns inactive objects and assets; the assets are left
            // out, so only steps of the open scenes get nodes.
            UnityEngine.Object[] steps = Resources.FindObjectsOfTypeAll(typeof(XdeAsbStep)).Where(s => !EditorUtility.IsPersistent(s)).ToArray();

            // Reconnect any serialized nodes lost connections to steps.
            foreach (Node i_node in nodes)
            {
                // The cast assumes every node is a step node; any other node type would make
                // step_node null and throw.
                XdeAsbNodeStep step_node = i_node as XdeAsbNodeStep;
                if (step_node.step == null)
                    foreach (XdeAsbStep step in steps)
                        if (step.GetInstanceID() == step_node.stepId)
                        {
                            step_node.step = step;
                            step.node = step_node;
                            step.nodePosition = step_node.position;
                        }
            }

            // Add missing nodes relating to the existing steps.
            nodeStepsToAdd = new List<XdeAsbNodeStep>();
            // Node types are resolved by name: "XdeAsbFoo" maps first to "XdeAsbNodeFoo", then to
            // "NodeXdeAsbFoo" in this namespace. A step with neither type gets no node.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(XdeAsbNodeStep));
            foreach (XdeAsbStep step in steps)
            {
                if (step != null)
                {
                    // First test if there is a step node currently referencing the step.
                    // If not, and if the ndoe for this step is missing, add it to a list for updating.
                    XdeAsbNodeStep stepNode = step.node as XdeAsbNodeStep;

                    // If the step node is not in the node graph insert it.
                    if (!stepNode || !nodes.Contains(stepNode))
                    {
                        string typeName = typeof(XdeAsbNodeStep).Namespace + "." + step.GetType().Name.Replace("XdeAsb", "XdeAsbNode");
                        Type type = assembly.GetType(typeName);
                        if (type == null)
                        {
                            typeName = typeof(XdeAsbNodeStep).Namespace + ".Node" + step.GetType().Name;
                            type = assembly.GetType(typeName);
                        }
                        if (type != null)
                        {
                            stepNode = CreateNode(type, step);
                            if (stepNode != null)
                                nodeStepsToAdd.Add(stepNode);
                        }
                    }
                    else
                    {
                        // Check whether the step is associated to the nonde, and whether it should be.
                        // Additionally test the node type is correct and that the step in the node matches the
                        // step we are checking already.
                        if (stepNode && stepNode.step != step)
                        {
                            // The step points at a node that belongs to another step, so a fresh
                            // node of the same type is created for this step.
                            stepNode = CreateNode(stepNode.GetType(), step);
                            if (stepNode != null)
                                nodeStepsToAdd.Add(stepNode);
                        }
                    }
                }
            }

            // Call update connections for all steps.
            // XdeAsbNodeStep.UpdateConnections() will creeate any missing connections from
            // via XdeAsbNodeStep dependencies.
            foreach (XdeAsbStep step in steps)
            {
                // Connections are updated only after all nodes exist, so every dependency has a
                // port to connect to.
                XdeAsbNodeStep nodeStepSceneObject = step.node as XdeAsbNodeStep;

                if (nodeStepSceneObject != null)
                {
                    nodeStepSceneObject.UpdateConnections();
                }
            }

            // Add steps to a delete list any nodes not having steps.
            nodeStepsToRemove = new List<XdeAsbNodeStep>();
            // Nodes whose step is gone, or whose step now points at another node, are collected
            // first and removed afterwards, because RemoveNode changes the nodes list.
            foreach (Node node in nodes)
            {
                XdeAsbNodeStep nodeStepNode = node as XdeAsbNodeStep;
                if (nodeStepNode.step == null)
                {
                    nodeStepsToRemove.Add(nodeStepNode);
                    continue;
                }
                // Remove models where the node is null or does not match.
                if (nodeStepNode != nodeStepNode.step.node)
                {
                    nodeStepsToRemove.Add(nodeStepNode);
                }
                else
                {
                    // The step's stored position wins over the node's serialized position.
                    nodeStepNode.position = nodeStepNode.step.nodePosition;
                }
            }

            for (int i = nodeStepsToRemove.Count - 1; i >= 0; i--)
                if (nodeStepsToRemove[i] != null)
                    RemoveNode(nodeStepsToRemove[i]);
        }

        /// <summary>
        /// The base AddNode(type) is overridden below to also create the scene step. A null result
        /// is returned as is.
        /// </summary>
        public override Node AddNode(Type type, Vector2 position)
        {
            Node node = AddNode(type);
            if (node == null)
                return null;
            (node as XdeAsbNodeStep).step.nodePosition = position;
            node.position = position;

            return node;
        }

        public override Node AddNode(Type type)
        {
            Transform sceneTransform = null;

            // defaultScenario indexes this list, whose order is not sorted, so the chosen scenario
            // can change between calls. An index past the end falls back to the first scenario.
            XdeAsbScenario[] scenarios = GameObject.FindObjectsByType<XdeAsbScenario>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            if (scenarios.Length > 0)
            {
                // Default to the first scenario.
                if (defaultScenario == -1 || defaultScenario >= scenarios.Length)
                {
                    defaultScenario = 0;
                }

                // If we have a valid scenario, add new steps to defaultScenario.
                sceneTransform = scenarios[defaultScenario].transform;
            }
            else
                sceneTransform = null;

            if (sceneTransform != null)
            {
                if (type == typeof(XdeAsbNodeLogicalOperator))
                {
                    Transform operatorsTransform = sceneTransform.Find(logicalOperatorsParentName);
                    if (operatorsTransform == null)
                    {
                        operatorsTransform = (new GameObject(logicalOperatorsParentName)).transform;
                        operatorsTransform.SetParent(sceneTransform);
                    }
                    sceneTransform = operatorsTransform;
                }
            }

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(XdeAsbStep));
            // Maps a node type to its step type by removing every "Node", e.g. XdeAsbNodePlacing
            // becomes XdeAsbPlacing.
            string typeName = typeof(XdeAsbStep).Namespace + "." + type.Name.Replace("Node", "");
            Type actualType = assembly.GetType(typeName);

            // If actualType is null, search other assemblies, in case this step was added in a game package.
            if (actualType == null)
            {
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    string name = a.GetName().Name;
                    // Editor assemblies are skipped because step components must live in runtime
                    // assemblies.
                    if (name.EndsWith(".Editor") || name.EndsWith("Editor") || name.Contains(".Editor."))
                        continue;
                    actualType = a.GetType(typeName);
                    if (actualType != null)
                        break;
                }
            }

            // If this Actualtype is still null, we can't creeate it, and leave.
            if (actualType == null)
            {
                return null;
            }

            GameObject gameObject = new GameObject();
            XdeAsbStep step = Undo.AddComponent(gameObject, actualType) as XdeAsbStep;

            if (step)
            {
                // For example "RalmeTor.Assembly.XdeAsbPlacing" becomes "Xde Asb Placing " and
                // then "Placing "; the trailing space is kept.
                string name = InsertSpaceBeforeUpperCase(step.GetType().ToString());
                if (name.Contains("Xde Asb "))
                    name = name.Remove(0, 8);
                gameObject.name = name;
                if (sceneTransform)
                {
                    gameObject.transform.parent = sceneTransform;
                }
                return CreateNode(type, step);
            }

            return null;
        }

        public static string InsertSpaceBeforeUpperCase(string str)
        {
            // Strip the namespace.
            string[] parts = str.Split('.');
            str = parts[parts.Length - 1];

            string t = "";
            // The lookbehind stops a split before the first character, so "XdeAsb" gives "Xde" and
            // "Asb".
            string[] items = Regex.Split(str, "(?<!^)(?=[A-Z])");
            foreach (string item in items)
                t += item + " ";

            return t;
        }

        /// <summary>
        /// The scene step is destroyed only if it still points back at this node; otherwise it is
        /// shared or stale.
        /// </summary>
        public override void RemoveNode(Node node)
        {
            XdeAsbNodeStep stepGraphNode = node as XdeAsbNodeStep;
            if (stepGraphNode && stepGraphNode.step && stepGraphNode.step.gameObject && stepGraphNode.step.node == stepGraphNode)
            {
                // In edit mode the destroy is recorded for undo, and the GameObject is removed
                // once no MonoBehaviour is left on it. In play mode Destroy is deferred, so the
                // whole object goes when the step is its only script.
                if (!Application.isPlaying)
                {
                    Transform t = stepGraphNode.step.transform;
                    Undo.DestroyObjectImmediate(stepGraphNode.step);
                    if (t.GetComponents<MonoBehaviour>().Length == 0)
                        Undo.DestroyObjectImmediate(t.gameObject);
                }
                else
                {
                    if (stepGraphNode.step.GetComponents<MonoBehaviour>().Length == 1)
                    {
                        UnityEngine.Object.Destroy(stepGraphNode.step.gameObject);
                    }
                    else
                    {
                        UnityEngine.Object.Destroy(stepGraphNode.step);
                    }
                }
            }
            base.RemoveNode(node);
        }

        public override Node CopyNode(Node original)
        {
            XdeAsbNodeStep originalNode = original as XdeAsbNodeStep;
            if (originalNode)
            {
                // The copy is placed next to the original step in the hierarchy. Its dependencies
                // are copied too, so UpdateConnections can draw the same inputs.
                XdeAsbStep stepCopy = UnityEngine.Object.Instantiate(originalNode.step, originalNode.step.transform.parent);

                XdeAsbNodeStep node = CreateNode(original.GetType(), stepCopy);
                // Offset by 50 so the copy does not hide the original.
                node.position = node.position + new Vector2(50, 50);
                node.UpdateConnections();
                return node;
            }
            return (null);
        }

        // Create a step node of the given type.
        public XdeAsbNodeStep CreateNode(Type nodeType, XdeAsbStep step)
        {
            if (nodeType != null)
            {
                XdeAsbNodeStep stepGraphNode = (XdeAsbNodeStep)base.AddNode(nodeType);
                if (stepGraphNode != null)
                {
                    // When loading, the graph window is empty, in which case we must skip the following code.
                    if (nodes.Count > 1)
                    {
                        int width = 320;
                        float min = nodes.Min(node => node.position.x);
                        stepGraphNode.position = new Vector2(min - width, 0);
                    }

                    stepGraphNode.name = step.name;
                    stepGraphNode.step = step;
                    // The instance id lets UpdateNodes relink a node whose step reference was
                    // lost.
                    stepGraphNode.stepId = step.GetInstanceID();

                    // Create the back reference from step to node.
                    step.node = stepGraphNode;
                }
                return stepGraphNode;
            }
            return null;
        }

        public void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
            Clear();
        }

        public void FoldoutNodes(bool foldout)
        {
            foreach (Node n in nodes)
            {
                XdeAsbNodeStep stepNode = n as XdeAsbNodeStep;
                if (stepNode.step != null)
                {
                    stepNode.step.foldoutNode = foldout;
                    // Collapsing also collapses the event foldout. Expanding leaves it as it was.
                    if (!foldout)
                        stepNode.foldoutEvent = foldout;
                }
            }
        }

        /// <summary>
        /// Lays out the graph in columns: each dependent is 320 right of its first dependency, and
        /// siblings are stacked 280 apart. Root chains are stacked vertically, with each root given
        /// its widest sibling count times 280.
        /// </summary>
        public void OrganiseNodes()
        {
            int width = 320;
            int height = 280;
            int heightTotal = 0;

            int index = 0;
            Dictionary<XdeAsbStep, int> rootSteps = new Dictionary<XdeAsbStep, int>();

            //position all the base nodes first
            foreach (Node n in nodes)
            {
                XdeAsbNodeStep stepNode = n as XdeAsbNodeStep;
                if (stepNode.step != null)
                {
                    if (stepNode.step.dependencies.Count == 0)
                    {
                        if (!rootSteps.ContainsKey(stepNode.step))
                            rootSteps.Add(stepNode.step, 1);
                    }
                    else
                    {
                        // Only the first dependency decides where the node is placed.
                        XdeAsbStep dependant = stepNode.step.dependencies[0];

                        int siblingOffset = 0;
                        int dependantsCount = 1;

                        if (dependant != null)
                        {
                            int listIndex = 0;

                            foreach (Node sibling in nodes)
                            {
                                if (sibling != n)
                                {
                                    XdeAsbNodeStep siblingStepNode = sibling as XdeAsbNodeStep;
                                    // Assumes every other node has a step; a node with a null step
                                    // throws here.
                                    if (siblingStepNode.step.dependencies.Contains(dependant))
                                    {
                                        // index counts nodes before n, so siblings earlier in the
                                        // list push n down one row each.
                                        if (index > listIndex)
                                            siblingOffset++;
                                        dependantsCount++;
                                    }
                                }
                                listIndex++;
                            }

                            XdeAsbStep rootDependency = GetRootDependency(stepNode.step, new List<XdeAsbStep>(), out int rootDependencyDepth);
                            if (rootSteps.TryGetValue(rootDependency, out int siblings))
                            {
                                if (siblings < dependantsCount)
                                {
                                    rootSteps.Remove(rootDependency);
                                    rootSteps.Add(rootDependency, dependantsCount);
                                }
                            }
                            else
                                rootSteps.Add(rootDependency, dependantsCount);

                            // Uses the dependency's current position, so the result depends on
                            // node order; a dependency laid out later in this loop moves after its
                            // dependents have been placed.
                            stepNode.step.nodePosition = stepNode.position = new Vector2(dependant.nodePosition.x + width, dependant.nodePosition.y + siblingOffset * height);
                        }
                    }
                }
                index++;
            }

            foreach (KeyValuePair<XdeAsbStep, int> root in rootSteps)
            {
                // Roots take x = 0. For example, roots with 1 and 3 rows give y = 0 and y = 280.
                root.Key.nodePosition = new Vector2(0, heightTotal);
                XdeAsbNodeStep n = root.Key.node as XdeAsbNodeStep;
                if (n)
                    n.position = root.Key.nodePosition;

                heightTotal += root.Value * height;
            }
        }

        /// <summary>
        /// Returns the deepest root reachable through the dependencies; on equal depth the later
        /// one wins. history stops cycles, and because it is shared, a diamond-shaped graph visits
        /// each step once.
        /// </summary>
        private XdeAsbStep GetRootDependency(XdeAsbStep step, List<XdeAsbStep> history, out int depth)
        {
            if (step.dependencies.Count == 0)
            {
                depth = 0;
                return step;
            }

            depth = 1;

            int maxDepth = 0;
            XdeAsbStep rootStep = null;

            history.Add(step);
            foreach (XdeAsbStep dependant in step.dependencies)
            {
                if (!history.Contains(dependant))
                {
                    XdeAsbStep newStep = GetRootDependency(dependant, history, out int newDepth);
                    if (newDepth >= maxDepth && newStep != null)
                    {
                        maxDepth = newDepth; // Update the deepest direct dependency level
                        rootStep = newStep;
                    }
                }
            }

            depth += maxDepth;
            // Null when every dependency was already in history; the caller then uses null as a
            // dictionary key.
            return rootStep;
        }
    }
}
