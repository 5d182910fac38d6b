/*
 * Records two custom exporters through a multi exporter, once by host commands and inspector
 * buttons and once in code. Checks the files written and the replay's button state. Also checks
 * that recording refuses to start while one exporter is already busy.
 */
using System.IO;
using System.Linq;
using RalmeTor.Core.Utils;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A multi exporter records several objects to one CSV each in its export folder and replays them together.
    public class MultiExporterTests : World
    {
        static XdeCustomExporter Exporter(string name)
        {
            var exporter = new GameObject(name).AddComponent<XdeCustomExporter>();
            exporter.recordTimeStep = 0.01f;
            return exporter;
        }

        // From the host: the inspector picks the export folder; in play mode Begin Export records each exporter to its own CSV
        // until End Export, and Begin Replay replays them together to their end (the buttons to begin are drawn again).
        [Fact]
        public void SeveralObjectsAreRecordedToTheirOwnFilesAndReplayedTogether()
        {
            string folder = Path.Combine(Project, "records");
            // Exporter makes one named empty with an exporter at a 0.01 s step. Click inspects the
            // multi exporter, clicks a button and inspects again, so the output shows the buttons
            // drawn after the click.
            string[] Exporter(string name) => new[] { "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", name, "select", name,
                "menu", "Component/Scripts/RalmeTor.Core.Utils/XdeCustomExporter", "set", name + "/XdeCustomExporter.recordTimeStep", "0.01" };
            string[] Click(string button) => new[] { "inspect", "exporters", "XdeMultiCustomExporter", "click", button, "inspect", "exporters", "XdeMultiCustomExporter" };
            // The folder is passed with file ahead of the Select Folder click, and the recorded
            // CSVs are then looked for in it.
            string output = Host(Exporter("arm").Concat(Exporter("hand")).Concat(new[] { "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "exporters",
                "select", "exporters", "menu", "Component/Scripts/RalmeTor.Core.Utils/XdeMultiCustomExporter", "set", "exporters/XdeMultiCustomExporter.exporters.Array.size", "2",
                "set", "exporters/XdeMultiCustomExporter.exporters.Array.data[0]", "arm/XdeCustomExporter",
                "set", "exporters/XdeMultiCustomExporter.exporters.Array.data[1]", "hand/XdeCustomExporter", "file", folder })
                .Concat(Click("Select Folder")).Concat(new[] { "play", "2" }).Concat(Click("Begin Export")).Concat(new[] { "play", "5" }).Concat(Click("End Export"))
                .Concat(Click("Begin Replay")).Concat(new[] { "play", "50", "inspect", "exporters", "XdeMultiCustomExporter" }).ToArray());
            // One file per exporter, named after its object.
            Assert.Equal(new[] { "arm.csv", "hand.csv" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.All(Directory.GetFiles(folder), f => Assert.True(File.ReadAllLines(f).Length > 2));
            // replaying is the output from the last "play 50" on, and ended is the output of the
            // final inspection. The text before replaying holds the inspection made right after
            // Begin Replay.
            string replaying = output.Substring(output.LastIndexOf("> play 50")), ended = output.Substring(output.LastIndexOf("> inspect"));
            // During the replay the inspector draws End Replay. After 50 frames the replay has
            // reached its end and only the begin buttons are drawn again.
            Assert.Contains("[End Replay]", output.Substring(0, output.Length - replaying.Length));
            Assert.Contains("[Begin Replay]", ended);
            Assert.DoesNotContain("[End Replay]", ended);
        }

        [Fact]
        public void NoneStartsWhileOneOfItsExportersIsAtWork()
        {
            XdeCustomExporter arm = Exporter("arm"), hand = Exporter("hand");
            var multi = new GameObject("exporters").AddComponent<XdeMultiCustomExporter>();
            multi.exporters.AddRange(new[] { arm, hand });
            multi.SetExportFolder(Path.Combine(Project, "records"));
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            // With hand already recording, the multi exporter refuses to start, so arm is never
            // started either.
            hand.StartRecording();
            multi.StartRecording();
            Assert.False(arm.IsRecording || multi.IsRecording);
        }
    }
}
