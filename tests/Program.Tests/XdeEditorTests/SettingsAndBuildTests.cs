/*
 * Tests for the editor side of the Xde package: settings menu items, replica cluster commands,
 * beam material creation and player builds. Menu items and inspector buttons are run through the
 * editor host, and results are read back from Selection, asset files, a loopback listener or the
 * build folder. copyServersInBuild and the network settings are shared objects. So each test that
 * changes one sets it first and puts it back afterwards, so later tests start from the default.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using RalmeTor.Core;
using RalmeTor.Core.UI;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using XdeEditor.Core;
using XdeEditor.Network;
using XdeNetwork;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // Settings assets (each Edit/Xde Settings item), the replica cluster commands, beam material assets and the servers copied into a build.
    public class SettingsAndBuildTests : World
    {
        [Fact]
        public void ServerSettingsMenuCreatesTheAssetUnderResourcesOnceAndSelectsIt()
        {
            Assert.True(EditorHost.ExecuteMenuItem("Edit/Xde Settings/Server Settings"));
            var settings = Assert.IsType<ServerSettings>(Selection.activeObject);
            Assert.True(File.Exists(Path.Combine(Project, "Assets/Resources/XsmServerSettings.asset")));

            // Clearing the selection makes the next assertion prove the item selects the asset
            // again. Assert.Same then shows it reuses the existing asset rather than creating a
            // second one.
            Selection.activeObject = null;
            Assert.True(EditorHost.ExecuteMenuItem("Edit/Xde Settings/Server Settings"));
            Assert.Same(settings, Selection.activeObject);
        }

        // The other settings items (Network, ART, Optitrack) load their asset the same way, by their own name.
        [Fact]
        public void TheClientSettingsMenuSelectsItsAssetFromResources()
        {
            // The test creates the asset itself, so the menu item must find an existing asset
            // under Resources by the name XsmClientSettings instead of making a new one.
            var asset = ScriptableObject.CreateInstance<ClientSettings>();
            AssetDatabase.CreateAsset(asset, "Assets/Resources/XsmClientSettings.asset");

            Assert.True(EditorHost.ExecuteMenuItem("Edit/Xde Settings/Client Settings"));

            Assert.Same(asset, Selection.activeObject);
        }

        // The ART settings ship where they are loaded from: a CAVE player's import (Add Player) writes the file's ART values
        // there, the ART Settings item shows them, and the editor closing saves them for the next run.
        [Fact]
        public void TheArtValuesOfACaveImportAreWhatTheArtSettingsMenuShowsAndAreSaved()
        {
            string xvm = Path.Combine(Project, "cave.xvm");
            File.WriteAllText(xvm, "<XdeVirtualRealityFile><Tracking><ARTTracker DTrackPort=\"5123\" YUP=\"True\"/></Tracking><Components/></XdeVirtualRealityFile>");
            // The host runs the arguments in order: place the physics manager prefab, answer the
            // file dialog with the .xvm, choose the CAVE option and confirm with OK in the Add
            // Player window, then open ART Settings and inspect it. The returned text is what the
            // checks read.
            string output = Host("--project", Project, "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab",
                "file", xvm, "click", "Cave_Unselected", "window", "AddPlayerWindow", "click", "OK", "window", "AddPlayerWindow",
                "menu", "Edit/Xde Settings/ART Settings", "inspect");

            Assert.Contains("Art Port: 5123", output);
            // YUP="True" is read back from the saved asset, where Unity's text serialization
            // writes a bool as 1. So this passes only once the values have been written to disk.
            Assert.Contains("isYUp: 1", File.ReadAllText(Path.Combine(Project, "Assets/Resources/XsmArtSettings.asset")));
        }

        [Fact]
        public void TheXsmSettingsPageCreatesTheEditorSettingsAssetAndShowsItsOptions()
        {
            // Only opening the settings page must create the asset; the drawn text then shows the
            // server copy option at its default, false.
            SettingsService.OpenProjectSettings("Project/XsmEditorSettingsIMGUISettings");

            Assert.True(File.Exists(Path.Combine(Project, "Assets/Resources/XsmEditorSettings.asset")));
            Assert.Contains("Copy Servers in Build: False", EditorHost.Drawn);
        }

        [Fact]
        public void NetworkMenuCreatesTheRootWithReplicaKeys()
        {
            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Network"));

            var root = GameObject.Find("XDE Network");
            Assert.NotNull(root.GetComponent<XdeNetwork.XdeNetwork>());
            var keys = root.GetComponent<XdeKeyMatcher>().callbacks;
            // The callbacks are L, C and K in that order, and the third, K, calls KillReplicas.
            // Reordering the callbacks breaks this index.
            Assert.Equal(new[] { KeyCode.L, KeyCode.C, KeyCode.K }, System.Array.ConvertAll(keys, k => k.keyCode));
            Assert.Equal("KillReplicas", keys[2].caller.targetMethod);
        }

        // The replica daemon is a listener on this machine's loopback.
        [Fact]
        public async Task StartReplicasSendsALaunchLineToTheDaemonOfEachActiveReplica()
        {
            // Port 5941 is both where this listener waits and the daemon_port set below, so the
            // launch line reaches the test.
            var daemon = new TcpListener(IPAddress.Loopback, 5941);
            daemon.Start();
            try
            {
                var settings = NetworkSettings.getNetworkSettings();
                settings.daemon_port = 5941;
                settings.app_folder = "/opt/app";
                settings.connection = new ConnectionSettings { serverAddress = "127.0.0.1", serverPort = 5942 };
                // Clearing removes replicas left on the shared settings. The first replica added
                // is inactive and must get no connection, although its address also points here.
                settings.replicas.Clear();
                settings.replicas.Add(new ReplicaDescription { active = false, id = "off", address = "127.0.0.1" });
                settings.replicas.Add(new ReplicaDescription { id = "wall", role = "display", address = "127.0.0.1" });
                // Accepting starts before the button is pressed, so the connection the inspector
                // opens is not missed.
                var accepted = daemon.AcceptTcpClientAsync();

                // The button is named first and clicked by the inspector draw that follows.
                EditorHost.PressButton("Start Replicas");
                EditorHost.DrawInspector(settings);

                using var client = await accepted;
                string line = await new StreamReader(client.GetStream()).ReadLineAsync();
                Assert.StartsWith("launch \"/opt/app", line);
                Assert.Contains("-replica -id=wall -role=display -server=127.0.0.1:5942", line);
                // No second pending connection shows the inactive replica "off" was skipped.
                Assert.False(daemon.Pending());
            }
            finally
            {
                // The settings object is shared, so the replicas are cleared even when an
                // assertion fails.
                NetworkSettings.getNetworkSettings().replicas.Clear();
                daemon.Stop();
            }
        }

        [Fact]
        public void CreateMaterialMakesTheBeamMaterialAssetOfAnInspectedBeam()
        {
            var beam = new GameObject("My Cable").AddComponent<XdeCircularBeam>();

            EditorHost.PressButton("Create Material");
            EditorHost.DrawInspector(beam);

            // The material is named after the GameObject with spaces removed plus "Material": "My
            // Cable" gives MyCableMaterial, saved under Resources/BeamMaterials.
            Assert.Equal("MyCableMaterial", beam.beamMaterial.name);
            Assert.Same(beam.beamMaterial, AssetDatabase.LoadAssetAtPath<BeamMaterial>("Assets/Resources/BeamMaterials/MyCableMaterial.asset"));
        }

        /// <summary>
        /// Writes run_server and a Linux libzmq library into the package's x86_64 plugin folder and
        /// returns that folder. The build tests can then compare the copies with known contents.
        /// </summary>
        static string Plugins(string project)
        {
            string plugins = Path.Combine(project, "Packages/com.dalralix.xsm2/bin/Plugins/x86_64");
            Directory.CreateDirectory(plugins);
            File.Delete(Path.Combine(plugins, "run_server")); // the package's link to the built server stand-in, not written through
            File.WriteAllText(Path.Combine(plugins, "run_server"), "server");
            File.WriteAllText(Path.Combine(plugins, "libzmq.so.5.1.2"), "zmq");
            return plugins;
        }

        [Fact]
        public void ALinuxBuildGetsTheServersAndLibrariesWhenAsked()
        {
            Plugins(Project);
            // copyServersInBuild is on a shared settings object, so each build test sets it before
            // building and sets it back to false at the end.
            XsmEditorSettings.EditorSettings.copyServersInBuild = true;

            BuildPipeline.BuildPlayer(new BuildPlayerOptions { locationPathName = Path.Combine(Project, "Build/game.x86_64"), target = BuildTarget.StandaloneLinux64 });

            // The copied run_server must hold exactly the text Plugins wrote, showing it came from
            // the package folder into game_Data/Plugins.
            Assert.Equal("server", File.ReadAllText(Path.Combine(Project, "Build/game_Data/Plugins/run_server")));
            Assert.True(File.Exists(Path.Combine(Project, "Build/game_Data/Plugins/libzmq.so.5.1.2")));
            XsmEditorSettings.EditorSettings.copyServersInBuild = false;
        }

        [Fact]
        public void ABuildGetsNoServersUnlessAskedAndWindowsGetsNoLinuxLibraries()
        {
            Plugins(Project); // the package's Windows servers stand beside, as shipped
            XsmEditorSettings.EditorSettings.copyServersInBuild = false;
            BuildPipeline.BuildPlayer(new BuildPlayerOptions { locationPathName = Path.Combine(Project, "Linux/game.x86_64"), target = BuildTarget.StandaloneLinux64 });
            // With the option off, a Linux build gets no run_server even though the package folder
            // holds one.
            Assert.False(File.Exists(Path.Combine(Project, "Linux/game_Data/Plugins/run_server")));

            XsmEditorSettings.EditorSettings.copyServersInBuild = true;
            BuildPipeline.BuildPlayer(new BuildPlayerOptions { locationPathName = Path.Combine(Project, "Win/game.exe"), target = BuildTarget.StandaloneWindows64 });
            // On Windows the three server executables land in Plugins/x86_64. The Linux libzmq
            // library from the same package folder must not.
            foreach (string server in new[] { "run_server.exe", "run_art_server.exe", "run_optitrack_server.exe" })
                Assert.True(File.Exists(Path.Combine(Project, "Win/game_Data/Plugins/x86_64", server)));
            Assert.True(File.Exists(Path.Combine(Project, "Win/game_Data/Managed/Assembly-CSharp.dll"))); // the player's scripts
            Assert.False(File.Exists(Path.Combine(Project, "Win/game_Data/Plugins/x86_64/libzmq.so.5.1.2")));
            XsmEditorSettings.EditorSettings.copyServersInBuild = false;
        }
    
        // A macOS player has no Windows plugin folder; asked to copy the servers, its build copies none and fails nowhere.
        [Fact]
        public void AMacBuildAskedForServersGetsNoWindowsServersAndNoError()
        {
            Plugins(Project); // the package's Windows servers stand beside, as shipped
            XsmEditorSettings.EditorSettings.copyServersInBuild = true;

            // Output captures what the build logs, so an exception caught and logged inside a
            // build step still fails the test.
            string output = Output(() => BuildPipeline.BuildPlayer(new BuildPlayerOptions { locationPathName = Path.Combine(Project, "Mac/game.app"), target = BuildTarget.StandaloneOSX }));

            Assert.DoesNotContain("Exception", output);
            Assert.False(Directory.Exists(Path.Combine(Project, "Mac/game_Data/Plugins/x86_64")));
            XsmEditorSettings.EditorSettings.copyServersInBuild = false;
        }

        [Fact]
        public void ANetStandardAssemblyInTheXdePackageAbortsTheBuild()
        {
            Directory.CreateDirectory(Path.Combine(Project, "Packages/com.dalralix.xsm2/bin/assemblies"));
            // An empty file is enough to abort the build, so the check does not depend on the
            // file's contents.
            File.WriteAllText(Path.Combine(Project, "Packages/com.dalralix.xsm2/bin/assemblies/netstandard.dll"), "");

            var e = Assert.Throws<System.Exception>(() => BuildPipeline.BuildPlayer(new BuildPlayerOptions { locationPathName = Path.Combine(Project, "Build/game.x86_64"), target = BuildTarget.StandaloneLinux64 }));

            Assert.Contains("netstandard.dll will prevent the build", e.Message);
            // The build throws before any player file is written.
            Assert.False(File.Exists(Path.Combine(Project, "Build/game.x86_64")));
        }

        [Fact]
        public void ABuildGetsTheStereoShadersOfTheXdePackage()
        {
            Directory.CreateDirectory(Path.Combine(Project, "Packages/com.dalralix.xsm2/Stereo"));
            File.WriteAllText(Path.Combine(Project, "Packages/com.dalralix.xsm2/Stereo/Anaglyph.shader"), "shader");

            BuildPipeline.BuildPlayer(new BuildPlayerOptions { locationPathName = Path.Combine(Project, "Win/game.exe"), target = BuildTarget.StandaloneWindows64 });

            // The shader text is compared to show the package's Stereo folder was copied into
            // game_Data/XDE/Stereo.
            Assert.Equal("shader", File.ReadAllText(Path.Combine(Project, "Win/game_Data/XDE/Stereo/Anaglyph.shader")));
        }
    }
}
