using RalmeTor.Assembly;
using RalmeTor.Hand.Device;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using xde_types;
using Xunit;

namespace Program.Tests.P014
{
    // F7: Leap Motion hand grasping. No Leap device here: the bone frames are posed by the test as the tracker would.
    public class LeapGraspingTests : World
    {
        static Transform[] Hand(Transform root, leap_hands side)
        {
            var bones = new[] { leap_bones.xleap_bone_plam, leap_bones.xleap_bone_index4, leap_bones.xleap_bone_middle4, leap_bones.xleap_bone_ring4, leap_bones.xleap_bone_pinky4 };
            var frames = new Transform[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                var bone = new GameObject(side + " " + bones[i]).AddComponent<LeapMotionTransform>();
                bone.handSide = side;
                bone.boneId = bones[i];
                bone.transform.SetParent(root, false);
                frames[i] = bone.transform;
            }
            return frames;
        }

        [Fact]
        public void ClosingAndOpeningTheRightHandRaisesItsEvents()
        {
            var rig = new GameObject("Hands");
            var right = Hand(rig.transform, leap_hands.RIGHT);
            Hand(rig.transform, leap_hands.LEFT);
            var grasping = rig.AddComponent<XdeAsbLeapMotionHandGrasping>();
            grasping.echoDuration = 0;
            string log = "";
            grasping.onRightHandClosed = new UnityEvent();
            grasping.onRightHandOpened = new UnityEvent();
            grasping.onRightHandClosed.AddListener(() => log += "closed ");
            grasping.onRightHandOpened.AddListener(() => log += "opened ");

            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            Assert.Equal("", log);
            for (int i = 1; i < 5; i++) right[i].rotation = Quaternion.Euler(120, 0, 0); // fingers curled past 110°
            PlayLoop.Frame();
            PlayLoop.Frame();
            Assert.Equal("closed ", log);
            for (int i = 1; i < 5; i++) right[i].rotation = Quaternion.identity;
            PlayLoop.Frame();
            Assert.Equal("closed opened ", log);
        }
    }
}
