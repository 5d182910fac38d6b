/*
 * Checks the step node graph window, which is opened through the XdeAsbManager inspector button
 * and built from the scene's steps. Each step gets a node. A dependency appears as a connection
 * from the depended-on node's "step" port into the dependent node's "dependencies" port. Editing
 * those ports writes back to the step's dependencies list.
 */
using RalmeTor.Assembly;
using RalmeTor.Assembly.StepNodeGraph;
using UnityEditor.Host;
using UnityEngine;
using XNode;
using Xunit;

namespace Program.Tests.RalmeTorAssemblyTests
{
    // The scenario graph window, opened from the XdeAsbManager inspector, rebuilt from the scene's steps.
    public class ScenarioGraphTests : World
    {
        /// <summary>
        /// These steps carry no part or keypoint, since the graph only needs the steps.
        /// </summary>
        static XdeAsbPlacing Step(GameObject scenario, string name)
        {
            var step = new GameObject(name).AddComponent<XdeAsbPlacing>();
            step.transform.SetParent(scenario.transform);
            return step;
        }

        [Fact]
        public void GraphMirrorsDependenciesAndEditsThem()
        {
            var scenario = new GameObject("[Scenario]");
            scenario.AddComponent<XdeAsbScenario>();
            scenario.AddComponent<XdeAsbManager>();
            var first = Step(scenario, "Step base");
            var second = Step(scenario, "Step lid");
            second.dependencies.Add(first);

            // The button press is set up before the inspector is drawn, and the draw is where it
            // takes effect.
            EditorHost.PressButton("Show Step Node Graph Editor");
            EditorHost.DrawInspector(scenario);
            var window = (XdeAsbNodeEditorWindow)EditorHost.OpenWindow(typeof(XdeAsbNodeEditorWindow));

            // Opening the window gives each step its node through the step's node field.
            var firstNode = Assert.IsAssignableFrom<XdeAsbNodeStep>(first.node);
            var secondNode = Assert.IsAssignableFrom<XdeAsbNodeStep>(second.node);
            Assert.Contains(firstNode, window.graph.nodes);
            NodePort dependencies = secondNode.GetPort("dependencies");
            NodePort output = firstNode.GetPort("step");
            Assert.Contains(output, dependencies.GetConnections());

            // Disconnecting empties the list. Reconnecting restores exactly the single first step.
            dependencies.Disconnect(output);
            Assert.Empty(second.dependencies);
            output.Connect(secondNode.GetPort("dependencies"));
            Assert.Equal(new XdeAsbStep[] { first }, second.dependencies);
        }
    }
}
