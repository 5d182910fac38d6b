/*
 * Drives component inspectors through the editor host. Each test sets up components, queues a
 * button press (and, for file buttons, the file dialog's answer in EditorHost.NextFilePath), then
 * draws the inspector so the matching button sees the press during that draw. Afterwards the test
 * checks the inspected component or the files it wrote under the World base class's Project
 * folder. The press must come before the draw: drawn in the other order, the inspector would lay
 * out its buttons with nothing pressed.
 */
using System.IO;
using RalmeTor.Control;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // The joint inspectors, the decision tree inspector (XdeEditor.Core) and the robot monitor exporter inspector (XdeEditor.Control): their buttons
    // act on the component they inspect (the human manager's inspector: RalmeTorHumanTests.HumanTests).
    public class InspectorTests : World
    {
        /// <summary>
        /// The same helper serves every target because DrawInspector takes any UnityEngine.Object;
        /// the press is queued first so it is pending when the target's inspector draws its
        /// buttons.
        /// </summary>
        static void Click(string label, Object target)
        {
            EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        /// <summary>
        /// Two objects, each with a body and a joint whose childBody starts empty; one click on the
        /// hinge's inspector fills both joints, each with the body on its own object, so the button
        /// reaches joints beyond the inspected one.
        /// </summary>
        [Fact]
        public void FillEmptyChildBodyFieldsGivesEveryJointWithoutChildItsOwnBody()
        {
            var arm = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var armBody = arm.AddComponent<XdeRigidBody>();
            var hinge = arm.AddComponent<XdeHingeJoint>();
            var hand = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var handBody = hand.AddComponent<XdeRigidBody>();
            var ball = hand.AddComponent<XdeBallJoint>();

            Click("Fill Empty Child Body Fields", hinge);

            Assert.Same(armBody, hinge.childBody);
            Assert.Same(handBody, ball.childBody);
        }

        // Two serial hinge controllers inspected together (as Unity's inspector shows a multi-selection), the primary on a
        // two-hinge joint, the other on a three-hinge one: unticking Activate Control At Start unticks it on both.
        [Fact]
        public void SerialHingeControllerInspectorSetsTheStartActivationOfEverySelectedController()
        {
            // Builds each controller as a user would: select a new object, add the joint by menu,
            // then add the controller by menu. The joint must exist before the controller is
            // added, since the controller picks it up when it is added.
            XdeSerialHingePDController Controller(string name, string joint)
            {
                Selection.activeGameObject = new GameObject(name);
                EditorHost.ExecuteMenuItem("Component/XDE/Joints/" + joint);
                EditorHost.ExecuteMenuItem("Component/XDE/Controllers/Xde Serial Hinge PD Controller"); // its Reset takes the joint
                return Selection.activeGameObject.GetComponent<XdeSerialHingePDController>();
            }
            var primary = Controller("two", "Xde Serial Hinge 2");
            var other = Controller("three", "Xde Serial Hinge 3");
            // Unity's multi-object editor draws targets[0], so primary is the controller shown
            // while other is only edited through the selection.
            Editor inspector = Editor.CreateEditor(new Object[] { primary, other });

            EditorHost.PressButton("Activate Control At Start");
            inspector.OnInspectorGUI();

            // Both false shows the edit reached the second target too, not just the one the
            // inspector draws.
            Assert.False(primary.IsWholeControlEnabled());
            Assert.False(other.IsWholeControlEnabled());
        }

        /// <summary>
        /// Samples are one variable value and a category index per row, separated by semicolons:
        /// values 0 to 2 fall in category 0 (low) and 8 to 10 in category 1 (high). The test
        /// expects input 7, which lies between the two groups, to be decided as 1.
        /// </summary>
        [Fact]
        public void DecisionTreeLearnsLoadedSamplesAndDecides()
        {
            var tree = new GameObject("tree").AddComponent<XdeDecisionTree>();
            tree.categories.AddCategory("low");
            tree.categories.AddCategory("high");
            File.WriteAllLines(Path.Combine(Project, "samples.csv"), new[] { "0;0", "1;0", "2;0", "8;1", "9;1", "10;1" });

            // The variable is added before loading, so each row's first column has a variable to
            // fill.
            Click("Add Variable", tree);
            // Set just before Load Samples so that button's file dialog answers with the samples
            // file.
            EditorHost.NextFilePath = Path.Combine(Project, "samples.csv");
            Click("Load Samples", tree);
            Click("Learn", tree);
            tree.tempInputs.Add(7);
            Click("Decide", tree);

            Assert.Equal(6, tree.samples.data.Count);
            Assert.Equal(1, tree.decision);
        }

        /// <summary>
        /// Round trip of one discrete variable with three classes through a file: save, clear,
        /// load, and the single variable comes back with name, kind and class count intact.
        /// </summary>
        [Fact]
        public void DecisionTreeSavesItsVariablesAndLoadsThemBack()
        {
            var tree = new GameObject("tree").AddComponent<XdeDecisionTree>();
            Click("Add Variable", tree);
            tree.variables.data[0].name = "reach";
            tree.variables.data[0].isContinuous = false;
            tree.variables.data[0].numClasses = 3;
            EditorHost.NextFilePath = Path.Combine(Project, "variables.csv");
            Click("Save Variables", tree);
            // Clearing first means the one variable found after loading can only have come from
            // the file.
            tree.variables.Clear();

            // Set again before the Load Variables dialog rather than relying on the earlier value
            // still being there.
            EditorHost.NextFilePath = Path.Combine(Project, "variables.csv");
            Click("Load Variables", tree);

            var variable = Assert.Single(tree.variables.data);
            Assert.Equal("reach", variable.name);
            Assert.False(variable.isContinuous);
            Assert.Equal(3, variable.numClasses);
        }

        /// <summary>
        /// The file is chosen through the exporter's Select File dialog. One Write Line in play
        /// mode then gives a header line starting with "time;" and one data line holding the first
        /// eigenvalue 0.5.
        /// </summary>
        [Fact]
        public void RobotMonitorExporterWritesALineOfTheMonitorToTheChosenFile()
        {
            var go = new GameObject("robot");
            var monitor = go.AddComponent<XdeControlRobotMonitor>();
            monitor.manipulatibilityEigenValues.AddRange(new[] { 0.5, 2.0 });
            var exporter = go.AddComponent<XdeControlRobotMonitorExporter>();
            exporter.monitor = monitor;
            string file = Path.Combine(Project, "monitor.csv");
            EditorHost.NextFilePath = file;
            Click("Select File", exporter);
            Assert.Equal(file, exporter.exportFile);

            // Entered before writing, so the line is written in play mode.
            PlayLoop.EnterPlayMode();
            Click("Write Line", exporter);

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("time;", lines[0]);
            Assert.Contains("0.5", lines[1]);
            // A single Write Line leaves IsExporting false, so writing one line does not switch
            // the exporter into its exporting state.
            Assert.False(exporter.IsExporting);
        }
    }
}
