/*
 * Tests XdeVirtuose's inspector through the editor host. A button queued with PressButton takes
 * effect only when the next DrawInspector draws the target. The first test sets the base frame
 * offline. The second starts a physics server on port 6120 and builds a scene on it with the
 * haptic installer added. It then enters play mode and waits for an active simulation before
 * sending gains. Last, it reads the gains back from the server's own copy of the device component.
 */
using System.Linq;
using MessagePack;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Haptic;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.XdeEditorHapticTests
{
    // Editor side: the haptic arm inspectors set the arm's base frame from a preset and send its gains to the server's device.
    public class HapticInspectorTests : World
    {
        [Fact]
        public void ThePresetTurnsTheVirtuoseUpsideDownKeepingItsRotationAroundY()
        {
            var virtuose = new GameObject("virtuose").AddComponent<XdeVirtuose>();
            // Only the X angle is expected to change: -90 becomes 90, while 30 and 5 stay as they
            // were.
            virtuose.baseFrame = new Vector3(-90, 30, 5);

            EditorHost.PressButton("UPSIDE DOWN");
            EditorHost.DrawInspector(virtuose);

            Assert.Equal(new Vector3(90, 30, 5), virtuose.baseFrame);
            Assert.Contains("Change XDE Virtuose", EditorHost.UndoSteps);
        }

        [Fact]
        public void SendGainsSetsTheGainsOfTheServersVirtuose()
        {
            using var server = PhysicsServer.Server.Start(6120, "xsm");
            var scene = SimulationTests.NewScene(6120);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            // Append keeps the scene context's existing installers and adds HapticInstaller after
            // them; the result is written back as a new array.
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<HapticInstaller>()).ToArray();
            var virtuose = new GameObject("virtuose").AddComponent<XdeVirtuose>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            virtuose.kt = 800;
            EditorHost.PressButton("Send Gains");
            EditorHost.DrawInspector(virtuose);

            // The device is looked up on the server by type, and the test expects exactly one.
            var device = server.Scene.Components.Single(c => c.type == "haptic/VirtuoseCartesian");
            SimulationTests.PlayUntil(() => server.Scene.Get(device.id).values.ContainsKey("gains"));
            // The gains reach the server asynchronously, so play continues until a gains entry
            // appears. Only kt was set, to 800. The other three values are what the component
            // holds as created, and they arrive in the same array.
            Assert.Equal(new[] { 800.0, 20, 3, 0.25 }, MessagePackSerializer.Deserialize<double[]>(server.Scene.Get(device.id).values["gains"]));
        }
    }
}
