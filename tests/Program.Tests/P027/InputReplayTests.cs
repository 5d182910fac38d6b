using System;
using System.IO;
using System.Linq;
using Program.Tests.P021;
using RalmeTor.Core;
using RalmeTor.Hand;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N2: inputs are recorded and replayed through the server's input recorder.
    public class InputReplayTests : World
    {
        // A right hand tracked by its ART device (the server's stand-in), in play mode; hold puts the device at a place
        // and plays until the palm is there.
        internal static (XdeRigidBody palm, Action<Vector3> hold) TrackedHand(PhysicsServer.Server server, XdeScene scene)
        {
            SimulatedHandTests.AddHandInstaller(scene);
            var hand = SimulatedHandTests.ParametricHand("hand", false);
            var palm = SimulationRuleTests.Body("Right Palm", Vector3.zero);
            palm.transform.SetParent(hand.transform, false);
            var tracker = hand.gameObject.AddComponent<XdeHandTracker>();
            tracker.device = new GameObject("art").AddComponent<XdeArtHandDevice>();
            tracker.targetSkeleton = hand;
            tracker.UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType.ART);
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            long art = server.Scene.Components.Single(c => c.type == "hand/ARTHandDevice").id;
            return (palm, p =>
            {
                server.Scene.HoldDevice(art, new double[] { p.x, p.y, p.z }, new double[] { 0, 0, 0, 1 });
                SimulationTests.PlayUntil(() => Vector3.Distance(palm.transform.position, p) < 1e-3f);
            });
        }

        [Fact]
        public void ATrackedHandRecordedWhileItsDeviceMovesIsReplayedFromTheSavedFile()
        {
            using var server = PhysicsServer.Server.Start(5817, "xsm");
            var scene = SimulationTests.NewScene(5817);
            var replay = new GameObject("replay").AddComponent<XdeInputReplay>();
            var (palm, hold) = TrackedHand(server, scene);

            replay.StartRecording();
            SimulationTests.PlayUntil(() => replay.state == RecordState.Recording);
            var recorded = new Vector3(0.5f, 1.5f, 0.3f);
            hold(recorded);
            replay.StopRecording();
            SimulationTests.PlayUntil(() => replay.state == RecordState.Idle);
            string file = Path.Combine(Project, "hand.msgpack");
            var saved = replay.SaveReplayDataAsync(file);
            SimulationTests.PlayUntil(() => saved.IsCompleted);
            hold(Vector3.zero);
            var loaded = replay.LoadReplayDataAsync(file);
            SimulationTests.PlayUntil(() => loaded.IsCompleted);

            replay.Replay(false);
            SimulationTests.PlayUntil(() => Vector3.Distance(palm.transform.position, recorded) < 1e-3f);
            Assert.True(Vector3.Distance(palm.transform.position, recorded) < 1e-3f);
        }
    }
}
