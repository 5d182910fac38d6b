using System.Collections.Generic;
using Program.Tests.RalmeTorTests;
using RalmeTor.Assembly;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorAssemblyTests
{
    // A robot move step drives its PD-coupled actuator through its keypoints; the server places the arm at the coupling's reference.
    public class RobotProgramTests : World
    {
        static XdeAsbRobotKeypoint Keypoint(string name, Vector3 position)
        {
            var keypoint = new GameObject(name).AddComponent<XdeAsbRobotKeypoint>();
            keypoint.transform.position = position;
            keypoint.linearSpeed = 1f;
            return keypoint;
        }

        // A scene on the server at that port, and a scenario's robot move step driving the arm through its coupling.
        static XdeAsbRobotMove RobotMove(int port, out GameObject arm)
        {
            SimulationTests.NewScene(port);
            var actuator = new GameObject("Actuator_Arm");
            var coupling = actuator.AddComponent<XdeCartesianPDcoupling>();
            arm = GameObject.CreatePrimitive(PrimitiveType.Cube);
            arm.name = "Arm";
            coupling.targetRigidBody = arm.AddComponent<XdeRigidBody>();
            coupling.H_ref = actuator.transform;
            var scenario = new GameObject("[Scenario]").AddComponent<XdeAsbScenario>();
            scenario.gameObject.AddComponent<XdeAsbManager>().completedEvent = new UnityEngine.Events.UnityEvent();
            var move = new GameObject("Step Arm").AddComponent<XdeAsbRobotMove>();
            move.transform.SetParent(scenario.transform);
            move.robotCoupling = coupling;
            return move;
        }

        [Fact]
        public void RobotMoveGoesThroughItsKeypointsInOrder()
        {
            using var server = PhysicsServer.Server.Start(5953, "xsm");
            var move = RobotMove(5953, out var arm);
            move.keypoints = new List<XdeAsbRobotKeypoint> { Keypoint("Above", new Vector3(0, 0.2f, 0)), Keypoint("Over", new Vector3(0.2f, 0.2f, 0)) };
            var reached = new List<string>();
            move.keypointReached = new XdeAsbRobotMove.RobotKeypointEvent();
            move.keypointReached.AddListener(k => reached.Add(k.name));

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => move.IsCompleted);

            Assert.True(move.IsCompleted);
            Assert.Equal(new[] { "Above", "Over" }, reached);
            Assert.True(Vector3.Distance(arm.transform.position, new Vector3(0.2f, 0.2f, 0)) < 0.05f);
        }

        // A keypoint whose main axis is Right, turned over about its forward axis, with the right axis symmetric: the
        // arm reaches it once in place, its right axis reversed and its forward axis along the keypoint's, without turning over.
        [Fact]
        public void RobotMoveReachesARightAxisKeypointByTheRightAndForwardAxes()
        {
            using var server = PhysicsServer.Server.Start(5954, "xsm");
            var move = RobotMove(5954, out var arm);
            var keypoint = Keypoint("Over", new Vector3(0, 0.05f, 0));
            keypoint.transform.rotation = Quaternion.Euler(0, 0, 180);
            keypoint.mainAxis = XdeAsbKeypoint.MainAxis.Right;
            keypoint.symmetryToleranceAxis1 = true;
            move.keypoints = new List<XdeAsbRobotKeypoint> { keypoint };

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => move.IsCompleted);

            Assert.True(move.IsCompleted);
            Assert.True(Quaternion.Angle(arm.transform.rotation, keypoint.transform.rotation) > 90f);
        }
    }
}
