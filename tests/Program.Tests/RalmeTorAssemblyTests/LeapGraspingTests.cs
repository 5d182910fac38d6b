using System.Linq;
using Program.Tests.RalmeTorHandTests;
using Program.Tests.RalmeTorTests;
using RalmeTor.Assembly;
using RalmeTor.Hand.Device;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using xde_types;
using Xunit;

namespace Program.Tests.RalmeTorAssemblyTests
{
    // Leap Motion hand grasping, on the rig its inspector builds (the nodes made inactive, the palms and fingertips
    // enabled at play). The right hand the server's Leap device tracks closes (its grab) and opens: its fingers curl
    // towards the palm, and the grasping's score (the fingertips' mean angle to the palm) crosses its threshold.
    public class LeapGraspingTests : World
    {
        [Fact]
        public void ClosingAndOpeningTheTrackedRightHandRaisesItsEvents()
        {
            using var server = PhysicsServer.Server.Start(5963, "xsm");
            Host("menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Leap Motion/Leap Motion Transforms",
                "menu", "Component/XDE/Assembly/Xde Asb Leap Motion Hand Grasping", "set", "GameObject/XdeAsbLeapMotionHandGrasping.echoDuration", "0",
                "inspect", "GameObject", "XdeAsbLeapMotionHandGrasping");
            SimulatedHandTests.AddHandInstaller(SimulationTests.NewScene(5963));
            var grasping = Object.FindObjectOfType<XdeAsbLeapMotionHandGrasping>();
            var nodes = grasping.GetComponentsInChildren<LeapMotionTransform>(true);
            Assert.Equal(46, nodes.Length);
            string log = "";
            grasping.onRightHandClosed = new UnityEvent();
            grasping.onRightHandOpened = new UnityEvent();
            grasping.onRightHandClosed.AddListener(() => log += "closed ");
            grasping.onRightHandOpened.AddListener(() => log += "opened ");
            var palm = nodes.Single(n => n.handSide == leap_hands.RIGHT && n.boneId == leap_bones.xleap_bone_plam);
            server.Scene.SetLeapHand(0, false, 0.9f, new[] { 0, 1, -0.3 });

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => palm.quality);
            Assert.True(palm.quality); // the palm the grasping enabled at play is tracked
            PlayLoop.Frame();
            Assert.Equal("", log);
            server.Scene.SetLeapHand(0, false, 0.9f, new[] { 0, 1, -0.3 }, 1);
            SimulationTests.PlayUntil(() => log != "");
            Assert.Equal("closed ", log);
            Assert.Equal(180, grasping.getRightGraspingScore(), 0.1); // each fingertip turned back
            server.Scene.SetLeapHand(0, false, 0.9f, new[] { 0, 1, -0.3 }, 0.5);
            SimulationTests.PlayUntil(() => log != "closed ");
            Assert.Equal("closed opened ", log);
            Assert.Equal(90, grasping.getRightGraspingScore(), 0.1);
        }
    }
}
