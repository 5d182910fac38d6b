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
        // A right hand tracked by its ART device (the server's stand-in); returns its palm.
        static XdeRigidBody Hand(XdeScene scene)
        {
            SimulatedHandTests.AddHandInstaller(scene);
            var hand = SimulatedHandTests.ParametricHand("hand", false);
            var palm = SimulationRuleTests.Body("Right Palm", Vector3.zero);
            palm.transform.SetParent(hand.transform, false);
            var tracker = hand.gameObject.AddComponent<XdeHandTracker>();
            tracker.device = new GameObject("art").AddComponent<XdeArtHandDevice>();
            tracker.targetSkeleton = hand;
            tracker.UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType.ART);
            return palm;
        }

        // The hand in play mode; hold puts the device at a place and plays until the palm is there.
        internal static (XdeRigidBody palm, Action<Vector3> hold) TrackedHand(PhysicsServer.Server server, XdeScene scene)
        {
            var palm = Hand(scene);
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            long art = server.Scene.Components.Single(c => c.type == "hand/ARTHandDevice").id;
            return (palm, p =>
            {
                server.Scene.HoldDevice(art, new double[] { p.x, p.y, p.z }, new double[] { 0, 0, 0, 1 });
                SimulationTests.PlayUntil(() => Vector3.Distance(palm.transform.position, p) < 1e-3f);
            });
        }

        // From the host: the inspector's buttons in play mode record the device's move (the user's hand on the tracker: the
        // server's HoldDevice once recording) and save it; in the next run they load it and replay it, and the hand goes there.
        [Fact]
        public void ATrackedHandRecordedWhileItsDeviceMovesIsReplayedFromTheSavedFile()
        {
            using var server = PhysicsServer.Server.Start(5817, "xsm");
            Hand(SimulationTests.NewScene(5817));
            var replay = new GameObject("replay").AddComponent<XdeInputReplay>();
            string file = Path.Combine(Project, "hand.msgpack");
            string[] Inspect(string button) => new[] { "inspect", "replay", "XdeInputReplay", "click", button, "inspect", "replay", "XdeInputReplay", "wait", "1" };
            var user = System.Threading.Tasks.Task.Run(() =>
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < 20000 && replay.state != RecordState.Recording)
                    System.Threading.Thread.Sleep(5);
                server.Scene.HoldDevice(server.Scene.Components.Single(c => c.type == "hand/ARTHandDevice").id, new[] { 0.5, 1.5, 0.3 }, new double[] { 0, 0, 0, 1 });
            });
            Host(new[] { "play", "5", "wait", "2" }
                .Concat(Inspect("Record...")).Concat(Inspect("Stop Recording")).Concat(new[] { "file", file }).Concat(Inspect("Save recorded data...")).ToArray());
            Assert.True(user.IsCompleted && File.Exists(file));
            string output = Host(new[] { "play", "5", "wait", "2", "tree", "file", file }.Concat(Inspect("Load recorded data..."))
                .Concat(Inspect("Replay inputs - no restore")).Concat(new[] { "tree" }).ToArray());
            Assert.Equal(new[] { "(0, 0, 0)", "(0.5, 1.5, 0.3)" }, output.Split('\n').Where(l => l.Trim().StartsWith("Right Palm ")).Select(l => l.Split(" [")[0].Trim().Substring(11)));
        }
    }
}
