using System.IO;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Core.Utils;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N3: a multi exporter records several objects to one CSV each in its export folder and replays them together.
    public class MultiExporterTests : World
    {
        static XdeCustomExporter Exporter(string name)
        {
            var exporter = new GameObject(name).AddComponent<XdeCustomExporter>();
            exporter.recordTimeStep = 0.01f;
            return exporter;
        }

        [Fact]
        public void SeveralObjectsAreRecordedToTheirOwnFilesAndReplayedTogether()
        {
            using var server = PhysicsServer.Server.Start(6212, "xsm");
            var scene = SimulationTests.NewScene(6212);
            XdeCustomExporter arm = Exporter("arm"), hand = Exporter("hand");
            var multi = new GameObject("exporters").AddComponent<XdeMultiCustomExporter>();
            multi.exporters.AddRange(new[] { arm, hand });
            string folder = Path.Combine(Project, "records");
            multi.SetExportFolder(folder);
            int started = 0;
            bool ended = false;
            multi.RecordStarted += () => started++;
            multi.ReplayEnded += () => ended = true;
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            // one exporter already at work: none is started
            hand.StartRecording();
            multi.StartRecording();
            Assert.False(arm.IsRecording);
            hand.StopRecording();

            multi.StartRecording();
            Assert.True(arm.IsRecording && hand.IsRecording && multi.IsRecording);
            Assert.Equal(1, started);
            for (int i = 0; i < 5; i++)
                PlayLoop.Frame();
            multi.StopRecording();
            Assert.Equal(new[] { "arm.csv", "hand.csv" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.All(new[] { arm, hand }, e => Assert.True(File.ReadAllLines(e.recordFile).Length > 2));

            multi.StartReplaying();
            Assert.True(arm.IsReplaying && hand.IsReplaying);
            SimulationTests.PlayUntil(() => ended);
            Assert.True(ended);
        }
    }
}
