using Interact.Immersion.Interaction;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.XR.Interaction.Toolkit.Feedback;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Haptics;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.UI;
using Xunit;
using static Program.Tests.P006.DesktopDragTests;

namespace Program.Tests.P006
{
    // J8: hovering UI that carries a haptic trigger, or a contact of a watched hand, pulses the controller (the stand-in
    // player records the pulses).
    public class HapticTests : World
    {
        static UIHapticFeedback Feedback(out XRRayInteractor ray, out HapticImpulsePlayer player, float enterAmplitude, bool playExit)
        {
            var controller = new GameObject("Controller");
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
            Feedback(out var ray, out var player, 0.6f, false);
            var button = new GameObject("Button");
            button.AddComponent<UIHapticTrigger>();
            PlayLoop.EnterPlayMode();

            ray.uiHoverEntered.Invoke(new UIHoverEventArgs { uiObject = button });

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

            ray.uiHoverEntered.Invoke(new UIHoverEventArgs { uiObject = label });
            ray.uiHoverExited.Invoke(new UIHoverEventArgs { uiObject = panel });
            Set(feedback, "m_enter", new HapticImpulseData { amplitude = 0f, duration = 0.05f });
            ray.uiHoverEntered.Invoke(new UIHoverEventArgs { uiObject = panel });

            Assert.Empty(player.sentImpulses);
        }

        // J8: a contact of the hand a contact monitor watches pulses the controller once, when the first contact starts.
        [Fact]
        public void TheFirstContactOfTheWatchedHandPulsesTheControllerOnce()
        {
            using var server = PhysicsServer.Server.Start(6162, "xsm");
            var scene = P027.SimulationTests.NewScene(6162);
            scene.gameObject.AddComponent<RalmeTor.Core.Collision.Monitoring.XdeCollisionGroupsMonitor>();
            var hand = P027.SimulationRuleTests.Body("hand", Vector3.zero);
            var box = P027.SimulationRuleTests.Body("box", 0.5f * Vector3.right); // box and wall overlap the hand: the server reports both contacts
            var wall = P027.SimulationRuleTests.Body("wall", 0.5f * Vector3.left);
            foreach (var body in new[] { hand, box, wall }) // their collider meshes, as the Component menu's Reset sets them
                body.GetComponent<RalmeTor.Core.XdeMeshCollider>().Reset();
            var contacts = hand.gameObject.AddComponent<RalmeTor.Core.Collision.Monitoring.XdeContactsMonitor>();
            contacts.bodyA = hand;
            int started = 0;
            contacts.OnBodyCollisionStart += _ => started++;
            var controller = new GameObject("Controller");
            controller.SetActive(false);
            var player = controller.AddComponent<HapticImpulsePlayer>();
            var haptics = controller.AddComponent<XdeContactHaptics>();
            Set(haptics, "m_contactMonitors", new System.Collections.Generic.List<RalmeTor.Core.Collision.Monitoring.XdeContactsMonitor> { contacts });
            Set(haptics, "m_hapticImpulsePlayer", player);
            controller.SetActive(true);
            PlayLoop.EnterPlayMode();
            P027.SimulationTests.PlayUntil(() => started == 2);
            for (int i = 0; i < 5; i++)
                PlayLoop.Frame();
            var pulse = Assert.Single(player.sentImpulses);
            Assert.Equal(0.1f, pulse.amplitude);
        }
    }
}
