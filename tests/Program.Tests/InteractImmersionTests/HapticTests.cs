/*
 * Tests controller haptics. The Feedback helper wires a ray interactor, a haptic impulse player
 * and a UI haptic feedback onto one controller. Tests raise the ray's UI hover events directly and
 * inspect the player's sentImpulses. Host tests build a whole scene from a command list, joined
 * with "|" and split back into arguments. They then count the "Haptic impulse on ..." lines in the
 * output.
 */
using Interact.Immersion.Interaction;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.XR.Interaction.Toolkit.Feedback;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Haptics;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.UI;
using Xunit;
using static Program.Tests.InteractImmersionTests.DesktopDragTests;

namespace Program.Tests.InteractImmersionTests
{
    // Hovering UI that carries a haptic trigger, or a contact of a watched hand, pulses the controller (the stand-in
    // player records the pulses).
    public class HapticTests : World
    {
        /// <summary>
        /// Builds the controller. Only the enter amplitude and whether exits play are parameters.
        /// Enter always lasts 0.05 s, and exit is always 0.3 amplitude for 0.05 s.
        /// </summary>
        static UIHapticFeedback Feedback(out XRRayInteractor ray, out HapticImpulsePlayer player, float enterAmplitude, bool playExit)
        {
            var controller = new GameObject("Controller");
            // The controller stays inactive until every field is set, so the feedback enables with
            // its interactor and player in place.
            controller.SetActive(false);
            ray = controller.AddComponent<XRRayInteractor>();
            player = controller.AddComponent<HapticImpulsePlayer>();
            var feedback = controller.AddComponent<UIHapticFeedback>();
            Set(feedback, "m_interactor", ray);
            Set(feedback, "m_player", player);
            Set(feedback, "m_playEnter", true);
            Set(feedback, "m_enter", new HapticImpulseData { amplitude = enterAmplitude, duration = 0.05f });
            Set(feedback, "m_playExit", playExit);
            Set(feedback, "m_exit", new HapticImpulseData { amplitude = 0.3f, duration = 0.05f });
            controller.SetActive(true);
            return feedback;
        }

        [Fact]
        public void HoveringATriggerButtonPulsesTheController()
        {
            // Enter amplitude 0.6 with exits off, so only the hover enter can pulse.
            Feedback(out var ray, out var player, 0.6f, false);
            var button = new GameObject("Button");
            button.AddComponent<UIHapticTrigger>();
            PlayLoop.EnterPlayMode();

            ray.uiHoverEntered.Invoke(new UIHoverEventArgs { uiObject = button }); // the ray stand-in hovers no UI: its event is raised as XRI's UI module would

            // Exactly one pulse is sent, and it carries the enter data given to Feedback.
            var pulse = Assert.Single(player.sentImpulses);
            Assert.Equal(0.6f, pulse.amplitude);
            Assert.Equal(0.05f, pulse.duration);
        }

        [Fact]
        public void NoPulseForATriggerOnlyOnTheParentAnExitNotPlayedOrAZeroAmplitude()
        {
            var feedback = Feedback(out var ray, out var player, 0.6f, false);
            var panel = new GameObject("Panel");
            panel.AddComponent<UIHapticTrigger>();
            var label = new GameObject("Label");
            label.transform.SetParent(panel.transform);
            PlayLoop.EnterPlayMode();

            // The label has no trigger of its own, only its parent panel does, and no pulse
            // results.
            ray.uiHoverEntered.Invoke(new UIHoverEventArgs { uiObject = label });
            // The panel does carry a trigger, but exits were built with m_playExit false.
            ray.uiHoverExited.Invoke(new UIHoverEventArgs { uiObject = panel });
            // The amplitude is changed after play mode began. The enter that follows on a
            // triggered panel sends nothing, so the feedback reads m_enter when each hover
            // happens.
            Set(feedback, "m_enter", new HapticImpulseData { amplitude = 0f, duration = 0.05f });
            ray.uiHoverEntered.Invoke(new UIHoverEventArgs { uiObject = panel });

            // A single empty check covers all three cases above.
            Assert.Empty(player.sentImpulses);
        }

