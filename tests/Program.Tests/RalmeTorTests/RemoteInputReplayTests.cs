using System.Collections.Generic;
using System.Linq;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // The device inputs the server records reach the remote replay's data handler, and the handler's data, sent back on replay, move the hand again.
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

        // From the host: the inspector's buttons in play mode record while the device moves (the user's hand on the tracker: the
        // server's HoldDevice once recording, back to rest once stopped), then replay the handler's data, and the hand goes there again.
        [Fact]
        public void TheHandlerKeepsTheRecordedDeviceInputsAndSendsThemBackOnReplay()
        {
            using var server = PhysicsServer.Server.Start(6211, "xsm");
            var scene = SimulationTests.NewScene(6211);
            var go = new GameObject("remote replay");
            var handler = go.AddComponent<Frames>();
            var replay = go.AddComponent<XdeRemoteInputReplay>();
            replay.dataHandler = handler;
            InputReplayTests.Hand(scene);
            _ = InputReplayTests.MoveWhileRecording(server, () => replay.state);
            string[] Click(string button) => new[] { "inspect", "remote replay", "XdeRemoteInputReplay", "click", button, "inspect", "remote replay", "XdeRemoteInputReplay", "wait", "1" };
            string output = Host(new[] { "play", "5", "wait", "2" }.Concat(Click("Record...")).Concat(Click("Stop Recording")).Concat(new[] { "tree" })
                .Concat(Click("Replay inputs - no restore")).Concat(new[] { "tree" }).ToArray());
            Assert.Equal((1, 1), (handler.starts, handler.replayStarts));
            Assert.NotEmpty(handler.recorded);
            Assert.Equal(handler.recorded.Count, handler.sent);
            Assert.Equal(new[] { "(0, 0, 0)", "(0.5, 1.5, 0.3)" }, InputReplayTests.Palm(output));
        }
    }
}
