/*
 * Covers ergonomics. An XdePostureCotation scores posture parameter 0 through a grid file read
 * when scoring starts. An exporter records scored postures to CSV and replays them into the
 * posture. The grid parser round-trips thresholds and scores. Host-driven tests check the shipped
 * pop-up and the decision tree inspector. A posture exporter writes all parameters while a server
 * simulation is active.
 */
using System.IO;
using System.Linq;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Ergo;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorErgoTests
{
    // A posture is scored from the XML scoring grid read at start, and the posture parameters are recorded to CSV.
    public class ErgoTests : World
    {
        /// <summary>
        /// One parameter named TrunkFlexion maps posture parameter 0 to score slot 0.
        /// </summary>
        static XdePostureCotation Cotation(string grid, out XdePosture posture)
        {
            var human = new GameObject("human");
            posture = human.AddComponent<XdePosture>();
            var cotation = human.AddComponent<XdePostureCotation>();
            cotation.posture = posture;
            cotation.gridFile = grid;
            cotation.parameters.Add(new XdeGenericPostureCotation.XdePostureCotationParameter { name = "TrunkFlexion", postureParameter = 0, scoreId = 0 });
            return cotation;
        }

        /// <summary>
        /// The grid has thresholds 20 and 60 and one score per space-separated word. With "1 2 4",
        /// a value below 20 scores 1, 20 up to 60 scores 2, and a value above 60 scores 4.
        /// </summary>
        string Grid(string scores)
        {
            string file = Path.Combine(Project, "grid.xml");
            File.WriteAllText(file, "<XdePostureCotationGrid><TrunkFlexion><Thresholds><T0 value=\"20\"/><T1 value=\"60\"/></Thresholds>"
                + "<Scores>" + string.Concat(scores.Split(' ').Select(s => "<S value=\"" + s + "\"/>")) + "</Scores></TrunkFlexion></XdePostureCotationGrid>");
            return file;
        }

        [Fact]
        public void APostureIsScoredByTheBandOfTheGridReadAtStart()
        {
            var cotation = Cotation(Grid("1 2 4"), out var posture);
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            // Scoring starts after the first frame, then each frame rescores.
            cotation.StartCotation();
            posture.parameters[0] = 70;
            PlayLoop.Frame();
            // 70 lies above 60, so it takes the third score, 4.
            Assert.Equal(4, cotation.scores[0]);
            posture.parameters[0] = 20;
            PlayLoop.Frame();
            // 20 scores 2, so a value equal to a threshold falls in the upper band.
            Assert.Equal(2, cotation.scores[0]);
        }

        [Fact]
        public void AGridWhoseScoresDoNotFillLinesTimesColumnsKeepsTheOldScores()
        {
            // Two scores cannot fill three lines by one column, so the file's scores are rejected
            // while its thresholds are still taken.
            var cotation = Cotation(Grid("1 2"), out var posture);
            cotation.parameters[0].lineThresholds = new[] { 45f };
            cotation.parameters[0].scores = new[] { new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(new[] { 3 }), new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(new[] { 5 }) };
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            cotation.StartCotation();
            posture.parameters[0] = 70;
            PlayLoop.Frame();
            // thresholds come from the file (3 lines), the scores stay the old ones: line 2 has no score
            Assert.Equal(new[] { 20f, 60f }, cotation.parameters[0].lineThresholds);
            // 70 falls in the third line, but the kept scores only have two lines, so the score
            // stays 0.
            Assert.Equal(0, cotation.scores[0]);
        }

        [Fact]
        public void TheExportedGridReadsBackTheSame()
        {
            // An empty grid file is used, so only the values set below matter.
            var cotation = Cotation("", out _);
            var p = cotation.parameters[0];
            p.lineThresholds = new[] { 10f, 30f };
            p.columnThresholds = new[] { 5f };
            // Two line thresholds give three lines and one column threshold gives two columns,
            // matching the 3 by 2 scores.
            p.scores = new[] { new[] { 1, 2 }, new[] { 3, 4 }, new[] { 5, 6 } }.Select(d => new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(d)).ToArray();
            // The out folder is not created by the test before the export.
            string file = Path.Combine(Project, "out", "grid.xml");
            XdePostureCotationGridParser.ExportCotationGrid(cotation, file);

            var other = Cotation("", out _);
            XdePostureCotationGridParser.ImportCotationGrid(other, file);
            Assert.Equal(p.lineThresholds, other.parameters[0].lineThresholds);
            Assert.Equal(p.columnThresholds, other.parameters[0].columnThresholds);
            Assert.Equal(p.scores.Select(s => s.data), other.parameters[0].scores.Select(s => s.data));
        }

        [Fact]
        public void ARecordedPostureIsReplayedAndScoredAgain()
        {
            var cotation = Cotation(Grid("1 2 4"), out var posture);
            var exporter = cotation.gameObject.AddComponent<XdePostureCotationExporter>();
            exporter.postureCotation = cotation;
            exporter.recordFile = Path.Combine(Project, "records", "posture.csv");
            exporter.recordTimeStep = 0.01f;
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            cotation.StartCotation();
            posture.parameters[0] = 70;
            exporter.StartRecording();
            for (int i = 0; i < 5; i++)
                PlayLoop.Frame();
            exporter.StopRecording();
            // On the last row, column 1 holds parameter 0 and column 47 holds its score.
            var row = File.ReadAllLines(exporter.recordFile).Last().Split(';');
            Assert.Equal(70f, float.Parse(row[1], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(4f, float.Parse(row[47], System.Globalization.CultureInfo.InvariantCulture));

            // Parameter 0 is reset so that the replay can be seen restoring 70.
            posture.parameters[0] = 0;
            bool ended = false;
            exporter.ReplayEnded += () => ended = true;
            exporter.StartReplaying();
            // Frames run until ReplayEnded fires, up to 100 of them.
            for (int i = 0; i < 100 && !ended; i++)
                PlayLoop.Frame();
            // One extra frame lets the replayed value be scored again.
            PlayLoop.Frame();
            Assert.True(ended);
            Assert.Equal(70, posture.parameters[0]);
            Assert.Equal(4, cotation.scores[0]);
        }

        // The shipped pop-up's buttons, clicked in the game view, start the shipped puppet's scoring, which colours its viewer's
        // skeleton mesh, and its CSV recording to the file name typed into the pop-up.
        [Fact]
        public void ThePopupsButtonsStartScoringAndRecordTheScoredPostureToCsv()
        {
            string csv = Path.Combine(Project, "records", "posture.csv");
            // The host places the puppet and pop-up prefabs, adds the exporter and viewer, and
            // links a manikin and the pop-up fields. It sets parameter 43 to 45, clicks start,
            // types the CSV name, and records over 10 played frames.
            string output = Host("place", "Assets/INTERACT/02_ERGONOMICS/Prefabs/ErgoPuppet.prefab", "select", "ErgoPuppet",
                "menu", "Component/Scripts/RalmeTor.Ergo/XdePostureCotationExporter", "menu", "Component/XDE/Ergo/Xde Posture Cotation Viewer",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "manikin", "select", "manikin", "menu", "Component/XDE/Human/Xde FullBody",
                "menu", "GameObject/3D Object/Cube", "set", "Cube/GameObject.m_Name", "waist", "parent", "waist", "manikin", "set", "ErgoPuppet/XdePosture.humanoid", "manikin/XdeFullBody",
                "place", "Assets/INTERACT/02_ERGONOMICS/Resources/Prefabs/ErgoCotation.prefab",
                "set", "XdePostureCotationPopup/XdePostureCotationPopup.cotation", "ErgoPuppet/XdePostureCotation",
                "set", "XdePostureCotationPopup/XdePostureCotationPopup.cotationExporter", "ErgoPuppet/XdePostureCotationExporter",
                "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/EventSystem.prefab",
                "play", "2", "set", "ErgoPuppet/XdePosture.parameters.Array.data[43]", "45",
                "click", "StartButton", "play", "2", "inspect", "waist", "MeshRenderer", "click", "FileName=" + csv,
                "click", "BeginExportButton", "play", "10", "click", "EndExportButton", "play", "1");
            Assert.Contains("Color: RGBA(0.847, 0.631, 0.000, 0.000)", output); // the trunk's score 3
            Assert.DoesNotContain("InteractEventSystem", output); // the shipped event system is wired
            // Columns are found by their header names in the first line.
            var titles = File.ReadAllLines(csv)[0].Split(';');
            var row = File.ReadAllLines(csv).Last().Split(';');
            Assert.Equal("45", row[System.Array.IndexOf(titles, "trunk_flexion")]);
            Assert.Equal("3", row[System.Array.IndexOf(titles, "trunk")]);
        }

        // The decision tree's inspector on the posture's tree: Add Sample takes the posture of the moment, Save Samples writes it.
        [Fact]
        public void ThePostureTreesInspectorAddsThePostureAsASampleAndSavesItToCsv()
        {
            string csv = Path.Combine(Project, "samples.csv");
            Host("place", "Assets/INTERACT/02_ERGONOMICS/Prefabs/ErgoPuppet.prefab", "select", "ErgoPuppet",
                "menu", "Component/Scripts/RalmeTor.Ergo/XdePostureDecisionTree", "set", "ErgoPuppet/XdePostureDecisionTree.posture", "ErgoPuppet/XdePosture",
                "play", "1", "set", "ErgoPuppet/XdePosture.parameters.Array.data[43]", "45", "inspect", "ErgoPuppet", "XdePostureDecisionTree",
                "click", "Add Sample", "click", "Samples", "inspect", "ErgoPuppet", "XdePostureDecisionTree",
                "file", csv, "click", "Save Samples", "inspect", "ErgoPuppet", "XdePostureDecisionTree");
            // The sample file has a single line, and its column 43 holds the 45 given to parameter
            // 43.
            Assert.Equal("45", File.ReadAllLines(csv).Single().Split(';')[43]);
        }

        [Fact]
        public void ThePostureParametersAreRecordedToCsv()
        {
            // The test uses its own server and port 5960.
            using var server = PhysicsServer.Server.Start(5960, "xsm");
            var scene = SimulationTests.NewScene(5960);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            // The ErgoInstaller is appended to the scene context's installers before play mode.
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<ErgoInstaller>()).ToArray();
            var human = new GameObject("human");
            var posture = human.AddComponent<XdePosture>();
            var exporter = human.AddComponent<XdePostureExporter>();
            exporter.posture = posture;
            exporter.exportFolder = Path.Combine(Project, "postures");
            Directory.CreateDirectory(exporter.exportFolder);
            posture.parameters[0] = 12.5;
            posture.parameters[45] = -3;

            PlayLoop.EnterPlayMode();
            // The export begins only once the simulation is active.
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var begin = exporter.BeginExportAsync();
            SimulationTests.PlayUntil(() => begin.IsCompleted);
            Assert.True(exporter.IsExporting);
            exporter.ExportPosture();
            var end = exporter.EndExportAsync();
            SimulationTests.PlayUntil(() => end.IsCompleted);

            var csv = File.ReadAllLines(Directory.GetFiles(exporter.exportFolder, "*.csv").Single());
            // The header has 47 fields.
            Assert.Equal(47, csv[0].Split(';').Length);
            var row = csv.Last().Split(';');
            // Each parameter is written one column after its index: parameter 0 goes to column 1
            // and parameter 45 to column 46.
            Assert.Equal("12.5", row[1]);
            Assert.Equal("-3", row[46]);
        }
    }
}
