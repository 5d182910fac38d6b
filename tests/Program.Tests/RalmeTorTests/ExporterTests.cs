/*
 * Tests for the custom exporter. One records ten frames at a 0.01 s step into a CSV under the
 * project, checks the header and that the timestamps rise, then replays until ReplayEnded fires.
 * The other replays a file with only a header and expects the end after one frame.
 */
using System.IO;
using System.Linq;
using RalmeTor.Core.Utils;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A custom exporter records time-stamped CSV lines while frames run, then replays them to the end.
    public class ExporterTests : World
    {
        [Fact]
        public void ARecordingIsTimeStampedAndReplayedToItsEnd()
        {
            var exporter = new GameObject("exporter").AddComponent<XdeCustomExporter>();
            exporter.recordFile = Path.Combine(Project, "records", "run.csv");
            exporter.recordTimeStep = 0.01f;
            PlayLoop.EnterPlayMode();
            exporter.StartRecording();
            for (int i = 0; i < 10; i++)
                PlayLoop.Frame();
            exporter.StopRecording();

            var lines = File.ReadAllLines(exporter.recordFile);
            Assert.Equal("Time;", lines[0]);
            // Each data line is a single timestamp followed by ';', which is trimmed before
            // parsing; ten frames must yield at least 5 stamps, in ascending order.
            var stamps = lines.Skip(1).Select(l => float.Parse(l.TrimEnd(';'))).ToList();
            Assert.True(stamps.Count >= 5);
            Assert.Equal(stamps.OrderBy(s => s), stamps);

            bool ended = false;
            exporter.ReplayEnded += () => ended = true;
            exporter.StartReplaying();
            // Runs at most 100 frames, stopping as soon as the replay reports its end.
            for (int i = 0; i < 100 && !ended; i++)
                PlayLoop.Frame();
            Assert.True(ended);
        }

        [Fact]
        public void ARecordingStoppedBeforeItsFirstLineReplaysAndEnds()
        {
            var exporter = new GameObject("exporter").AddComponent<XdeCustomExporter>();
            exporter.recordFile = Path.Combine(Project, "records", "empty.csv");
            PlayLoop.EnterPlayMode();
            exporter.StartRecording();
            exporter.StopRecording(); // the file holds its header only

            bool ended = false;
            exporter.ReplayEnded += () => ended = true;
            exporter.StartReplaying();
            PlayLoop.Frame();
            Assert.True(ended);
        }
    }
}
