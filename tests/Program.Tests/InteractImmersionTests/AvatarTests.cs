/*
 * Checks how the avatar components fit a rig to the tracked user. One group of tests builds bone
 * chains by hand and calls the calibration and skinning methods directly. Another drives play
 * frames to check when the tracked body target is shown. The last test runs the shipped rig
 * through the host and reads back the bone positions. The bone helper makes any missing links, so
 * several paths can share their common bones.
 */
using Interact.Immersion.Avatar;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using static Program.Tests.InteractImmersionTests.DesktopDragTests;

namespace Program.Tests.InteractImmersionTests
{
    // The avatar is scaled to the tracked head, its skin bones and gender offsets are set, and the tracked body target shows only when the body lags.
    public class AvatarTests : World
    {
        // Makes the chain of bones named by the path under the skin and returns the last.
        static Transform Bone(Transform skin, string path)
        {
            // Existing bones are reused, so two paths through Spine2 share one chain.
            var parent = skin;
            foreach (var name in path.Split('/'))
            {
                var child = parent.Find(name);
                if (child == null)
                {
                    child = new GameObject(name).transform;
                    child.SetParent(parent, false);
                    // Each new bone sits 0.3 above its parent, so a chain of six bones puts the
                    // head 1.8 above the skin.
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

            // The head is 1.8 above the skin, and the tracked head is at 2.7, so the scale is 2.7
            // / 1.8 = 1.5, which brings the head bone back to 2.7.
            Assert.Equal(1.5f, skin.localScale.x, 4);
            Assert.Equal(2.7f, head.position.y, 4);
        }

        [Fact]
        public void CalibrationWithTheHeadBelowTheFloorChangesNothing()
        {
            var player = new GameObject("Player");
            // With the player at y 3 the head bone sits near 4.8, far above the tracked camera at
            // the origin.
            player.transform.position = new Vector3(0, 3, 0);
            var skin = new GameObject("Armature").transform;
            skin.SetParent(player.transform, false);
            Bone(skin, "Hips/Spine/Spine1/Spine2/Neck/Head");
            var ik = player.AddComponent<AvatarIK>();
            ik.m_avatarSkin = skin;
            Set(ik, "m_head", new GameObject("Camera").transform);

            ik.CalibrateAvatar();

            // Calibration leaves the scale untouched in this case.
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

            // The list has a fixed 21 slots, and a bone the skin lacks stays as a null slot.
            Assert.Equal(21, skinning.skinBones.Count);
            Assert.Equal("Head", skinning.skinBones[4].name);
            Assert.Null(skinning.skinBones[13]); // no legs on this skin
            Assert.Equal(new Vector3(0.05f, -0.06f, 0), skinning.offsets[4].position);
            // Because gloves are in use, the right hand is scaled by 1.2 on every axis.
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
            // The target starts hidden, so the first frame tests the switch-on threshold.
            target.SetActive(false);
            PlayLoop.EnterPlayMode();

            driver.position = new Vector3(0.22f, 0, 0);
            PlayLoop.Frame();
            // A lag of 0.22 between the driver and the body keeps the target hidden.
            Assert.False(target.activeSelf);
            driver.position = new Vector3(0.24f, 0, 0);
            PlayLoop.Frame();
            // A lag of 0.24 shows it.
            Assert.True(target.activeSelf);
            driver.position = new Vector3(0.18f, 0, 0);
            PlayLoop.Frame();
            // Once shown, the target stays visible at 0.18, even though that is below the
            // switch-on distance.
            Assert.True(target.activeSelf);
            driver.position = new Vector3(0.16f, 0, 0);
            PlayLoop.Frame();
            // It hides again only at 0.16, which is below the hysteresis band.
            Assert.False(target.activeSelf);
        }

        // From the host: on the shipped rig, placeholder bones under the avatar's armature, given to a tracked hand skinning
        // with the head and controllers as trackers, follow the `xr` poses (the head bone 10 cm below and behind the head).
        [Fact]
        public void TheAvatarsBonesFollowTheTrackedHeadAndHands()
        {
            // The commands are built into a list and passed to the host in one call, so they run
            // in order.
            var commands = new System.Collections.Generic.List<string> { "--project", Project, "place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab" };
            foreach (var bone in new[] { "Head", "LeftHand", "RightHand" })
                commands.AddRange(new[] { "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", bone, "parent", bone, "Armature" });
            commands.AddRange(new[] { "select", "Avatar", "menu", "Component/Scripts/Interact.Immersion.Avatar/TrackedHandSkinning" });
            foreach (var (list, items) in new[] { ("m_trackers", new[] { "Camera", "Left Controller", "Right Controller" }), ("m_skinBones", new[] { "Head", "LeftHand", "RightHand" }) })
            {
                // Each list is sized to 3 first, and then its elements are set one by one.
                commands.AddRange(new[] { "set", "Avatar/TrackedHandSkinning." + list + ".Array.size", "3" });
                for (int i = 0; i < 3; i++)
                    commands.AddRange(new[] { "set", $"Avatar/TrackedHandSkinning.{list}.Array.data[{i}]", items[i] });
            }
            // Only the head offset is set, as (0,-0.1,-0.1); the hand offsets keep their zero
            // defaults.
            commands.AddRange(new[] { "set", "Avatar/TrackedHandSkinning.m_offsets.Array.size", "3", "set", "Avatar/TrackedHandSkinning.m_offsets.Array.data[0].position", "0,-0.1,-0.1",
                "set", "Avatar/TrackedHandSkinning.m_offsets.Array.data[0].rotation", "0,0,0,1", "xr", "connect", "Quest", "xr", "head", "pose", "0.5,1.6,0.2", "0,90,0",
                "xr", "right", "pose", "0.6,1.5,0.6", "0,0,0", "play", "2", "tree" });
            string output = Host(commands.ToArray());
            // The head pose faces 90 degrees, so the offset's backward 0.1 points along world -x:
            // (0.5,1.6,0.2) becomes (0.4,1.5,0.2).
            Assert.Contains("\n      Head (0.4, 1.5, 0.2) [Transform]", output);
            // The right hand has no offset, so it sits exactly at the controller's pose.
            Assert.Contains("\n      RightHand (0.6, 1.5, 0.6) [Transform]", output);
        }
    }
}
