using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N2: inputs are recorded and replayed through the server's input recorder.
    public class InputReplayTests : World
    {
        [Fact]
        public void RecordingAndReplayGoThroughTheServersRecorder()
        {
            using var server = PhysicsServer.Server.Start(5817, "xsm");
            var scene = SimulationTests.NewScene(5817);
            var replay = new GameObject("replay").AddComponent<XdeInputReplay>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            replay.StartRecording();
            SimulationTests.PlayUntil(() => replay.state == RecordState.Recording);
            replay.Replay(true);
            SimulationTests.PlayUntil(() => replay.state == RecordState.Playing);
            Assert.Equal(RecordState.Playing, replay.state);
            Assert.Contains(server.Scene.Components, c => c.type == "core/LocalInputRecorder");
        }
    }
}
