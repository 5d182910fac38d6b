/*
 * Tests the haptic device components against a running physics server, with HapticInstaller
 * appended to the scene context. Matchers map a button code and state to a MethodCaller, and a
 * Counter whose calls field counts each Hit checks which events fire. Most button events are fed
 * straight into the device's OnButtonChanged. In the attach test, a button state set on the server
 * triggers XdeHapticManipulator.Attach, and the server reports the carried box touching a wall.
 * The info display tests write the arm's values on the server component and read the UI text, and
 * a theory checks the alarm messages.
 */
using System.Linq;
using MessagePack;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.UI;
using RalmeTor.Haptic;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorHapticTests
{
    // A Raptor arm uploaded through HapticInstaller; its button changes call the methods its matcher binds, its info is shown;
    // a Virtuose arm stand-in (the server's device) attaches a body to its haptic manipulator by a button and moves it.
    public class HapticTests : World
    {
        /// <summary>
        /// Target for MethodCaller. Hit takes no arguments, which matches arg_type "void", and
        /// calls records how many times it ran.
        /// </summary>
        public class Counter : MonoBehaviour
        {
            public int calls;
            public void Hit() => calls++;
        }

        /// <summary>
        /// Adds HapticInstaller after the context's own installers and uses the arm's own transform
        /// as its observation frame. The scene is returned through out so callers can wait on its
        /// SimulationState.
        /// </summary>
        static XdeRaptor Raptor(int port, out XdeScene scene)
        {
            scene = SimulationTests.NewScene(port);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<HapticInstaller>()).ToArray();
            var arm = new GameObject("raptor");
            var raptor = arm.AddComponent<XdeRaptor>();
            raptor.observationFrame = arm.transform;
            return raptor;
        }

        [Fact]
        public void AButtonPressOfTheMatchedRaptorCallsTheBoundMethod()
        {
            using var server = PhysicsServer.Server.Start(5963, "xsm");
            var raptor = Raptor(5963, out var scene);
            var counter = new GameObject("target").AddComponent<Counter>();
            var matcher = raptor.gameObject.AddComponent<XdeRaptorMatcher>();
            matcher.device = raptor;
            // One callback: button 2 in the PRESSED state calls Counter.Hit on the target object.
            matcher.callbacks = new[] { new XdeRaptorMatcher.XdeRaptorCallback { buttonCode = 2, eventCode = XdeDevice.ButtonState.PRESSED,
                caller = new MethodCaller { targetObject = counter.gameObject, targetComponent = counter, targetMethod = "Hit", arg_type = "void" } } };

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            Assert.Contains(server.Scene.Components, c => c.type == "haptic/RaptorCartesian");
            // the matcher learns its device's index (0 here) from the server a few frames later
            SimulationTests.PlayUntil(() => { raptor.OnButtonChanged(XdeDevice.DeviceType.RAPTOR, 0, 2, XdeDevice.ButtonState.PRESSED); return counter.calls > 0; });
            Assert.Equal(1, counter.calls);
            // another button, state, device index or device type does not call it
            raptor.OnButtonChanged(XdeDevice.DeviceType.RAPTOR, 0, 3, XdeDevice.ButtonState.PRESSED);
            raptor.OnButtonChanged(XdeDevice.DeviceType.RAPTOR, 0, 2, XdeDevice.ButtonState.RELEASED);
            raptor.OnButtonChanged(XdeDevice.DeviceType.RAPTOR, 1, 2, XdeDevice.ButtonState.PRESSED);
            raptor.OnButtonChanged(XdeDevice.DeviceType.VIRTUOSE, 0, 2, XdeDevice.ButtonState.PRESSED);
            // Each of the four events differs from the callback in one field only, and none of
            // them was counted.
            Assert.Equal(1, counter.calls);
        }

        [Fact]
        public void AButtonPressOfTheMatchedVirtuoseCallsTheBoundMethod()
        {
            using var server = PhysicsServer.Server.Start(5968, "xsm");
            var scene = SimulationTests.NewScene(5968);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<HapticInstaller>()).ToArray();
            var virtuose = new GameObject("virtuose").AddComponent<XdeVirtuose>();
            var counter = new GameObject("target").AddComponent<Counter>();
            var matcher = virtuose.gameObject.AddComponent<XdeVirtuoseMatcher>();
            matcher.device = virtuose;
            // The button code comes from XdeVirtuose.Button.Button1. The events below send code 1
            // and are expected to match it.
            matcher.callbacks = new[] { new XdeVirtuoseMatcher.XdeVirtuoseCallback { buttonCode = (int)XdeVirtuose.Button.Button1, eventCode = XdeDevice.ButtonState.PRESSED,
                caller = new MethodCaller { targetObject = counter.gameObject, targetComponent = counter, targetMethod = "Hit", arg_type = "void" } } };

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            Assert.Contains(server.Scene.Components, c => c.type == "haptic/VirtuoseCartesian");
            // the Virtuose's own adapter raises its buttons as VIRTUOSE events (UCVirtuose.UpdateButtons)
            SimulationTests.PlayUntil(() => { virtuose.OnButtonChanged(XdeDevice.DeviceType.VIRTUOSE, 0, 1, XdeDevice.ButtonState.PRESSED); return counter.calls > 0; });
            Assert.Equal(1, counter.calls);
            // Same index and button, but the RAPTOR device type, which this matcher ignores.
            virtuose.OnButtonChanged(XdeDevice.DeviceType.RAPTOR, 0, 1, XdeDevice.ButtonState.PRESSED);
            Assert.Equal(1, counter.calls);
        }

        [Fact]
        public void AVirtuoseButtonAttachesTheBodyToItsManipulatorWhichCarriesItOntoAWallItTouches()
        {
            using var server = PhysicsServer.Server.Start(6040, "xsm");
            var scene = SimulationTests.NewScene(6040);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<HapticInstaller>()).ToArray();
            var virtuose = new GameObject("virtuose").AddComponent<XdeVirtuose>();
            // Both bodies are built through host menu commands, so the box is looked up again by
            // name afterwards.
            Host(SimulationRuleTests.MenuBody("box", Vector3.zero).Concat(SimulationRuleTests.MenuBody("wall", new Vector3(0.5f, 1.75f, 0.25f))).ToArray());
            var box = GameObject.Find("box").GetComponent<XdeRigidBody>();
            var contacts = box.gameObject.AddComponent<XdeContactsMonitor>();
            // The contacts monitor takes its contacts from a groups monitor, which is added to the
            // scene object here.
            contacts.monitor = scene.gameObject.AddComponent<XdeCollisionGroupsMonitor>();
            contacts.bodyA = box;
            string touched = null;
            // Records the name of the body the box starts touching.
            contacts.OnBodyCollisionStart += other => touched = other.name;
            var manipulator = new GameObject("manipulator").AddComponent<XdeHapticManipulator>();
            manipulator.device = virtuose;
            manipulator.targetRigidBody = box;
            var matcher = virtuose.gameObject.AddComponent<XdeVirtuoseMatcher>();
            matcher.device = virtuose;
            // Button 1 in the PRESSED state calls the manipulator's Attach, so the attach is
            // driven by the device's buttons rather than by a direct call.
            matcher.callbacks = new[] { new XdeVirtuoseMatcher.XdeVirtuoseCallback { buttonCode = 1, eventCode = XdeDevice.ButtonState.PRESSED,
                caller = new MethodCaller { targetObject = manipulator.gameObject, targetComponent = manipulator, targetMethod = "Attach", arg_type = "void" } } };

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            // Waits for the device index, so the button set on the server later is matched against
            // a known index.
            var index = virtuose.GetDeviceIndexAsync();
            SimulationTests.PlayUntil(() => index.IsCompleted);
            long arm = server.Scene.Components.Single(c => c.type == "haptic/VirtuoseCartesian").id;
            var held = new Vector3(0.5f, 1, 0.25f);
            // The rotation is the identity, so only the position matters here.
            server.Scene.HoldDevice(arm, new double[] { held.x, held.y, held.z }, new double[] { 0, 0, 0, 1 });
            SimulationTests.PlayUntil(() => Vector3.Distance(virtuose.virtuosePosition.position, held) < 1e-4f);
            Assert.Equal(Vector3.zero, box.transform.position); // not attached yet

            // Button values are listed from index 0, so 0, 1 presses button 1 only, the one bound
            // to Attach.
            server.Scene.SetButtons(arm, 0, 1);
            SimulationTests.PlayUntil(() => Vector3.Distance(box.transform.position, held) < 1e-3f);
            Assert.True(Vector3.Distance(box.transform.position, held) < 1e-3f);
            // The attached body must be the very object that was targeted.
            Assert.Same(box, manipulator.AttachedRigidBody);
            SimulationTests.PlayUntil(() => touched != null); // carried onto the wall: the server reports their contact
            Assert.Equal("wall", touched);
        }

        [Fact]
        public void TheInfoDisplayShowsTheConnectedArmsVersionsAndButtons()
        {
            using var server = PhysicsServer.Server.Start(5964, "xsm");
            var raptor = Raptor(5964, out var scene);
            var display = raptor.gameObject.AddComponent<XdeRaptorInfoDisplay>();
            display.device = raptor;
            display.localGuiText = new GameObject("text").AddComponent<UnityEngine.UI.Text>();

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var arm = server.Scene.Components.Single(c => c.type == "haptic/RaptorCartesian");
            // The arm's state is written into the server component's values, encoded with
            // MessagePack like the other values.
            arm.values["version"] = MessagePackSerializer.Serialize("raptor 2.1");
            arm.values["connected"] = MessagePackSerializer.Serialize(true);
            arm.values["trigger"] = MessagePackSerializer.Serialize(0.75);
            // The values 0, 0, 1, 0, 1 press buttons 2 and 4, which the display lists as "2, 4, ".
            server.Scene.SetButtons(arm.id, 0, 0, 1, 0, 1);
            var start = display.StartAsync();
            // Waits for the trigger line to appear, not only for StartAsync to finish.
            SimulationTests.PlayUntil(() => start.IsCompleted && display.localGuiText.text.Contains("Trigger: 0.750"));

            Assert.StartsWith("raptor 2.1\n", display.localGuiText.text);
            Assert.Contains("Buttons (DEFAULT): 2, 4, \n", display.localGuiText.text);
            // The trigger value 0.75 is shown with three decimals as 0.750.
            Assert.Contains("Trigger: 0.750", display.localGuiText.text);
        }

        [Fact]
        public void TheInfoDisplayStaysEmptyWhileTheArmIsNotConnected()
        {
            using var server = PhysicsServer.Server.Start(5965, "xsm");
            var raptor = Raptor(5965, out var scene);
            var display = raptor.gameObject.AddComponent<XdeRaptorInfoDisplay>();
            display.device = raptor;
            display.localGuiText = new GameObject("text").AddComponent<UnityEngine.UI.Text>();

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var start = display.StartAsync();
            SimulationTests.PlayUntil(() => start.IsCompleted);
            // No version or connected value was set on the server. Thirty extra frames give the
            // display time to write before the text is checked.
            for (int i = 0; i < 30; i++)
                PlayLoop.Frame();
            // Either null or an empty string counts as empty.
            Assert.True(string.IsNullOrEmpty(display.localGuiText.text));
        }

        /// <summary>
        /// Each code maps to one fixed message. 707 shows a message that names both an alarm and a
        /// function.
        /// </summary>
        [Theory]
        [InlineData(8, "Unknown error")]
        [InlineData(113, "VIRT_BOUND_SUP_AXE_2_3")]
        [InlineData(707, "Safety stop (emergency stop pressed) during ActivateForceFeedback")]
        [InlineData(499, "Init method failed (unknown error)")]
        [InlineData(599, "Device not calibrated")]
        public void RaptorAlarmCodesNameTheAlarmAndTheFunctionOfItsHundreds(int code, string message)
        {
            // GetAlarmMessage is static and needs no scene or server.
            Assert.Equal(message, XdeRaptor.GetAlarmMessage(code));
        }
    }
}
