using System.Linq;
using Program.Tests.RalmeTorTests;
using RalmeTor.Assembly;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorAssemblyTests
{
    // A velocity-based manipulator that follows the scenario: it targets a free part of the active placing, and the
    // next or previous one on demand; the part it targets lists it among its manipulators.
    public class XdeAsbManipulatorTargetAccordingScenarioTests : World
    {
        // Next target selected twice before the first change is done: the manipulator ends on the third part, and
        // only that part lists it.
        [Fact]
        public void NextTargetTwiceQuicklyLeavesTheManipulatorListedOnlyByItsTarget()
        {
            using var server = PhysicsServer.Server.Start(5955, "xsm");
            SimulationTests.NewScene(5955);
            var scenario = new GameObject("[Scenario]").AddComponent<XdeAsbScenario>();
            scenario.gameObject.AddComponent<XdeAsbManager>().completedEvent = new UnityEvent();
            var placing = new GameObject("Step Parts").AddComponent<XdeAsbPlacing>();
            placing.transform.SetParent(scenario.transform);
            var parts = new[] { "A", "B", "C" }.Select((name, i) =>
            {
                var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cube.name = name;
                cube.transform.position = new Vector3(2 * i, 0, 0);
                cube.AddComponent<XdeRigidBody>();
                var part = cube.AddComponent<XdeAsbPart>();
                placing.interestPoints.Add(part);
                placing.keypoints.Add(new GameObject("Target_" + name).AddComponent<XdeAsbKeypoint>());
                placing.keypoints[i].transform.position = new Vector3(2 * i, 5, 0);
                return part;
            }).ToArray();
            var hand = new GameObject("Hand");
            var manipulator = hand.AddComponent<XdeVelocityBasedManipulator>();
            manipulator.device = hand.AddComponent<XdeSpaceMouse>();
            var follower = hand.AddComponent<XdeAsbManipulatorTargetAccordingScenario>();
            follower.manipulator = manipulator;
            follower.Scenario = scenario;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => parts[0].manipulators.Contains(manipulator));
            Assert.Contains(manipulator, parts[0].manipulators);
            follower.ManipulateNextTarget();
            follower.ManipulateNextTarget();
            SimulationTests.PlayUntil(() => parts[2].manipulators.Contains(manipulator) && manipulator.TargetRigidBody == parts[2].RigidBody);
            for (int i = 0; i < 10; i++) PlayLoop.Frame();

            Assert.Equal(parts[2].RigidBody, manipulator.TargetRigidBody);
            Assert.Equal(new[] { false, false, true }, parts.Select(p => p.manipulators.Contains(manipulator)));
        }
    }
}