        // From the host: the hand's contacts monitor, wired into the contact haptics of the shipped rig's right controller,
        // pulses that controller once when the hand's first contacts start (box and wall overlap the hand: the server reports both).
        [Fact]
        public void TheFirstContactOfTheWatchedHandPulsesTheControllerOnce()
        {
            using var server = PhysicsServer.Server.Start(6162, "xsm");
            string Body(string name, string position) => string.Join("|", "menu", "GameObject/3D Object/Cube", "set", "Cube/GameObject.m_Name", name,
                "set", name + "/Transform.m_LocalPosition", position, "select", name, "menu", "Component/XDE/Bodies/Xde Rigid Body", "menu", "Component/XDE/Bodies/Xde Mesh Collider");
            // The server port goes into the client settings asset. An empty object gets the XDE
            // scene, the rule sets and the groups monitor, and a scene context registers the XDE
            // installer as its only mono installer. Box and Wall sit 0.5 m either side of Hand, so
            // each overlaps the hand by half a cube. The hand's contacts monitor watches its own
            // body and feeds the right controller's contact haptics.
            string commands = string.Join("|", "--project", Project, "set", "Assets/Resources/XsmClientSettings.asset/ClientSettings.desc.connection.serverPort", "6162",
                "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Xde Scene", "menu", "Component/XDE/Collision/Xde Collision Rule Set",
                "menu", "Component/XDE/Collision/Xde Contact Rule Set", "menu", "Component/XDE/Collision/Xde Collision Groups Monitor",
                "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                "set", "SceneContext/SceneContext._monoInstallers.Array.size", "1", "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext",
                Body("Hand", "0,0,0"), "menu", "Component/XDE/Collision/Xde Contacts Monitor", "set", "Hand/XdeContactsMonitor.bodyA", "Hand/XdeRigidBody",
                Body("Box", "0.5,0,0"), Body("Wall", "-0.5,0,0"),
                "place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab", "select", "Right Controller",
                "menu", "Component/Scripts/Interact.Immersion.Interaction/XdeContactHaptics", "set", "Right Controller/XdeContactHaptics.m_contactMonitors.Array.size", "1",
                "set", "Right Controller/XdeContactHaptics.m_contactMonitors.Array.data[0]", "Hand/XdeContactsMonitor",
                "set", "Right Controller/XdeContactHaptics.m_hapticImpulsePlayer", "Right Controller/HapticImpulsePlayer", "play", "1", "wait", "2");
            string output = Host(commands.Split('|'));
            // Two overlapping bodies and 2 s of play still yield exactly one matching line.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "Haptic impulse on Right Controller: amplitude 0.1, duration 0.1 s"));
        }

        // From the host, on the shipped rig: the teleport ray pulses the right controller as it comes onto the floor (a
        // target, valid) and leaves it (invalid); walking with the left stick on a character controller pulses both controllers
        // on landing and then per metre walked.
        [Fact]
        public void TheTeleportRaysValidityAndWalkingPulseTheControllers()
        {
            // This local Set hides the statically imported Set inside this method. It returns a
            // "set" command string instead of writing a field.
            string Set(string field, string value) => string.Join("|", "set", field, value);
            // Physics servers are disabled and a plane serves as the floor. Teleport haptics are
            // tuned to amplitude 0.2 for a target, 0.3 for valid and 0.6 for invalid. Locomotion
            // haptics send to both controllers. The controller at 1 m, pitched 45° down, aims at
            // the floor. The thumbstick click then starts aiming, and the pose pitched 10° up
            // takes the ray off it.
            string output = Host(string.Join("|", "--project", Project, "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab",
                Set("PhysicsManager/StartServers.m_Enabled", "false"), "menu", "GameObject/3D Object/Plane",
                "place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab", "select", "Right Controller", "menu", "Component/Scripts/Interact.Immersion.Locomotion/TeleportationHaptics",
                Set("Right Controller/TeleportationHaptics.m_raycastSource", "Teleport Ray/TeleportationRaycastSource"),
                Set("Right Controller/TeleportationHaptics.m_player", "Right Controller/HapticImpulsePlayer"), Set("Right Controller/TeleportationHaptics.m_validityImpulse.m_Amplitude", "0.3"),
                Set("Right Controller/TeleportationHaptics.m_invalidityImpulse.m_Amplitude", "0.6"), Set("Right Controller/TeleportationHaptics.m_targetImpulse.m_Amplitude", "0.2"),
                "select", "Locomotion", "menu", "Component/Scripts/Interact.Immersion.Locomotion/LocomotionHaptics",
                Set("Locomotion/LocomotionHaptics.m_leftHapticImpulse", "Left Controller/HapticImpulsePlayer"), Set("Locomotion/LocomotionHaptics.m_rightHapticImpulse", "Right Controller/HapticImpulsePlayer"),
                "xr", "connect", "Quest", "xr", "head", "pose", "0,1.7,0", "0,0,0", "xr", "right", "pose", "0.2,1,0", "45,0,0", "play", "1", "xr", "right", "thumbstickClicked", "1",
                "play", "2", "xr", "right", "pose", "0.2,1,0", "-10,0,0", "play", "2", "xr", "right", "thumbstickClicked", "0", "xr", "left", "thumbstick", "0,1", "play", "50").Split('|'));
            // Fixes the order: target and validity pulses come before the pose change, and the
            // invalidity pulse comes after the next play. The text starts mid-line, after the
            // "Haptic impulse on " prefix.
            Assert.Contains("Right Controller: amplitude 0.2, duration 0 s\nHaptic impulse on Right Controller: amplitude 0.3, duration 0 s\n> xr right pose 0.2,1,0 -10,0,0\n"
                + "> play 2\nHaptic impulse on Right Controller: amplitude 0.6", output);
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(output, "Haptic impulse on Left Controller: amplitude 0.1, duration 0.08 s").Count); // landing, then at 1 m/s, then 3 m/s
        }
    }
}
