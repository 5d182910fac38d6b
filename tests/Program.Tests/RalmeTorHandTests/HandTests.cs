/*
 * Checks the hand-tracking path from the hand frames the physics server publishes to Unity
 * transforms. LeapScene builds a scene, appends HandInstaller to its scene context and generates
 * the LeapMotionTransform nodes. The first two tests set the server's hand and watch one palm
 * node's quality flag and local position, with the server's z negated. The third wires an
 * XdeHandTracker to an XdeLeapSkeletonDevice and an XdeLeapSmartAttach, and checks that a palm
 * body follows the hand in world space.
 */
using System.Linq;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Hand;
using RalmeTor.Hand.Device;
using UnityEngine;
using UnityEngine.Host;
using xde_types;
using Xunit;

namespace Program.Tests.RalmeTorHandTests
{
    // The Leap manager (HandInstaller's ticker) moves the nodes LeapMotionTransforms made to the joints of the frame the server publishes;
    // a Leap smart attach attaches its hand tracker, whose Leap skeleton device gives the tracked hand's bones.
    public class HandTests : World
    {
        /// <summary>
        /// Append then ToArray keeps the scene's existing installers and adds HandInstaller last.
        /// The nodes must be generated before the children are collected.
        /// </summary>
        internal static LeapMotionTransform[] LeapScene(int port)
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
            // The lookups below use Single, so each side and bone pair must occur exactly once
            // among the generated nodes.
            Assert.Equal(46, nodes.Length);
            var rightPalm = nodes.Single(n => n.handSide == leap_hands.RIGHT && n.boneId == leap_bones.xleap_bone_plam);
            var leftPalm = nodes.Single(n => n.handSide == leap_hands.LEFT && n.boneId == leap_bones.xleap_bone_plam);
            // Hand 0 with the flag false drives the right hand, since the left palm stays
            // unqualified, at a confidence of 0.9.
            server.Scene.SetLeapHand(0, false, 0.9f, new[] { 0.1, 0.2, 0.3 });
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => rightPalm.quality);
            Assert.True(rightPalm.quality);
            // The server's z of 0.3 becomes -0.3 locally, while x and y pass through unchanged.
            Assert.Equal(new Vector3(0.1f, 0.2f, -0.3f), rightPalm.transform.localPosition);
            Assert.False(leftPalm.quality);
        }

        [Fact]
        public void ALowConfidenceHandLeavesTheJointWhereItWas()
        {
            using var server = PhysicsServer.Server.Start(5962, "xsm");
            var nodes = LeapScene(5962);
            var leftPalm = nodes.Single(n => n.handSide == leap_hands.LEFT && n.boneId == leap_bones.xleap_bone_plam);
            server.Scene.SetLeapHand(0, true, 0.9f, new[] { 0.1, 0.2, 0.3 });
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => leftPalm.quality);
            // Confidence drops to 0.4 and the joint is sent to (1, 1, 1), so an applied update
            // would move it. The palm keeping (0.1, 0.2, -0.3) shows that this frame was not
            // applied.
            server.Scene.SetLeapHand(0, true, 0.4f, new double[] { 1, 1, 1 });
            SimulationTests.PlayUntil(() => !leftPalm.quality);
            Assert.False(leftPalm.quality);
            Assert.Equal(new Vector3(0.1f, 0.2f, -0.3f), leftPalm.transform.localPosition);
        }

        [Fact]
        public void TheSmartAttachedTrackerCarriesThePalmToTheTrackedHand()
        {
            using var server = PhysicsServer.Server.Start(5964, "xsm");
            var scene = SimulationTests.NewScene(5964);
            SimulatedHandTests.AddHandInstaller(scene);
            var hand = SimulatedHandTests.ParametricHand("hand", false);
            var palm = SimulationRuleTests.Body("Right Palm", Vector3.zero);
            palm.transform.SetParent(hand.transform, false);
            var tracker = hand.gameObject.AddComponent<XdeHandTracker>();
            // The device lives on its own object. The tracker maps its bones by the device type
            // given to UpdateBoneMapping below.
            tracker.device = new GameObject("leap").AddComponent<XdeLeapSkeletonDevice>();
            tracker.targetSkeleton = hand;
            // With autoAttach off, attaching is left to the XdeLeapSmartAttach added below.
            tracker.autoAttach = false;
            tracker.UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType.LEAP_MOTION);
            hand.gameObject.AddComponent<XdeLeapSmartAttach>().infieldTracker = tracker;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            server.Scene.SetLeapHand(0, false, 0.9f, new[] { 0.2, 1, -0.4 });
            // The hand and palm start at the world origin, so any change from zero shows that the
            // palm was moved.
            SimulationTests.PlayUntil(() => palm.transform.position != Vector3.zero);
            Assert.Equal(new Vector3(0.2f, 1, 0.4f), palm.transform.position); // the device's z mirrored
            server.Scene.SetLeapHand(0, false, 0.9f, new[] { 0.2, 1.3, -0.4 });
            // A second frame raises y by 0.3, checking that the palm keeps following after the
            // attach rather than moving only once.
            SimulationTests.PlayUntil(() => palm.transform.position.y > 1.2f);
            Assert.Equal(new Vector3(0.2f, 1.3f, 0.4f), palm.transform.position);
        }
    }
}
