/*
 * Tests three run-time helpers, each built through the host's commands and advanced with the play
 * loop. The trigger test wires an InputThresholdTrigger's on and off events to a lamp's SetActive
 * and records the lamp after each frame while the right trigger value changes. The angle test
 * reads HandComputeAngle's angle field by reflection. The touch test runs a physics server, moves
 * a free-jointed finger across two bodies and checks what TouchDevice reports.
 */
using System.Linq;
using Interact.Immersion;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using static Program.Tests.InteractImmersionTests.DesktopDragTests;

namespace Program.Tests.InteractImmersionTests
{
    // The small run-time helpers of Interact.Immersion: a trigger with hysteresis on an input, the angle of a hand about an axis,
    // the body a touch device touches.
    public class PhysicsHelperTests : World
    {
        [Fact]
        public void TheTriggerGoesOnAtItsOnThresholdAndOffOnlyBelowItsOffThresholdOrWhenDisabled()
        {
            var go = new GameObject("Trigger");
            go.SetActive(false);
            var trigger = go.AddComponent<InputThresholdTrigger>();
            const string actions = "Assets/INTERACT/00_CORE/Content/Input/XRControllers.inputactions";
            Host("select", "Trigger", "menu", "Component/Scripts/UnityEngine.XR.Interaction.Toolkit.Inputs/InputActionManager",
                "set", "Trigger/InputActionManager.m_ActionAssets.Array.size", "1", "set", "Trigger/InputActionManager.m_ActionAssets.Array.data[0]", actions,
                "set", "Trigger/InputThresholdTrigger.m_triggerAction", actions + "/Right/Trigger");
            var lamp = new GameObject("Lamp"); // on and off turn it on and off, as wired in the events' inspector
            Host("set", "Lamp/GameObject.m_IsActive", "false");
            // Each event gets a single persistent call to Lamp's SetActive with a bool argument:
            // true for the on event, false for the off event.
            foreach (var (field, on) in new[] { ("m_triggerOn", "true"), ("m_triggerOff", "false") })
                Host("set", $"Trigger/InputThresholdTrigger.{field}.m_PersistentCalls.Array.size", "1",
                    "set", $"Trigger/InputThresholdTrigger.{field}.m_PersistentCalls.Array.data[0].m_Target", "Lamp",
                    "set", $"Trigger/InputThresholdTrigger.{field}.m_PersistentCalls.Array.data[0].m_MethodName", "SetActive",
                    "set", $"Trigger/InputThresholdTrigger.{field}.m_PersistentCalls.Array.data[0].m_Mode", "Bool",
                    "set", $"Trigger/InputThresholdTrigger.{field}.m_PersistentCalls.Array.data[0].m_BoolArgument", on);
            go.SetActive(true);
            PlayLoop.EnterPlayMode();

            HostXr.Connect("Headset"); // the host's right trigger (`xr right trigger 0.8`)
            string log = "";
            // Traced: 0.79 is below the on threshold (0); 0.8 reaches it (1); 0.9 stays on (1);
            // 0.76 stays on because it is not below the off threshold (1); 0.74 drops below it
            // (0); 0.85 turns it on again (1). That gives "011101".
            foreach (string value in new[] { "0.79", "0.8", "0.9", "0.76", "0.74", "0.85" })
            {
                HostXr.SetControl("right", "trigger", value);
                PlayLoop.Frame();
                log += lamp.activeSelf ? "1" : "0";
            }
            // Disabling the trigger while it is on fires the off event, which is why the lamp ends
            // inactive.
            go.SetActive(false);
            Assert.Equal("011101", log);
            Assert.False(lamp.activeSelf);
        }

        [Fact]
        public void TheHandAngleIsMeasuredAboutTheRotationAxisSignedOrNot()
        {
            var reference = new GameObject("Palm").transform;
            reference.rotation = Quaternion.Euler(0, 90, 0);
            // The finger is rotated 30 degrees about the palm's local X axis, relative to the
            // palm's own rotation.
            new GameObject("Finger").transform.rotation = reference.rotation * Quaternion.Euler(30, 0, 0);
            Host("select", "Finger", "menu", "Component/Scripts/Interact.Immersion/HandComputeAngle", "set", "Finger/HandComputeAngle.refTransform", "Palm");
            // Index 1 skips the Transform, which is always a GameObject's first component.
            var finger = GameObject.Find("Finger").GetComponents<Component>()[1];
            float Angle() => (float)finger.GetType().GetField("angle").GetValue(finger); // the class is internal
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            Assert.Equal(30f, Angle(), 3);

            // The signed method gives the same 30 degrees with its sign, here negative.
            Set(finger, "signedMethod", true);
            PlayLoop.Frame();
            Assert.Equal(-30f, Angle(), 3);
        }

        [Fact]
        public void ATouchDeviceHoldsTheLastBodyWhoseContactStartedUntilAContactEnds()
        {
            using var server = PhysicsServer.Server.Start(6167, "xsm");
            var scene = SimulationTests.NewScene(6167);
            scene.gameObject.AddComponent<XdeCollisionGroupsMonitor>();
            // Box and wall sit 0.8 to each side of the origin, and the finger starts 5 above them.
            // The finger gets a free joint to move it and a TouchDevice whose contact monitor's
            // bodyA is the finger itself.
            Host(SimulationRuleTests.MenuBody("box", 0.8f * Vector3.right).Concat(SimulationRuleTests.MenuBody("wall", 0.8f * Vector3.left))
                .Concat(SimulationRuleTests.MenuBody("finger", 5 * Vector3.up)).Concat(new[] { "menu", "Component/XDE/Joints/Xde Free Joint",
                    "menu", "Component/Scripts/Interact.Immersion/TouchDevice", "set", "finger/XdeContactsMonitor.bodyA", "finger" }).ToArray());
            GameObject finger = GameObject.Find("finger"), box = GameObject.Find("box"), wall = GameObject.Find("wall");
            var free = finger.GetComponent<XdeFreeJoint>();
            var device = finger.GetComponent<TouchDevice>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            void MoveFinger(float x) // the server reports the contacts of the colliders it overlaps there
            {
                var to = new Vector3(x, 0, 0);
                _ = free.SetPositionAsync(new xde.unity.math.Displacement(to, Quaternion.identity));
                // Waits until the finger is within 1 mm of its target, then plays five more frames
                // so the contacts at that spot are reported.
                SimulationTests.PlayUntil(() => Vector3.Distance(finger.transform.position, to) < 1e-3f);
                for (int i = 0; i < 5; i++)
                    PlayLoop.Frame();
            }

            // At x = 0.8 the finger overlaps only the box.
            MoveFinger(0.8f);
            Assert.Same(box, device.TouchedObject);
            MoveFinger(0); // on both: the wall's contact starts last
            Assert.Same(wall, device.TouchedObject);
            MoveFinger(-0.8f); // off the box
            // Moving off the box ends that contact, which clears the device's body even though the
            // wall is still touched.
            Assert.Null(device.TouchedObject);
        }
    }
}
