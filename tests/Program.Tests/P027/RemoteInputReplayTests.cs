using System.Collections.Generic;
using System.Threading.Tasks;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N2: the device inputs the server records reach the remote replay's data handler, and the handler's data, sent back on replay, move the hand again.
    public class RemoteInputReplayTests : World
    {
        class Frames : RemoteRecordDataHandler
        {
            public readonly List<byte[]> recorded = new List<byte[]>();
            public readonly Queue<byte[]> toReplay = new Queue<byte[]>();
            public int starts, replayStarts, sent;
            public override void OnStartRecord() { starts++; }
            public override void OnRecord(byte[] data) { recorded.Add(data); }
            public override void OnStartReplay() { replayStarts++; foreach (var d in recorded) toReplay.Enqueue(d); }
            public override byte[] OnReplay() { if (toReplay.Count == 0) return null; sent++; return toReplay.Dequeue(); }
            public override int FrameCount() { return recorded.Count; }
        }

        static void Run(Task task) { SimulationTests.PlayUntil(() => task.IsCompleted); Assert.True(task.IsCompletedSuccessfully); }

        [Fact]
        public void TheHandlerKeepsTheRecordedDeviceInputsAndSendsThemBackOnReplay()
        {
            using var server = PhysicsServer.Server.Start(6211, "xsm");
            var scene = SimulationTests.NewScene(6211);
            var go = new GameObject("remote replay");
            var handler = go.AddComponent<Frames>();
            var replay = go.AddComponent<XdeRemoteInputReplay>();
            replay.dataHandler = handler;
            var (palm, hold) = InputReplayTests.TrackedHand(server, scene);

            Run(replay.StartRecordingAsync());
            Assert.Equal((1, RecordState.Recording), (handler.starts, replay.state));
            var recorded = new Vector3(0.5f, 1.5f, 0.3f);
            hold(recorded);
            SimulationTests.PlayUntil(() => handler.recorded.Count > 0);
            Run(replay.StopRecordingAsync());
            Assert.Equal(RecordState.Idle, replay.state);
            hold(Vector3.zero);

            Run(replay.ReplayAsync(false));
            Assert.Equal((1, RecordState.Playing), (handler.replayStarts, replay.state));
            SimulationTests.PlayUntil(() => Vector3.Distance(palm.transform.position, recorded) < 1e-3f);
            Assert.Equal(handler.recorded.Count, handler.sent);
            Assert.True(Vector3.Distance(palm.transform.position, recorded) < 1e-3f);
        }
    }
}
