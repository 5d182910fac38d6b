/*
 * Checks how the mode controller switches modes. Each test builds its modes and a controller from
 * scratch, with their fields filled in before their objects go active, and drives the controller
 * through button clicks, a queued teleport or direct calls. It then reads the controller's active
 * mode, hand and pause state, the modes' active flags and the enabled state of an input map.
 */
using Interact.Immersion.Modes;
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Host;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using Xunit;
using static Program.Tests.InteractImmersionTests.DesktopDragTests;

namespace Program.Tests.InteractImmersionTests
{
    // The menu's mode buttons switch the active mode; teleport stashes the mode it replaced and gives it back once the teleport ends.
    public class ModeMenuTests : World
    {
        /// <summary>
        /// Builds a mode and its menu button. The mode's object is left inactive, so what turns it
        /// on is the controller choosing it, as the teleport test checks for the starting grab
        /// mode.
        /// </summary>
        static T Mode<T>(string name, out HandedButton button) where T : Mode
        {
            button = new GameObject(name + " button").AddComponent<HandedButton>();
            var modeObject = new GameObject(name);
            // Unity defers Awake and OnEnable on an inactive object, so the mode never runs before
            // its button field is set.
            modeObject.SetActive(false);
            var mode = modeObject.AddComponent<T>();
            Set(mode, "m_button", button);
            return mode;
        }

        static ModeController Controller(Mode starting, params Mode[] modes)
        {
            // The menu object is inactive while the starting mode and list are set, and its
            // activation is what lets the controller start with both in place.
            var menu = new GameObject("Menu");
            menu.SetActive(false);
            var controller = menu.AddComponent<ModeController>();
            Set(controller, "m_startingMode", starting);
            Set(controller, "m_modes", modes);
            menu.SetActive(true);
            return controller;
        }

        /// <summary>
        /// A click with no event system behind it, delivered the way a UI pointer click reaches the
        /// button.
        /// </summary>
        static void Click(HandedButton button) => button.OnPointerClick(new PointerEventData(null));

        [Fact]
        public void TeleportButtonStashesTheGrabModeAndTheEndOfTheTeleportBringsItBack()
        {
            var rig = new GameObject("XR Origin");
            rig.AddComponent<Unity.XR.CoreUtils.XROrigin>();
            rig.AddComponent<XRBodyTransformer>();
            rig.AddComponent<LocomotionMediator>();
            // The provider carries out teleports through the rig's mediator and body transformer,
            // so all three go on the XR Origin.
            var provider = rig.AddComponent<TeleportationProvider>();
            var grab = Mode<GrabMode>("Grab", out _);
            var teleport = Mode<TeleportMode>("Teleport", out var teleportButton);
            Set(teleport, "m_teleportProvider", provider);
            var controller = Controller(grab, grab, teleport);
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            Assert.Same(grab, controller.ActiveMode);
            Assert.True(grab.gameObject.activeSelf);

            Click(teleportButton);
            Assert.Same(teleport, controller.ActiveMode);
            Assert.False(grab.gameObject.activeSelf);
            Assert.True(teleport.gameObject.activeSelf);

            // One frame is enough for the controller to end teleport and restore grab. The rig
            // itself only moves on the following frame, once the body transformer applies the
            // queued move.
            provider.QueueTeleportRequest(new TeleportRequest { destinationPosition = new Vector3(1, 0, 1) });
            PlayLoop.Frame();
            Assert.Same(grab, controller.ActiveMode);
            Assert.False(teleport.gameObject.activeSelf);
            PlayLoop.Frame();
            Assert.Equal(new Vector3(1, 0, 1), rig.transform.position);
        }

        [Fact]
        public void APausedControllerKeepsNewModesPausedAndTheActiveModeOnlyChangesHand()
        {
            var grab = Mode<GrabMode>("Grab", out var grabButton);
            var none = Mode<NoneMode>("None", out _);
            var controller = Controller(none, grab, none);
            int changes = 0;
            controller.OnModeChanged += _ => changes++;
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();

            // While paused, the controller keeps a newly enabled mode paused until it is resumed.
            controller.PauseMode();
            controller.EnableMode(InteractorHandedness.Left, grab);
            Assert.True(grab.IsPaused);
            controller.ResumeMode();
            Assert.False(grab.IsPaused);

            controller.EnableMode(InteractorHandedness.Right, grab);
            Assert.Equal(InteractorHandedness.Right, controller.Handedness);
            // The listener counts two changes here: the starting mode, then grab.
            Assert.Equal(2, changes); // the starting mode, then grab; moving grab to the other hand is no change

            // Nothing was stashed: neither grab nor none is a stashable mode.
            controller.Unstash();
            Assert.Same(grab, controller.ActiveMode);
        }

        [Fact]
        public void AModesInputMapIsOnOnlyWhileTheModeIsActive()
        {
            // An input asset with a single map, "None". It is on while the none mode is active and
            // off while grab is active.
            var inputs = UnityEngine.InputSystem.InputActionAsset.FromJson(
                "{\"name\":\"Menu\",\"maps\":[{\"name\":\"None\",\"actions\":[{\"name\":\"Point\",\"type\":\"Button\"}]}]}");
            var grab = Mode<GrabMode>("Grab", out _);
            var none = Mode<NoneMode>("None", out _);
            var controller = Controller(none, grab, none);
            Set(controller, "m_menuInputs", inputs);
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            Assert.True(inputs.FindActionMap("None").enabled);

            controller.EnableMode(InteractorHandedness.Right, grab);
            Assert.False(inputs.FindActionMap("None").enabled);
            controller.EnableMode(InteractorHandedness.Right, none);
            Assert.True(inputs.FindActionMap("None").enabled);
        }
    }
}
