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
    // J8: hovering UI that carries a haptic trigger pulses the controller (the stand-in player records the pulses).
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
    }
}
