using System;
using System.IO;
using System.Linq;
using Interact.Ergonomics;
using Interact.Ergonomics.Puppet;
using Interact.Immersion.VRMenu;
using Interact.RuntimeTools;
using Interact.Simulation;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Ergo;
using RalmeTor.Human;
using UnityEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.InteractImmersionTests.DesktopDragTests;
using static Program.Tests.RalmeTorTests.SimulationTests;
using Object = UnityEngine.Object;

namespace Program.Tests.InteractErgonomicsTests
{
    // The puppet manikin shows one representation at a time and puts all its bones in the puppet's collision group alone;
    // the menu's puppet button spawns it and its panel scores its posture; the grasp button welds its hands to the targets; the head looks at its target.
    public class PuppetTests : World
    {
        static PuppetManikinManager Puppet(out GameObject avatar, out MeshRenderer boneMesh, out XdeRigidBody bone)
        {
            var puppet = new GameObject("puppet").AddComponent<PuppetManikinManager>();
            avatar = new GameObject("avatar");
            var body = new GameObject("body").AddComponent<XdeFullBody>();
            body.transform.SetParent(puppet.transform, false);
            bone = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>();
            bone.gameObject.AddComponent<XdeMeshCollider>();
            bone.transform.SetParent(body.transform, false);
            boneMesh = bone.GetComponent<MeshRenderer>();
            Set(puppet, "m_avatar", avatar);
            Set(puppet, "m_body", body);
            return puppet;
        }

        [Fact]
        public void InTheEditorShowOnlySwitchesBetweenManikinAndAvatar()
        {
            var puppet = Puppet(out var avatar, out var boneMesh, out _);
            puppet.ShowOnly(ManikinManager.AvatarModes.HUMAN);
            Assert.True(avatar.activeSelf);
            Assert.False(boneMesh.enabled);
            puppet.ShowOnly(ManikinManager.AvatarModes.ERGO);
            Assert.False(avatar.activeSelf);
            Assert.True(boneMesh.enabled);
        }

        [Fact]
        public void SetCollisionGroupLeavesEachBoneInThePuppetGroupOnly()
        {
            var puppet = Puppet(out _, out _, out var bone);
            var old = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var group = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            bone.collisionGroups.Add(old);
            puppet.SetCollisionGroup(group);
            Assert.Equal(new[] { group }, bone.collisionGroups);
        }

        // The shipped PhysicsManager (its servers left to the test's) with its prefab spawner, and the shipped VR menu (its
        // holder open) with the puppet button.
        static Button PuppetButton(int port, out XdeScene scene, out GameObject menuHolder)
        {
            scene = PhysicsManager(port);
            var menu = (GameObject)PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath<GameObject>("Assets/INTERACT/01_IMMERSION/Prefabs/VRMenu.prefab"));
            menuHolder = menu.transform.Find("Menu holder").gameObject;
            return menuHolder.GetComponentInChildren<Button>();
        }

