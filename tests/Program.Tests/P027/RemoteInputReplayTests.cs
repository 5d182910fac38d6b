using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MessagePack;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N2: the server's recorded device data reaches the remote replay's data handler, and the handler's data goes back on replay.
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
        public void RecordedDeviceDataIsHandedToTheHandlerAndSentBackOnReplay()
        {
            using var server = PhysicsServer.Server.Start(6211, "xsm");
            var scene = SimulationTests.NewScene(6211);
            var go = new GameObject("remote replay");
            var handler = go.AddComponent<Frames>();
            var replay = go.AddComponent<XdeRemoteInputReplay>();
            replay.dataHandler = handler;
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var recorder = server.Scene.Components.Single(c => c.type == "core/RemoteInputRecorder");
            recorder.values["record_data"] = MessagePackSerializer.Serialize(new byte[] { 1, 2, 3 });

            Run(replay.StartRecordingAsync());
            Assert.Equal((1, RecordState.Recording), (handler.starts, replay.state));
            SimulationTests.PlayUntil(() => handler.recorded.Count >= 2);
            Run(replay.StopRecordingAsync());
            Assert.Equal(RecordState.Idle, replay.state);
            Assert.All(handler.recorded, d => Assert.Equal(new byte[] { 1, 2, 3 }, d));
            int frames = handler.recorded.Count;

            Run(replay.ReplayAsync(false));
            Assert.Equal((1, RecordState.Playing), (handler.replayStarts, replay.state));
            SimulationTests.PlayUntil(() => replay.replayCompletion >= 1f);
            Assert.Equal(frames, handler.sent);
            Assert.Equal(1f, replay.replayCompletion, 3);
        }
    }
}
