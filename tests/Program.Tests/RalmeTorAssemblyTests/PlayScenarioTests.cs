/*
 * Plays assembly scenarios in play mode against an in-process physics server, and each test starts
 * its server on a port of its own. Manager builds a new scene bound to that port and a
 * "[Scenario]" root that carries the scenario and the manager. Step hangs new steps under that
 * root. Placing adds a part at a start position and a keypoint at a target. Each test builds its
 * steps, enters play mode, and waits with PlayUntil for a step to become active. It then moves
 * parts, calls the manager or feeds a contact, and waits again for the expected completion state.
 */
using Program.Tests.RalmeTorTests;
using RalmeTor.Assembly;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorAssemblyTests
{
    // A scenario played in play mode on the in-process server (steps run only while the simulation is active).
    public class PlayScenarioTests : World
    {
        /// <summary>
        /// The scene is made before the root so that the scenario objects land in the scene bound
        /// to the port. The event is assigned here because the tests add listeners to it.
        /// </summary>
        static XdeAsbManager Manager(int port, out XdeAsbScenario scenario)
        {
            SimulationTests.NewScene(port);
            var root = new GameObject("[Scenario]");
            scenario = root.AddComponent<XdeAsbScenario>();
            var manager = root.AddComponent<XdeAsbManager>();
            manager.completedEvent = new UnityEvent();
            return manager;
        }

        /// <summary>
        /// The new step is parented under the scenario root, and the given steps are appended to
        /// its dependencies in the order passed.
        /// </summary>
        static T Step<T>(XdeAsbScenario scenario, string name, params XdeAsbStep[] dependencies) where T : XdeAsbStep
        {
            var step = new GameObject(name).AddComponent<T>();
            step.transform.SetParent(scenario.transform);
            step.dependencies.AddRange(dependencies);
            return step;
        }

        /// <summary>
        /// The step is named "Step " plus the name, and the keypoint is named "Target_" plus the
        /// name. The part and the keypoint stay at the scene root, not under the scenario. They sit
        /// at index 0 of their lists, which is where the tests read the part back.
        /// </summary>
        static XdeAsbPlacing Placing(XdeAsbScenario scenario, string name, Vector3 from, Vector3 to, params XdeAsbStep[] dependencies)
        {
            var placing = Step<XdeAsbPlacing>(scenario, "Step " + name, dependencies);
            var part = new GameObject(name).AddComponent<XdeAsbPart>();
            part.transform.position = from;
            var keypoint = new GameObject("Target_" + name).AddComponent<XdeAsbKeypoint>();
            keypoint.transform.position = to;
            placing.interestPoints.Add(part);
            placing.keypoints.Add(keypoint);
            return placing;
        }

        [Fact]
        public void PlacingCompletesWhenThePartReachesItsKeypoint()
        {
            // The using disposes the server when the test ends.
            using var server = PhysicsServer.Server.Start(5950, "xsm");
            var manager = Manager(5950, out var scenario);
            var placing = Placing(scenario, "Lid", new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            bool allDone = false;
            manager.completedEvent.AddListener(() => allDone = true);
            // The guide is added before play mode so that it already exists when the step
            // activates.
            var arrowGuide = scenario.gameObject.AddComponent<XdeAsbArrowIndication>();

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => placing.IsActive);
            // the shipped ArrowIndication, its renderer's material in the guide's colour
            Assert.Equal(XdeAsbVisualGuide.defaultVisualGuideColor.b, arrowGuide.arrow.GetComponentInChildren<Renderer>().sharedMaterial.color.b);
            // The part still stands at (1,0,0), about 1.41 from the keypoint, so five frames must
            // not complete the step.
            for (int i = 0; i < 5; i++) PlayLoop.Frame();
            Assert.False(placing.IsCompleted);
            var part = (XdeAsbPart)placing.interestPoints[0];
            // The part is moved to 0.02 from the keypoint. That is close enough to complete, and
            // the last assert shows it then snaps to exactly (0,1,0).
            part.transform.position = new Vector3(0.02f, 1, 0);
            // Waiting on the manager's completedEvent shows that completing the only step also
            // ends the scenario.
            SimulationTests.PlayUntil(() => allDone);

            Assert.True(placing.IsCompleted);
            Assert.True(scenario.IsCompleted);
            Assert.Equal(new Vector3(0, 1, 0), part.transform.position); // snapped onto the keypoint
        }

        [Fact]
        public void NextStepSolvesTheActiveStepAndPreviousStepUndoesIt()
        {
            using var server = PhysicsServer.Server.Start(5951, "xsm");
            var manager = Manager(5951, out var scenario);
            var first = Placing(scenario, "Base", new Vector3(1, 0, 0), Vector3.zero);
            // Because the second step depends on the first, only the first is active at start.
            var second = Placing(scenario, "Lid", new Vector3(2, 0, 0), Vector3.up, first);

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => first.IsActive);
            Assert.False(second.IsActive);
            // Solving the first step puts its part on the keypoint at the origin and completes it,
            // which lets the second step activate.
            manager.GoToNextStep();
            SimulationTests.PlayUntil(() => second.IsActive);
            Assert.True(first.IsCompleted);
            Assert.Equal(Vector3.zero, first.interestPoints[0].transform.position);

            // Undoing reverts the first step to not completed, deactivates the second, and returns
            // the part to its start at (1,0,0).
            manager.GoToPreviousStep();
            SimulationTests.PlayUntil(() => !first.IsCompleted && !second.IsActive);
            Assert.False(first.IsCompleted);
            Assert.False(second.IsActive);
            Assert.Equal(new Vector3(1, 0, 0), first.interestPoints[0].transform.position);
        }

        [Fact]
        public void TempoCompletesAfterItsDelayAndLogicalOperatorsFollowIt()
        {
            using var server = PhysicsServer.Server.Start(5952, "xsm");
            Manager(5952, out var scenario);
            var placing = Placing(scenario, "Lid", new Vector3(1, 0, 0), Vector3.zero);
            // The tempo has no dependencies, so it activates at start and completes 0.2 s later.
            // The part stays 1 from its keypoint, so the placing never completes.
            var tempo = Step<XdeAsbTempo>(scenario, "Wait");
            tempo.tempo = 0.2f;
            // Both operators depend on the same pair, the placing and the tempo, and differ only
            // in their test.
            var and = Step<XdeAsbLogicalOperator>(scenario, "And", placing, tempo);
            and.logicTest = XdeAsbLogicalOperator.LogicTest.AND;
            var or = Step<XdeAsbLogicalOperator>(scenario, "Or", placing, tempo);
            or.logicTest = XdeAsbLogicalOperator.LogicTest.OR;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => tempo.IsActive);
            // Time is taken in the frame the tempo is first seen active.
            float activated = Time.time;
            SimulationTests.PlayUntil(() => tempo.IsCompleted);
            // Completion is only seen at frame boundaries, so the elapsed time may overrun 0.2 s
            // by a frame. The range allows for that.
            Assert.InRange(Time.time - activated, 0.19f, 0.3f);
            // One more frame gives the operators time to see the tempo's completion.
            PlayLoop.Frame();
            // OR completes on the tempo alone, while AND still waits on the unfinished placing.
            Assert.True(or.IsCompleted);
            Assert.False(and.IsCompleted);
        }
    

        [Fact]
        public void PartOutsideTheAngleToleranceIsNotPlacedUntilTurned()
        {
            using var server = PhysicsServer.Server.Start(5954, "xsm");
            Manager(5954, out var scenario);
            // The part and the keypoint are both at the origin, so only the rotation decides the
            // placing.
            var placing = Placing(scenario, "Lid", Vector3.zero, Vector3.zero);
            var part = placing.interestPoints[0].transform;
            // A 90-degree turn about y keeps the step open. The 10-degree turn below completes it.
            part.rotation = Quaternion.Euler(0, 90, 0);

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => placing.IsActive);
            for (int i = 0; i < 5; i++) PlayLoop.Frame();
            Assert.False(placing.IsCompleted);
            part.rotation = Quaternion.Euler(0, 10, 0);
            SimulationTests.PlayUntil(() => placing.IsCompleted);
            Assert.True(placing.IsCompleted);
            // After completion the part has been rotated onto the keypoint's identity rotation.
            Assert.True(Quaternion.Angle(Quaternion.identity, part.rotation) < 0.01f); // aligned on the keypoint
        }

        // A dependency on a disabled step stands for that step's own dependencies.
        [Fact]
        public void DisabledDependencyDefersToItsOwnDependencies()
        {
            // No server and no play mode are used: dependencies are checked directly.
            var scenario = new GameObject("[Scenario]").AddComponent<XdeAsbScenario>();
            var first = Step<XdeAsbStep>(scenario, "First");
            var skipped = Step<XdeAsbStep>(scenario, "Skipped", first);
            // Disabling the middle step makes the last step's dependency resolve to the first
            // step.
            skipped.enabled = false;
            var last = Step<XdeAsbStep>(scenario, "Last", skipped);

            // The check is false while the first step is open and true once it is completed.
            Assert.False(last.CheckDependencies());
            first.Complete();
            Assert.True(last.CheckDependencies());
        }
    

        // A contact with a body not to touch sends the scenario back to the retry step (the parts here are no bodies, which
        // the server would report in contact: the contact is handed to the retry's handler as its monitor would).
        [Fact]
        public void ContactWithAForbiddenBodyGoesBackToTheRetryStep()
        {
            using var server = PhysicsServer.Server.Start(5955, "xsm");
            var manager = Manager(5955, out var scenario);
            var first = Placing(scenario, "Base", new Vector3(1, 0, 0), Vector3.zero);
            var second = Placing(scenario, "Lid", new Vector3(2, 0, 0), Vector3.up, first);
            // The wall gets a rigid body, a mesh collider and a fixed joint, and its body becomes
            // the one not to touch.
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.AddComponent<RalmeTor.Core.XdeRigidBody>();
            wall.AddComponent<RalmeTor.Core.XdeMeshCollider>();
            wall.AddComponent<RalmeTor.Core.XdeFixedJoint>();
            // The handler lives on the scenario root, sends the scenario back to the first step,
            // and watches the lid's part.
            var retry = scenario.gameObject.AddComponent<XdeAsbFailAndRetry>();
            retry.scenario = scenario;
            retry.retryStep = first;
            retry.manipulatedParts = new[] { (XdeAsbPart)second.interestPoints[0] };
            retry.doNotTouchBodies = new[] { wall.GetComponent<RalmeTor.Core.XdeRigidBody>() };
            retry.retry = new UnityEvent();
            int retries = 0;
            retry.retry.AddListener(() => retries++);

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => first.IsActive);
            // Moving the base part to 0.01 from its keypoint completes the first step, so the
            // second becomes active.
            first.interestPoints[0].transform.position = new Vector3(0.01f, 0, 0);
            SimulationTests.PlayUntil(() => second.IsActive);
            // The contact's body_j is what the handler matches against the forbidden bodies'
            // component ids.
            long wallId = retry.doNotTouchBodies[0].UnityComponent.ICComponent.getId(); // its client component's id, as the monitor gives it
            var contact = new xde_types.core.contact_bodypair { body_j = wallId };
            // A single point with gap 0 makes the pair a touching contact.
            contact.points.Add(new xde_types.core.contact_point { gap = 0 });
            retry.OnContact(contact);
            // The retry event fires once, and the first step is reopened with its part back at
            // (1,0,0).
            SimulationTests.PlayUntil(() => retries == 1 && !first.IsCompleted);

            Assert.Equal(1, retries);
            Assert.False(first.IsCompleted);
            Assert.Equal(new Vector3(1, 0, 0), first.interestPoints[0].transform.position);
        }
    }
}