        // From the host: the shipped PhysicsManager (its physics server refused by the licence) and VR menu; the menu's puppet
        // button, clicked in the game view, spawns the puppet and its panel, whose buttons score its posture and set the weight.
        [Fact]
        public void ThePuppetButtonSpawnsThePuppetClosesTheMenuAndThePanelScoresItsPosture()
        {
            string output = Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "place", "Assets/INTERACT/01_IMMERSION/Prefabs/VRMenu.prefab",
                "menu", "GameObject/Create Empty", "menu", "Component/Scripts/UnityEngine.EventSystems/EventSystem",
                "play", "2", "click", "Puppet button", "play", "2", "tree", "inspect", "Label", "Text",
                "set", "ErgoPuppet(Clone)/XdePosture.parameters.Array.data[43]", "45", // the trunk flexion the human model reports
                "click", "StartButton", "click", "RightWeightUpButton", "play", "2",
                "inspect", "ErgoPuppet(Clone)", "XdePostureCotation", "inspect", "RightWeightValue", "Text", "inspect", "Image8", "RawImage");
            Assert.Contains("ErgoPuppet(Clone) (0, 0, 2)", output);
            Assert.Contains("Menu holder (inactive)", output);
            Assert.Contains("Text: RESET\nPUPPET", output);
            Assert.Contains("Element 17: 3", output); // the trunk's score
            Assert.Contains("Color: RGBA(1.000, 0.882, 0.000, 1.000)", output); // its image
            Assert.Contains("Text: 1", output); // the right hand's weight
        }

        [Fact]
        public void ASecondPressReplacesThePuppetAndItsPanel()
        {
            using var server = PhysicsServer.Server.Start(6063, "xsm");
            var button = PuppetButton(6063, out var scene, out var menuHolder);
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            button.onClick.Invoke();
            PlayUntil(() => !menuHolder.activeSelf);
            var first = Object.FindFirstObjectByType<PuppetManikinManager>();

            menuHolder.SetActive(true);
            button.onClick.Invoke();
            PlayUntil(() => !menuHolder.activeSelf);
            PlayLoop.Frame();
            var second = Assert.Single(Object.FindObjectsByType<PuppetManikinManager>(FindObjectsSortMode.None));
            Assert.NotSame(first, second);
            Assert.True(first == null);
            Assert.Single(Object.FindObjectsByType<XdePostureCotationPopup>(FindObjectsSortMode.None));
            Assert.Same(second.GetComponent<XdePostureCotation>(), Object.FindFirstObjectByType<XdePostureCotationPopup>().cotation);
        }

        // The shipped PhysicsManager on the in-process server, the shipped rig and, 2 m before it, the shipped puppet (set further
        // by edits) in play mode, the simulation active; the rig's right controller, aimed at the puppet's object of that name,
        // grabs it with the laser (`xr right pose X,Y,0 0,0,0`, `xr right grip 1`).
        static XdePositionBasedManipulator Grab(int port, string name, params string[] edits)
        {
            var scene = PhysicsManager(port);
            Host(new[] { "place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab", "place", "Assets/INTERACT/02_ERGONOMICS/Prefabs/ErgoPuppet.prefab",
                "set", "ErgoPuppet/Transform.m_LocalPosition", "0,0,2", "xr", "connect", "Quest" }.Concat(edits).ToArray());
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var laser = GameObject.Find("LaserManipulator").GetComponent<XdePositionBasedManipulator>();
            var held = GameObject.Find(name).GetComponent<XdeRigidBody>();
            PlayUntil(() => held.transform.position != Vector3.zero); // where the server holds it
            HostXr.SetPose("right", Vector3.Scale(held.transform.position, new Vector3(1, 1, 0)), Quaternion.identity);
            PlayLoop.Frame();
            HostXr.SetControl("right", "grip", "1");
            PlayUntil(() => laser.AttachedRigidBody == held);
            return laser;
        }

        // The host's primary button of that hand pressed and let go (`xr right primaryButton 1`, `xr right primaryButton 0`).
        static void Press(string hand)
        {
            HostXr.SetControl(hand, "primaryButton", "1");
            PlayLoop.Frame();
            HostXr.SetControl(hand, "primaryButton", "0");
            PlayLoop.Frame();
        }

        [Fact]
        public void TheGraspButtonWeldsTheHandTheLaserHoldsToTheTargetsAndThenBackToItsArm()
        {
            using var server = PhysicsServer.Server.Start(6064, "xsm");
            var laser = Grab(6064, "Right hand target");
            var hand = laser.AttachedRigidBody;
            var weld = hand.GetComponent<XdeWeldableJoint>();
            var targets = GameObject.Find("Targets").GetComponent<XdeRigidBody>();
            var arm = weld.parentBody;
            var skeleton = Object.FindAnyObjectByType<XdeSkeletonController>();
            HostXr.SetPose("right", new Vector3(0.7f, 1.6f, 0), Quaternion.identity); // the laser carries the hand, unwelded from its arm
            PlayUntil(() => hand.transform.position == new Vector3(0.7f, 1.6f, 2));

            Press("right");
            PlayUntil(() => weld.parentBody == targets);
            Assert.Same(targets, weld.parentBody);
            Assert.Equal("PuppetTargetSnapped", hand.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
            PlayUntil(() => skeleton.targets[Fingers.spine].weight == 0.2f);
            Assert.Equal(0.5, skeleton.targets[Fingers.rightHand].weight);
            Assert.Equal(0.4f, skeleton.targets[Fingers.rightScapula].weight);

            Press("left"); // either button toggles the hand the laser holds
            PlayUntil(() => weld.parentBody == arm);
            Assert.Equal("Right arm target", weld.parentBody.name);
            Assert.Equal("PuppetTargetUnsnapped", hand.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
            PlayUntil(() => skeleton.targets[Fingers.spine].weight == 1);
            Assert.Equal(1, skeleton.targets[Fingers.rightHand].weight);

            // the laser lets the hand go (carried, then pushed on by the press): its targets are put back at the skeleton, which stands on them, so it stays
            var carried = hand.transform.position;
            var released = System.Diagnostics.Stopwatch.StartNew();
            string output = Output(() => { HostXr.SetControl("right", "grip", "0"); PlayUntil(() => released.ElapsedMilliseconds > 500); });
            Assert.Null(laser.AttachedRigidBody);
            Assert.DoesNotContain("Error", output);
            Assert.Equal(carried, hand.transform.position);
            Assert.Equal(new Vector2(0.7f, 1.6f), (Vector2)carried);

            laser.targetRigidBody = targets; // the laser holds no hand: the buttons do nothing
            Press("right");
            for (int i = 0; i < 10; i++)
                PlayLoop.Frame();
            Assert.Same(arm, weld.parentBody);
        }

        [Fact]
        public void GrabbingTheLookAtTargetTurnsTheHeadToItAndDrawsTheLineUntilReleased()
        {
            using var server = PhysicsServer.Server.Start(6065, "xsm");
            var laser = Grab(6065, "Look at target", "set", "Look at target/Transform.m_LocalPosition", "0.5,1.6,0.5");
            var head = GameObject.Find("Head manipulator").transform;
            var line = GameObject.Find("Look at target").GetComponent<LineRenderer>();
            PlayUntil(() => line.enabled);
            PlayLoop.Frame();
            Assert.True(Vector3.Angle(new Vector3(1, 0, 1), head.forward) < 0.01f, head.forward.ToString("F3"));
            Assert.Equal(new Vector3(0.5f, 1.6f, 2.5f), line.GetPosition(1));
            Assert.True(Vector3.Distance(new Vector3(0, 1.7f, 2), line.GetPosition(0)) < 1e-4f);
            // the line scrolls its own copy of the shipped material, not the material itself
            Assert.NotEqual(Vector2.zero, line.sharedMaterial.mainTextureOffset);
            Assert.Equal(Vector2.zero, AssetDatabase.LoadAssetAtPath<Material>("Assets/INTERACT/02_ERGONOMICS/Materials/PuppetLookAtLine.mat").mainTextureOffset);

            HostXr.SetControl("right", "grip", "0");
            PlayUntil(() => !line.enabled);
            Assert.False(line.enabled);
        }
    }
}
