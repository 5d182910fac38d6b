using System;
using System.IO;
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
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.P006.DesktopDragTests;
using static Program.Tests.P027.SimulationTests;
using Object = UnityEngine.Object;

namespace Program.Tests.P013
{
    // L3: the puppet manikin shows one representation at a time and puts all its bones in the puppet's collision group alone;
    // the menu's puppet button spawns it and its panel scores its posture; the grasp button welds its hands to the targets; the head looks at its target.
    public class PuppetTests : World
    {
        static Type Internal(string name) => typeof(PuppetManikinManager).Assembly.GetType("Interact.Ergonomics.Puppet." + name);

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
            XdeNetwork.ClientSettings.getClientSettings().desc.connection.serverPort = port;
            Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab");
            var manager = GameObject.Find("PhysicsManager");
            manager.GetComponent<Interact.Server.StartServers>().enabled = false;
            scene = manager.GetComponent<XdeScene>();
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

        static XdeRigidBody Body(string name, Vector3 position)
        {
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = name;
            body.transform.position = position;
            body.transform.localScale = 0.1f * Vector3.one;
            var rigidBody = body.AddComponent<XdeRigidBody>();
            body.AddComponent<XdeMeshCollider>();
            return rigidBody;
        }

        static InputActionReference GraspButton(string hand)
        {
            var action = new InputAction("Grasp " + hand, InputActionType.Button, "<XRController>{" + (hand == "left" ? "LeftHand" : "RightHand") + "}/triggerPressed");
            var reference = ScriptableObject.CreateInstance<InputActionReference>();
            reference.Set(action);
            action.Enable();
            return reference;
        }

        // The host's trigger of that hand pulled and let go (`xr right trigger 1`, `xr right trigger 0`).
        static void Press(string hand)
        {
            HostXr.SetControl(hand, "trigger", "1");
            PlayLoop.Frame();
            HostXr.SetControl(hand, "trigger", "0");
            PlayLoop.Frame();
        }

        [Fact]
        public void TheGraspButtonWeldsTheHandTheLaserHoldsToTheTargetsAndThenBackToItsArm()
        {
            using var server = PhysicsServer.Server.Start(6064, "xsm");
            var scene = Manager(6064);
            var targets = Body("Targets", new Vector3(0, 1, 1));
            var arm = Body("Right arm", new Vector3(0.3f, 1.2f, 0));
            var hand = Body("Right hand", new Vector3(0.3f, 1, 0));
            var weld = hand.gameObject.AddComponent<XdeWeldableJoint>();
            weld.parentBody = arm;
            weld.childBody = hand;
            // the player's laser, whose target is the hand it holds (not in the session here)
            var player = new GameObject("Player");
            player.SetActive(false);
            var laser = player.AddComponent<XdePositionBasedManipulator>();
            laser.targetRigidBody = hand;
            var snapping = new GameObject("Hand snapping").AddComponent<PuppetHandSnapping>();
            Set(snapping, "m_VRLaserManipulator", laser);
            Set(snapping, "m_rightHandRb", hand);
            Set(snapping, "m_rightArmRb", arm);
            Set(snapping, "m_targetRootRb", targets);
            HostXr.Connect("Headset");
            Set(snapping, "m_leftGraspToggle", GraspButton("left"));
            Set(snapping, "m_rightGraspToggle", GraspButton("right"));
            var snapped = new Material(Shader.Find("Standard")) { name = "Snapped" };
            var unsnapped = new Material(Shader.Find("Standard")) { name = "Unsnapped" };
            Set(snapping, "m_snappedMaterial", snapped);
            Set(snapping, "m_unsnappedMaterial", unsnapped);
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            // the human model's controller, outside the session here (its targets as the host's `menu "Component/…"` makes them)
            UnityEditor.Selection.activeGameObject = new GameObject("Skeleton");
            Assert.True(UnityEditor.Host.EditorHost.ExecuteMenuItem("Component/XDE/Human/Xde Skeleton Controller"));
            var skeleton = UnityEditor.Selection.activeGameObject.GetComponent<XdeSkeletonController>();
            Set(snapping, "m_skeletonController", skeleton);

            Press("right");
            PlayUntil(() => weld.parentBody == targets);
            Assert.Same(targets, weld.parentBody);
            Assert.Same(snapped, hand.GetComponent<MeshRenderer>().sharedMaterial);
            PlayUntil(() => skeleton.targets[Fingers.spine].weight == 0.2f);
            Assert.Equal(0.5, skeleton.targets[Fingers.rightHand].weight);
            Assert.Equal(0.4f, skeleton.targets[Fingers.rightScapula].weight);

            Press("left"); // either button toggles the hand the laser holds
            PlayUntil(() => weld.parentBody == arm);
            Assert.Same(arm, weld.parentBody);
            Assert.Same(unsnapped, hand.GetComponent<MeshRenderer>().sharedMaterial);
            PlayUntil(() => skeleton.targets[Fingers.spine].weight == 1);
            Assert.Equal(1, skeleton.targets[Fingers.rightHand].weight);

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
            var scene = Manager(6065);
            var head = Body("Head", new Vector3(0, 1.6f, 0));
            var headManipulator = new GameObject("Head manipulator").AddComponent<XdePositionBasedManipulator>();
            headManipulator.device = headManipulator.gameObject.AddComponent<XdeTransform>();
            headManipulator.targetRigidBody = head;
            headManipulator.transform.position = head.transform.position;
            var targetsRoot = new GameObject("Targets").transform;
            targetsRoot.SetParent(new GameObject("Puppet").transform);
            var target = Body("Look at", new Vector3(1, 1.6f, 0));
            target.transform.SetParent(targetsRoot, true);
            var lookAt = target.gameObject.AddComponent(Internal("PuppetLookAtTarget"));
            Set(lookAt, "m_puppetHeadManipulator", headManipulator);
            Set(lookAt, "m_lookAtTarget", target);
            var lineMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Look at line" };
            Set(lookAt, "m_lineMaterial", lineMaterial);
            var laser = new GameObject("Laser").AddComponent<XdePositionBasedManipulator>();
            laser.device = laser.gameObject.AddComponent<XdeTransform>();
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            _ = laser.AttachRigidBodyAsync(target);
            var line = target.GetComponent<LineRenderer>();
            PlayUntil(() => line.enabled);
            PlayLoop.Frame();
            Assert.True(Vector3.Angle(Vector3.right, headManipulator.transform.forward) < 0.01f);
            Assert.Equal(new Vector3(1, 1.6f, 0), line.GetPosition(1));
            Assert.True(Vector3.Distance(new Vector3(0, 1.7f, 0), line.GetPosition(0)) < 1e-4f);
            // the line scrolls its own copy of the material, not the one it was given
            Assert.NotEqual(Vector2.zero, line.sharedMaterial.mainTextureOffset);
            Assert.Equal(Vector2.zero, lineMaterial.mainTextureOffset);

            _ = laser.DetachAsync();
            PlayUntil(() => !line.enabled);
            Assert.False(line.enabled);
        }
    }
}
