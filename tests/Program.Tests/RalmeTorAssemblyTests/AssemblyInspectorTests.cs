/*
 * Tests that drive the assembly components' inspector buttons. Each test builds a small scene,
 * sets the fields a button needs, presses the button through Press and then checks the scene.
 * Press selects the component's object, registers the press with EditorHost and then draws that
 * component's inspector. Each test's assertions come after that draw. The creator tests use the
 * shared Creator helper, and the play-mode test uses the host's play loop.
 */
using RalmeTor.Assembly;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.RalmeTorAssemblyTests
{
    // XdeEditor.Assembly's assembly inspectors: the buttons of the joint-and-step creator, scenario, task list, gripper, placing, operator
    // and part inspectors do their work.
    public class AssemblyInspectorTests : World
    {
        /// <summary>
        /// Builds a cube named "Lid" at the given position, selects it and returns the creator
        /// added to it. The "Lid" name is what the step and keypoint names checked later are built
        /// from: "Assemble Lid" and "Assembled Lid".
        /// </summary>
        static XdeAsbJointAndStepCreator Creator(Vector3 position)
        {
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = "Lid";
            part.transform.position = position;
            Selection.activeGameObject = part;
            return part.AddComponent<XdeAsbJointAndStepCreator>();
        }

        /// <summary>
        /// Every button test goes through this helper, so the selection always matches the
        /// inspected component when the press is registered.
        /// </summary>
        static void Press(Component target, string label)
        {
            Selection.activeGameObject = target.gameObject; // the inspector shows the selection
            EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        [Fact]
        public void JointAndStepCreatorMakesPartKeypointAndPlacingStep()
        {
            var scenario = new GameObject("[Scenario]").AddComponent<XdeAsbScenario>();
            var creator = Creator(new Vector3(0, 1, 0));
            // The scenario is assigned before any press because the created step is looked up
            // under scenario.transform below.
            creator.scenario = scenario;

            Press(creator, "Create assembly part");
            Assert.NotNull(creator.GetComponent<XdeRigidBody>());
            Assert.NotNull(creator.GetComponent<XdeAsbPart>());
            // The assembled position is saved at (0, 1, 0), and the part is then moved to (2, 0,
            // 0) before the joints and steps are created. The keypoint still lands at (0, 1, 0),
            // so it follows the saved pose, not the current one.
            Press(creator, "Save current position as assembled position");
            creator.transform.position = new Vector3(2, 0, 0);
            Press(creator, "Create Joints and Steps");

            var step = scenario.transform.Find("Assemble Lid").GetComponent<XdeAsbPlacing>();
            // The step's interest points must be exactly one entry, the part on the creator's
            // object.
            Assert.Equal(new XdeAsbInterestPoint[] { creator.GetComponent<XdeAsbPart>() }, step.interestPoints);
            Assert.Equal("Assembled Lid", step.keypoints[0].name);
            Assert.Equal(new Vector3(0, 1, 0), step.keypoints[0].transform.position);
        }

        [Fact]
        public void StoragePositionIsSavedAndRestored()
        {
            var creator = Creator(new Vector3(3, 0, 1));
            Press(creator, "Save current position as storage position");
            // The saved flag is checked before the part moves. This shows that the save button
            // alone sets it.
            Assert.True(creator.IsStoragePositionSaved);
            creator.transform.position = Vector3.zero;
            // The part is moved to the origin first. It is only back at (3, 0, 1) after this press
            // if the saved storage position was restored.
            Press(creator, "Move to ");
            Assert.Equal(new Vector3(3, 0, 1), creator.transform.position);
        }

        [Fact]
        public void ScenarioVisualGuideButtonAddsItsComponentOnceAndIsThenHidden()
        {
            var scenario = new GameObject("[Scenario]").AddComponent<XdeAsbScenario>();
            Press(scenario, "Show guiding lines");
            Assert.NotNull(scenario.GetComponent<XdeAsbGuidingLine>());
            // The inspector is redrawn after the press. That redraw must no longer show the
            // guiding-lines button, because the component now exists, while the task-list button
            // is still drawn.
            EditorHost.DrawInspector(scenario);
            Assert.DoesNotContain("[Show guiding lines]", EditorHost.Drawn);
            Assert.Contains("[Show task list]", EditorHost.Drawn);
        }

        [Fact]
        public void TaskListPlusAddsACustomStepTypeRowAndMinusRemovesIt()
        {
            var list = new GameObject("[Scenario]").AddComponent<XdeAsbTaskList>();
            list.displayedTypes = new System.Collections.Generic.List<string>(); // the serializer gives the list empty
            list.foldoutDisplayedTypes = true;
            Press(list, "+");
            // "+" appends one row holding an empty string, and "-" then removes it, leaving the
            // list empty again.
            Assert.Equal(new[] { "" }, list.displayedTypes);
            Press(list, "-");
            Assert.Empty(list.displayedTypes);
        }

        [Fact]
        public void RobotGripperSetUpGivesTheGraspManipulatorEachControlledJointsBodyOnce()
        {
            var gripper = new GameObject("Gripper").AddComponent<XdeAsbRobotGripper>();
            gripper.graspManipulator = new GameObject("Grasp").AddComponent<XdeGraspManipulator>();
            var finger = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var body = finger.AddComponent<XdeRigidBody>();
            var controller = finger.AddComponent<XdeUnitJointPDController>();
            controller.targetJoint = finger.AddComponent<XdeHingeJoint>();
            gripper.jointControllers.Add(new XdeAsbRobotGripper.JointController { controller = controller });
            gripper.jointControllers.Add(new XdeAsbRobotGripper.JointController()); // no controller: skipped

            Press(gripper, "Set up the Grasp Manipulator");
            // The setup button is pressed twice. graspBodies must still hold the finger's body
            // just once, and the entry with no controller adds nothing.
            Press(gripper, "Set up the Grasp Manipulator");
            Assert.Equal(new[] { body }, gripper.graspManipulator.graspBodies);
        }

        [Fact]
        public void PlacingAddsACustomGuidingLineOriginOnEachPartAtItsPose()
        {
            var placing = new GameObject("Step Lid").AddComponent<XdeAsbPlacing>();
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeAsbPart>();
            part.transform.position = new Vector3(1, 2, 3);
            placing.interestPoints.Add(part);
            placing.showOptions = true;
            Press(placing, "Add custom guiding line origins");
            // The origin is found as a child named "GuidingLineOrigin" of the part. It sits at the
            // part's position (1, 2, 3) and becomes the selection after the press.
            var origin = part.transform.Find("GuidingLineOrigin");
            Assert.Equal(new Vector3(1, 2, 3), origin.position);
            Assert.Same(origin.gameObject, Selection.activeGameObject);
        }

        [Fact]
        public void OperatorHandsCreatesAManipulatorOnEachHandDrivenByItsDeviceAndRemovesThem()
        {
            var operatorHands = new GameObject("Operator").AddComponent<XdeAsbOperatorHands>();
            operatorHands.useFingers = false;
            operatorHands.firstEnable = false;
            var tracker = new GameObject("Tracker").AddComponent<RalmeTor.Core.Device.ArtTransform>();
            operatorHands.humanRightHand = new GameObject("RightHand").transform;
            // Only the right hand sits under the tracker. Its manipulator's device is expected to
            // be that tracker, while the left hand still gets a manipulator.
            operatorHands.humanRightHand.SetParent(tracker.transform);
            operatorHands.humanLeftHand = new GameObject("LeftHand").transform;

            Press(operatorHands, "Create Position Based Manipulator");
            var right = operatorHands.humanRightHand.GetComponent<XdePositionBasedManipulator>();
            Assert.Same(tracker, right.device);
            Assert.NotNull(operatorHands.humanLeftHand.GetComponent<XdePositionBasedManipulator>());

            Press(operatorHands, "Remove Position Based Manipulator");
            // Unity's overloaded == reports a destroyed component as null, so this checks that the
            // removal button destroyed the right hand's manipulator.
            Assert.True(right == null);
            Assert.False(operatorHands.AreManipulatorsCreated());
        }

        [Fact]
        public void OperatorGraspManipulatorFindsThePalmBesideEachHandsMainGraspBody()
        {
            // Builds a hand object with "palm" and "finger" children, plus a separate grasp
            // manipulator whose main grasp body is the finger. The palm to be found is therefore a
            // sibling of that body.
            XdeGraspManipulator Hand(string name)
            {
                var hand = new GameObject(name);
                new GameObject("palm").transform.SetParent(hand.transform);
                var finger = new GameObject("finger");
                finger.transform.SetParent(hand.transform);
                var grasp = new GameObject(name + "Grasp").AddComponent<XdeGraspManipulator>();
                grasp.mainGraspBody = finger.AddComponent<XdeRigidBody>();
                return grasp;
            }
            var operatorManipulator = new GameObject("Operator").AddComponent<XdeAsbOperatorGraspManipulator>();
            operatorManipulator.manipulatorLeft = Hand("Left");
            operatorManipulator.manipulatorRight = Hand("Right");
            operatorManipulator.pullToDisassemble = true;

            Press(operatorManipulator, "Try to find physical and tracked palms automatically");
            // Each side's physical body must be the exact palm transform under the matching hand,
            // found by name.
            Assert.Same(GameObject.Find("Left").transform.Find("palm"), operatorManipulator.physicBodyLeft);
            Assert.Same(GameObject.Find("Right").transform.Find("palm"), operatorManipulator.physicBodyRight);
        }

        [Fact]
        public void LeapMotionGraspingHidesTheMeshesOfItsNodes()
        {
            var grasping = new GameObject("Leap").AddComponent<XdeAsbLeapMotionHandGrasping>();
            var node = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            node.transform.SetParent(grasping.transform);
            Press(grasping, "Disable mesh renderers of leap motion nodes");
            // The check is the node's own active flag, which the button turns off.
            Assert.False(node.activeSelf);
        }

        [Fact]
        public void PartResetInPlayModePutsThePartBackWhereItStartedAndUnplacesIt()
        {
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeAsbPart>();
            part.transform.position = new Vector3(1, 0, 0);
            UnityEngine.Host.PlayLoop.EnterPlayMode();
            // One frame runs in play mode while the part is at (1, 0, 0), before it is moved to
            // (5, 5, 5) and marked placed. The reset is expected to return it to (1, 0, 0).
            UnityEngine.Host.PlayLoop.Frame();
            part.transform.position = new Vector3(5, 5, 5);
            part.isPlaced = true;

            Press(part, "Reset to Initial Position");
            // The loop is pumped after the press, and only then are the position and the placed
            // flag checked.
            UnityEngine.Host.PlayLoop.Pump();
            Assert.Equal(new Vector3(1, 0, 0), part.transform.position);
            Assert.False(part.isPlaced);
        }
    }
}
