using XNode;
using UnityEngine;
using UnityEditor;
using System;
using UnityEditorInternal;

namespace RalmeTor.Assembly.StepNodeGraph
{
    /// <summary>
    /// Graph node wrapping one XdeAsbStep. The step's dependency list is the source of truth; the
    /// "dependencies" input port and "step" output port mirror it.
    /// </summary>
    [CreateNodeMenu("Xde Asb Step")]
    [NodeWidth(300)]
    public class XdeAsbNodeStep : Node
    {
        // Legacy Support
        [HideInInspector]
        [Input]
        public XdeAsbStep dependencies;

        // Required for Legacy Xde Asb Steps, to have a reference to the step,
        // now that the step no longer references tthe node.
        [HideInInspector]
        [SerializeField]
        [Output]
        public XdeAsbStep step;

        // Reference to the step node by id.
        public Int32 stepId = -1;

        public bool foldoutEvent = false;

        // Updates the connections for this node.
        public void UpdateConnections()
        {
            // Update just the input dependencies, for now.
            // Equivalent outputs connections are updated when the dependeneices are set.
            NodePort a_input_port = GetPort("dependencies");
            // Only the input port is used here; dependency ports are looked up on the other nodes.
            NodePort a_step_port = GetPort("step");
            // Without a step there is no dependency list to mirror, so nodes with no step are left
            // unchanged.
            if (a_input_port != null && step)
            {
                // Retrieve a list of input values relevant to this input port.
                XdeAsbStep[] a_input_values = a_input_port.GetInputValues<XdeAsbStep>();

                // Add connections in the dependency list missing from the input port connection.
                // If our node dependecies aren't all connected in the scenegrah, we set that up
                // here in the node grah.  Note that this is probably also handled in the XNode library,
                // when remote nodes are made visible to this node, but we aren't sure of that yet, so
                // this code remains to cover that case.
                foreach (var i_dependency in step.dependencies)
                {
                    // Linear search per dependency, so the cost is dependencies times inputs;
                    // duplicate entries in the dependency list connect only once.
                    bool exists = false;

                    foreach (var i_input in a_input_values)
                        if (i_input == i_dependency)
                        {
                            exists = true;
                            break;
                        }

                    // i_dependency is null in Legacy Node Steps.
                    if (!exists && i_dependency && i_dependency.node)
                    {
                        // Assumes every step node is an XdeAsbNodeStep; a node of another type
                        // would throw an invalid cast here.
                        XdeAsbNodeStep a_step_node_dependency = (XdeAsbNodeStep)i_dependency.node;
                        NodePort a_dependency_port = a_step_node_dependency.GetPort("step");
                        // Links the dependency's "step" output to this input, so the graph shows
                        // the same edge the list holds.
                        if (a_dependency_port != null)
                            a_input_port.Connect(a_dependency_port);
                    }
                }
                // Remove connections no longer in the dependency list from the input port connection lists.
                foreach (var i_input in a_input_values)
                    if (i_input != null && !step.dependencies.Contains(i_input) && i_input.node != null)
                    {
                        // Inputs that have no node are skipped, so a stale value without a node
                        // stays connected.
                        XdeAsbNodeStep other_node = (XdeAsbNodeStep)i_input.node;
                        NodePort a_dependency_port = other_node.GetPort("step");
                        if (a_dependency_port != null)
                            a_input_port.Disconnect(a_dependency_port);
                    }
            }
        }

        /// Overload of OnCreateConnection, responsible for taking the step from the output and setting it
        /// as an input dependency of the input step.
        public override void OnCreateConnection(NodePort from, NodePort to)
        {
            // Get the steps for the xne from and to viewer graph nodes;
            XdeAsbNodeStep from_step_node;
            XdeAsbNodeStep to_step_node;
            // xNode can report the connection from either end. Normalise so the "from" node is
            // always the output (the dependency) and the "to" node is always the input (the
            // dependent).
            if (from.IsOutput)
            {
                from_step_node = from.node as XdeAsbNodeStep;
                to_step_node = to.node as XdeAsbNodeStep;
            }
            else
            {
                from_step_node = to.node as XdeAsbNodeStep;
                to_step_node = from.node as XdeAsbNodeStep;
            }

            // Add the connection if the step exists, and the dependency doesn't already exist.
            if (from_step_node && from_step_node.step && to_step_node && to_step_node.step && !to_step_node.step.dependencies.Contains(from_step_node.step))
                to_step_node.step.dependencies.Add(from_step_node.step);

        }

