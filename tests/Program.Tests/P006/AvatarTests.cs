using Interact.Immersion.Avatar;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using static Program.Tests.P006.DesktopDragTests;

namespace Program.Tests.P006
{
    // J13: the avatar is scaled to the tracked head, its skin bones and gender offsets are set, and the tracked body target shows only when the body lags.
    public class AvatarTests : World
    {
        // Makes the chain of bones named by the path under the skin and returns the last.
        static Transform Bone(Transform skin, string path)
        {
            var parent = skin;
            foreach (var name in path.Split('/'))
            {
                var child = parent.Find(name);
                if (child == null)
                {
                    child = new GameObject(name).transform;
                    child.SetParent(parent, false);
                    child.localPosition = new Vector3(0, 0.3f, 0);
                }
                parent = child;
            }
            return parent;
        }

        [Fact]
        public void CalibrationScalesTheAvatarHeadToTheTrackedHead()
        {
            var player = new GameObject("Player");
            var skin = new GameObject("Armature").transform;
            skin.SetParent(player.transform, false);
            var head = Bone(skin, "Hips/Spine/Spine1/Spine2/Neck/Head");
            var tracked = new GameObject("Camera").transform;
            tracked.position = new Vector3(0, 2.7f, 0);
            var ik = player.AddComponent<AvatarIK>();
            ik.m_avatarSkin = skin;
            Set(ik, "m_head", tracked);

            ik.CalibrateAvatar();

            Assert.Equal(1.5f, skin.localScale.x, 4);
            Assert.Equal(2.7f, head.position.y, 4);
        }

        [Fact]
        public void CalibrationWithTheHeadBelowTheFloorChangesNothing()
        {
            var player = new GameObject("Player");
            player.transform.position = new Vector3(0, 3, 0);
            var skin = new GameObject("Armature").transform;
            skin.SetParent(player.transform, false);
            Bone(skin, "Hips/Spine/Spine1/Spine2/Neck/Head");
            var ik = player.AddComponent<AvatarIK>();
            ik.m_avatarSkin = skin;
            Set(ik, "m_head", new GameObject("Camera").transform);

            ik.CalibrateAvatar();

            Assert.Equal(Vector3.one, skin.localScale);
        }

        [Fact]
        public void WomanCalibrationSetsTheSpineOffsetsAndScalesGlovedHands()
        {
            var skinning = new GameObject("Avatar").AddComponent<RPMHumanSkinning>();
            skinning.skin = new GameObject("Armature").transform;
            var rightHand = Bone(skinning.skin, "Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand");
            Bone(skinning.skin, "Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand");
            Bone(skinning.skin, "Hips/Spine/Spine1/Spine2/Neck/Head");
            skinning.usingManusGloves = true;

            skinning.InitSkinBones();
            skinning.InitOffsets();
            skinning.GenderCalibration(true);

            Assert.Equal(21, skinning.skinBones.Count);
            Assert.Equal("Head", skinning.skinBones[4].name);
            Assert.Null(skinning.skinBones[13]); // no legs on this skin
            Assert.Equal(new Vector3(0.05f, -0.06f, 0), skinning.offsets[4].position);
            Assert.Equal(new Vector3(1.2f, 1.2f, 1.2f), rightHand.localScale);
            Assert.True(skinning.isWoman);
        }

        [Fact]
        public void TrackedTargetShowsPastTheThresholdAndHidesOnlyBelowTheHysteresis()
        {
            var target = new GameObject("Ghost hand");
            var body = new GameObject("Hand").AddComponent<XdeRigidBody>();
            var driver = new GameObject("Controller").transform;
            var offsetSwitch = new GameObject("Switch").AddComponent<TrackingBodyOffsetSwitch>();
            Set(offsetSwitch, "m_target", target);
            Set(offsetSwitch, "m_body", body);
            Set(offsetSwitch, "m_driver", driver);
            target.SetActive(false);
            PlayLoop.EnterPlayMode();

            driver.position = new Vector3(0.22f, 0, 0);
            PlayLoop.Frame();
            Assert.False(target.activeSelf);
            driver.position = new Vector3(0.24f, 0, 0);
            PlayLoop.Frame();
            Assert.True(target.activeSelf);
            driver.position = new Vector3(0.18f, 0, 0);
            PlayLoop.Frame();
            Assert.True(target.activeSelf);
            driver.position = new Vector3(0.16f, 0, 0);
            PlayLoop.Frame();
            Assert.False(target.activeSelf);
        }
    }
}
