using System;
using System.IO;
using System.Linq;
using Program.Tests.RalmeTorHandTests;
using RalmeTor.Core;
using RalmeTor.Hand;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // Inputs are recorded and replayed through the server's input recorder.
    public class InputReplayTests : World
    {
        // A right hand tracked by its ART device (the server's stand-in); returns its palm.
        internal static XdeRigidBody Hand(XdeScene scene)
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

        // The user's hand on the tracker (the server's HoldDevice): at (0.5, 1.5, 0.3) once the recorder records, back at rest once it stops.
        internal static System.Threading.Tasks.Task MoveWhileRecording(PhysicsServer.Server server, Func<RecordState> state) => System.Threading.Tasks.Task.Run(() =>
        {
            foreach (var (awaited, p) in new[] { (RecordState.Recording, new[] { 0.5, 1.5, 0.3 }), (RecordState.Idle, new double[3]) })
            {
                for (var watch = System.Diagnostics.Stopwatch.StartNew(); state() != awaited && watch.ElapsedMilliseconds < 20000;)
                    System.Threading.Thread.Sleep(5);
                server.Scene.HoldDevice(server.Scene.Components.Single(c => c.type == "hand/ARTHandDevice").id, p, new double[] { 0, 0, 0, 1 });
                System.Threading.Thread.Sleep(500);
            }
        });

        // The palm's places in the host's trees.
        internal static string[] Palm(string output) => output.Split('\n').Where(l => l.Trim().StartsWith("Right Palm ")).Select(l => l.Split(" [")[0].Trim().Substring(11)).ToArray();

        // From the host: the inspector's buttons in play mode record the device's move (the user's hand on the tracker: the
        // server's HoldDevice once recording) and save it; in the next run they load it (after a missing file, an error) and replay
        // it, and the hand goes there.
        [Fact]
        public void ATrackedHandRecordedWhileItsDeviceMovesIsReplayedFromTheSavedFile()
        {
            using var server = PhysicsServer.Server.Start(5817, "xsm");
            Hand(SimulationTests.NewScene(5817));
            var replay = new GameObject("replay").AddComponent<XdeInputReplay>();
            string file = Path.Combine(Project, "hand.msgpack");
            string[] Click(string button) => new[] { "inspect", "replay", "XdeInputReplay", "click", button, "inspect", "replay", "XdeInputReplay", "wait", "1" };
            var user = MoveWhileRecording(server, () => replay.state);
            Host(new[] { "play", "5", "wait", "2" }
                .Concat(Click("Record...")).Concat(Click("Stop Recording")).Concat(new[] { "file", file }).Concat(Click("Save recorded data...")).ToArray());
            Assert.True(user.IsCompleted && File.Exists(file));
            // a missing file is an error, and the buttons are back
            string output = Host(new[] { "play", "5", "wait", "2", "tree", "file", Path.Combine(Project, "missing.msgpack") }.Concat(Click("Load recorded data..."))
                .Concat(new[] { "file", file }).Concat(Click("Load recorded data...")).Concat(Click("Replay inputs - no restore")).Concat(new[] { "tree" }).ToArray());
            Assert.Contains("Error while loading replay data", output);
            Assert.Equal(new[] { "(0, 0, 0)", "(0.5, 1.5, 0.3)" }, Palm(output));
        }

        // From the host: a record file that is not replay data fails the server's load; the inspector tells the error and
        // shows its buttons again.
        [Fact]
        public void ACorruptRecordFileIsAnErrorAndTheButtonsComeBack()
        {
            using var server = PhysicsServer.Server.Start(5818, "xsm");
            SimulationTests.NewScene(5818);
            new GameObject("replay").AddComponent<XdeInputReplay>();
            string file = Path.Combine(Project, "corrupt.msgpack");
            File.WriteAllText(file, "not replay data");
            string output = Host("play", "5", "wait", "2", "file", file, "inspect", "replay", "XdeInputReplay", "click", "Load recorded data...",
                "inspect", "replay", "XdeInputReplay", "wait", "1", "inspect", "replay", "XdeInputReplay", "wait", "1", "inspect", "replay", "XdeInputReplay");
            Assert.Contains("Error while loading replay data", output);
            Assert.Contains("[Load recorded data...]", output.Split("> inspect").Last());
        }
    }
}