        [ContextMenu("Clear All Connections")]
        public void ClearAllConnections()
        {
            ClearConnections();
        }

        /// Overload of OnRemoveConnection, responible for updating the dependencies list of the to
        /// step node, to ensure that any dependency no longer connected is removed from that dependences list.
        public override void OnRemoveConnection(NodePort port)
        {
            // Only the input side owns a dependency list, so removals seen from the output port
            // are ignored.
            if (port.IsInput)
            {
                XdeAsbNodeStep to_step_node = port.node as XdeAsbNodeStep;

                if (to_step_node && to_step_node.step)
                {
                    // Retrieve a list of input values relevant to this input port.
                    XdeAsbStep[] inputValues = port.GetInputValues<XdeAsbStep>();

                    // Remove connections from to_input_step dependency list if not contained in the input values.
                    for (int i = to_step_node.step.dependencies.Count - 1; i >= 0; i--)
                    {
                        XdeAsbStep dependentStep = to_step_node.step.dependencies[i];
                        if (dependentStep == null || Array.IndexOf(inputValues, dependentStep) < 0)
                            to_step_node.step.dependencies.RemoveAt(i);
                    }
                }
            }
        }

        // When dragged, write the new node position to the step.
        public override void OnDragged()
        {
            // Keeps the stored position in sync so that UpdateNodes and OrganiseNodes read the
            // dragged location.
            if (step != null)
                step.nodePosition = position;
        }

        // Return the read step instead of the connected steps or null.
        public override object GetValue(NodePort port)
        {
            // Every port yields this node's step, whatever the port; that is how GetInputValues on
            // a connected input returns the dependency steps.
            return (step);
        }

        /// <summary>
        /// Reparents the step's GameObject under the scenario. Logical operators go under a shared
        /// child, which is created on first use.
        /// </summary>
        public void AddToScenario(XdeAsbScenario scenario)
        {
            Transform sceneTransform = scenario.transform;

            if (step as XdeAsbLogicalOperator)
            {
                sceneTransform = sceneTransform.Find(XdeAsbNodeGraph.logicalOperatorsParentName);
                if (sceneTransform == null)
                {
                    sceneTransform = new GameObject(XdeAsbNodeGraph.logicalOperatorsParentName).transform;
                    sceneTransform.SetParent(scenario.transform);
                }
            }

            // Check whether a component already exists on this step, so that we deal with the
            // session that this tool was created.  This was this check is temporary and can be
            // removed to allow for multi-step components.  To do this, change this if so
            // that any component in the list is another Step, and that this step is not the
            // first step in the list.

            if (step.GetComponents<XdeAsbStep>().Length > 1)
            {

                // We need to insert this current step into a new gameobject of the same name,
                // allowing us to add and keep as many steps as required on the same gameobject.
                // If it's new, we force the creation of a gameobject for it.
                GameObject a_existing_or_new_gameObject = new GameObject(step.name);
                // The new object sits under the same parent the single-step branch would use.
                a_existing_or_new_gameObject.transform.SetParent(sceneTransform);

                // This is a temporary work around the fact that 2 steps can't exist on the same
                // component.
                MoveStepComponent(step, a_existing_or_new_gameObject);
                step = a_existing_or_new_gameObject.GetComponent<XdeAsbStep>();
            }
            else
            {
                step.transform.SetParent(sceneTransform);
            }
        }
        /// <summary>
        /// Moves a step component to another GameObject by copying and pasting it, then points
        /// every scene dependency that referenced the old component to the copy, and finally
        /// destroys the original with undo.
        /// </summary>
        public void MoveStepComponent(XdeAsbStep original, GameObject destination)
        {
            ComponentUtility.CopyComponent(original);
            ComponentUtility.PasteComponentAsNew(destination);
            XdeAsbStep newStep = destination.GetComponent<XdeAsbStep>();
            // Replace old step references with new step.
            XdeAsbStep[] steps = UnityEngine.Object.FindObjectsByType<XdeAsbStep>(FindObjectsSortMode.None);
            for (int i = 0; i < steps.Length; i++)
            {
                // IndexOf replaces only the first occurrence, so a duplicated dependency entry
                // would keep a reference to the destroyed component.
                int found = steps[i].dependencies.IndexOf(original);
                if (found >= 0)
                    steps[i].dependencies[found] = newStep;
            }

            // Destroy the original last; the copy and the reference rewrite both need it alive.
            Undo.DestroyObjectImmediate(original);
        }
    }
}
