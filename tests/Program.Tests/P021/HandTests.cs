using System.Linq;
using Program.Tests.P027;
using RalmeTor.Core;
using RalmeTor.Hand;
using RalmeTor.Hand.Device;
using UnityEngine;
using UnityEngine.Host;
using xde_types;
using Xunit;

namespace Program.Tests.P021
{
    // K4: the Leap manager (HandInstaller's ticker) moves the nodes LeapMotionTransforms made to the joints of the frame the server publishes.
    public class HandTests : World
    {
        static LeapMotionTransform[] LeapScene(int port)
        {
            var scene = SimulationTests.NewScene(port);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<HandInstaller>()).ToArray();
            var nodes = new GameObject("leap").AddComponent<LeapMotionTransforms>();
            nodes.GenerateLeapMotionNodes();
            return nodes.GetComponentsInChildren<LeapMotionTransform>();
        }

        [Fact]
        public void TrackedJointsFollowTheLeapFrameMirroredInZ()
        {
            using var server = PhysicsServer.Server.Start(5961, "xsm");
            var nodes = LeapScene(5961);
            Assert.Equal(46, nodes.Length);
            var rightWrist = nodes.Single(n => n.handSide == leap_hands.RIGHT && n.boneId == leap_bones.WRIST);
            var leftWrist = nodes.Single(n => n.handSide == leap_hands.LEFT && n.boneId == leap_bones.WRIST);
            server.Scene.SetLeapHand(0, false, 0.9f, new[] { 0.1, 0.2, 0.3 });
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => rightWrist.quality);
            Assert.True(rightWrist.quality);
            Assert.Equal(new Vector3(0.1f, 0.2f, -0.3f), rightWrist.transform.localPosition);
            Assert.False(leftWrist.quality);
        }

        [Fact]
        public void ALowConfidenceHandLeavesTheJointWhereItWas()
        {
            using var server = PhysicsServer.Server.Start(5962, "xsm");
            var nodes = LeapScene(5962);
            var leftWrist = nodes.Single(n => n.handSide == leap_hands.LEFT && n.boneId == leap_bones.WRIST);
            server.Scene.SetLeapHand(0, true, 0.9f, new[] { 0.1, 0.2, 0.3 });
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => leftWrist.quality);
            server.Scene.SetLeapHand(0, true, 0.4f, new double[] { 1, 1, 1 });
            SimulationTests.PlayUntil(() => !leftWrist.quality);
            Assert.False(leftWrist.quality);
            Assert.Equal(new Vector3(0.1f, 0.2f, -0.3f), leftWrist.transform.localPosition);
        }
    }
}
