/*
 * Exercises project setup: creating a simulation scene, building, copying persistence data, the
 * industrial library, locomotion, and the environment and player windows. Licence-checked menus
 * are run to show they refuse, and the work they guard is then called directly, through
 * InteractMenu.CreateNewSimulation(true), InteractBuilder, PersistenceBuildUtility, CAVEExporter
 * or a private method reached by reflection. Simulation builds a scene and returns its collision
 * rule for tests that need a manager, and AddPlayerOk fills the Add Player window and confirms it.
 * One test also runs a physics server on a local port and a second host process as a replica, then
 * checks that both reach a running simulation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Interact;
using Interact.Library;
using Interact.Simulation;
using InteractEditor;
using InteractEditor.Library;
using InteractEditor.UI.Menu;
using InteractEditor.UI.Windows;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.Device;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorUITests
{
    // Project setup, library, licence. The licence stand-in refuses, so the menus refuse and the work behind the
    // check is run directly.
    public class SetupTests : World
    {
        // A simulation scene, made by Create New Simulation's work behind the licence check from the shipped prefabs.
        static XdeCollisionRule Simulation()
        {
            // The creation log is captured and dropped; the rule returned is the one held by
            // InteractPhysicsManager.Instance, so callers can check groups added to it later.
            Output(() => InteractMenu.CreateNewSimulation(true));
            return InteractPhysicsManager.Instance.CollisionRule;
        }

        // Add Player's OK, with the window's choices set as its tiles set them.
        static void AddPlayerOk(DisplayDevice device, string caveFile = "", HandTracking hands = HandTracking.NONE, BodyTracking body = BodyTracking.NONE)
        {
            // The window's public fields are set directly and OK is pressed; opening the window
            // again lets the host draw it so the pressed OK is handled.
            var window = (AddPlayerWindow)EditorHost.OpenWindow(typeof(AddPlayerWindow));
            window.m_displayDevice = device;
            window.m_caveConfigFile = caveFile;
            window.m_handTracking = hands;
            window.m_bodyTracking = body;
            EditorHost.PressButton("OK");
            EditorHost.OpenWindow(typeof(AddPlayerWindow));
        }

        [Fact]
        public void CreateNewSimulationMenuRefusesWithoutALicence()
        {
            // The menu item runs (it returns true) but stops at the licence check, so no
            // [PhysicsManager] object appears.
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Create New Simulation")));
            Assert.Contains("No license found", output);
            Assert.Null(GameObject.Find("[PhysicsManager]"));
        }

        [Fact]
        public void CreateNewSimulationInBatchModeWithoutThePackagePrefabsLogsTheMissingPrefabAndFails()
        {
            // With the manager prefab deleted, the batch-mode call returns a faulted task, logs
            // which prefab is missing and leaves no manager behind.
            File.Delete("Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab");
            string output = Output(() => Assert.True(InteractMenu.CreateNewSimulation(true).IsFaulted));
            Assert.Contains("PhysicsManager prefab not found", output);
            Assert.Null(GameObject.Find("[PhysicsManager]"));
        }

        // The placed manager's scene leaves connecting and starting to its XdeServer, whose start (the
        // steps behind its licence check, as AutoStartServers runs them) shows its loading screen and activates the bodies
        // before the physics starts. A replica of the scene (a player started with -client -id=player_2) joins
        // the server; its loading screen goes too once it learns that the primary's physics runs, and its simulation starts.
        [Fact]
        public void APlacedPhysicsManagersServerConnectsAndStartsThePhysicsOfItsActivatedBodies()
        {
            // The server listens on port 6371 and the client settings point to the same port, so
            // the scene's XdeServer connects to it; using disposes the server when the test ends.
            using var server = PhysicsServer.Server.Start(6371, "xsm");
            XdeNetwork.ClientSettings.getClientSettings().desc.connection.serverPort = 6371;
            // The scene commands are kept in one array because the replica process below replays
            // them unchanged to build the same scene.
            string[] scene = { "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab",
                "menu", "GameObject/3D Object/Cube", "menu", "Component/XDE/Bodies/Xde Rigid Body", "menu", "Component/XDE/Bodies/Xde Mesh Collider" };
            Host(scene);
            // The XdeServer is read from the manager's StartServers only after the host has built
            // the scene.
            var xdeServer = InteractPhysicsManager.Instance.StartServers.XdeServer;
            bool loadingShown = false;
            string log = Output(() =>
            {
                UnityEngine.Host.PlayLoop.EnterPlayMode();
                // The local Start runs the server's steps in the order under test: before-start,
                // then a check that the loading screen exists, then after-start and physics start.
                async System.Threading.Tasks.Task Start()
                {
                    await xdeServer.OnBeforeStartProcess();
                    loadingShown = UnityEngine.Object.FindFirstObjectByType<SimulationLoadingScreen>() != null;
                    await xdeServer.OnAfterStartProcess();
                    await xdeServer.StartPhysics();
                }
                var started = Start();
                // PlayUntil advances frames until the task has finished and physics reports
                // started; five more frames let frame-driven reactions such as removing the
                // loading screen run.
                RalmeTorTests.SimulationTests.PlayUntil(() => started.IsCompleted && xdeServer.IsPhysicsStarted);
                for (int i = 0; i < 5; i++)
                    UnityEngine.Host.PlayLoop.Frame();
            });

            Assert.True(xdeServer.IsPhysicsStarted);
            Assert.DoesNotContain("Exception", log);
            Assert.True(loadingShown); // the shipped loading screen, shown until the physics runs
            Assert.Null(UnityEngine.Object.FindFirstObjectByType<SimulationLoadingScreen>());

            // The replica is a separate dotnet process running UnityHost.dll from the host
            // assembly's folder on a project folder named replica. It replays the scene, plays 50
            // frames, waits 2, then prints the PhysicsManager's XdeScene and the object tree;
            // -client, -id=player_2 and -server join it to the server started above.
            var start = new System.Diagnostics.ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (string argument in new[] { Path.Combine(Path.GetDirectoryName(typeof(UnityHost.HostProgram).Assembly.Location), "UnityHost.dll"),
                    "--project", Path.Combine(Project, "replica") }.Concat(scene)
                    .Concat(new[] { "play", "50", "wait", "2", "inspect", "PhysicsManager", "XdeScene", "tree", "-client", "-id=player_2", "-server=127.0.0.1:6371" }))
                start.ArgumentList.Add(argument);
            using var replica = System.Diagnostics.Process.Start(start);
            // Standard output is read to its end before WaitForExit, so the replica cannot block
            // on a full output pipe while the test waits for it.
            string replicaLog = replica.StandardOutput.ReadToEnd();
            replica.WaitForExit();
            Assert.Contains("Simulation State: ACTIVE", replicaLog); // its SimulationStarted handlers ran
            Assert.DoesNotContain("SimulationLoadingScreen(Clone)", replicaLog); // its loading screen is gone from the tree
        }

        [Fact]
        public void CreateNewSimulationInBatchModeMakesThePhysicsManagerWithOneRuleOfEachKindNamedForTheScene()
        {
            Output(() => Assert.True(InteractMenu.CreateNewSimulation(true).IsCompletedSuccessfully));
            var manager = GameObject.Find("[PhysicsManager]");
            Assert.NotNull(manager);
            var rule = Assert.Single(manager.GetComponent<XdeCollisionRuleSet>().rules);
            // Each rule is named with its kind's prefix and the active scene's name; for example,
            // a scene named Main gives _CollisionRule_Main and _ContactRule_Main.
            string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            Assert.Equal("_CollisionRule_" + scene, rule.name);
            Assert.Equal("_ContactRule_" + scene, Assert.Single(manager.GetComponent<XdeContactRuleSet>().rules).name);
            Assert.NotNull(GameObject.Find("[EventSystem]"));
            Assert.True(File.Exists("Assets/INTERACT_DATA/Settings/InteractEditorSettings.asset"));
            Assert.NotNull(GameObject.Find("Factory"));
            // Creation also changes project-wide settings: single-pass stereo rendering and a
            // layer named AvatarHead at index 25.
            Assert.Equal(StereoRenderingPath.SinglePass, PlayerSettings.stereoRenderingPath);
            Assert.Equal(25, LayerMask.NameToLayer("AvatarHead"));
        }

        [Fact]
        public void CreateNewSimulationRunTwiceKeepsOneManagerOneEventSystemAndOneRuleOfEachKind()
        {
            Output(() => InteractMenu.CreateNewSimulation(true));
            // The first run's rule is kept so the second run can be checked to reuse that instance
            // rather than make another.
            var rule = InteractPhysicsManager.Instance.CollisionRule;

            Output(() => Assert.True(InteractMenu.CreateNewSimulation(true).IsCompletedSuccessfully));

            // After the second run there is still exactly one manager, one event system and one
            // Factory, and the collision rule is the same instance.
            Assert.Single(UnityEngine.Object.FindObjectsByType<InteractPhysicsManager>(FindObjectsSortMode.None));
            Assert.Single(UnityEngine.Object.FindObjectsByType<Interact.InputManagement.InteractEventSystem>(FindObjectsSortMode.None));
            Assert.Same(rule, InteractPhysicsManager.Instance.CollisionRule);
            Assert.Single(UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None), g => g.name == "Factory");
        }

        [Fact]
        public void PostBuildCopiesNothingWithoutALicence()
        {
            string build = Path.Combine(Project, "Build");
            Directory.CreateDirectory(build);
            // The build folder exists, but the post-build step stops at its licence check, so no
            // App_Data folder is made next to App.exe.
            string output = Output(() => InteractBuilder.OnPostprocessBuild1(BuildTarget.StandaloneWindows64, build + "/App.exe"));
            Assert.Contains("Could not generate the INTERACT build", output);
            Assert.False(Directory.Exists(build + "/App_Data"));
        }

        [Fact]
        public void PersistenceCopyTakesOnlyTheBuiltScenesFilesAndTheMeshesTheyReference()
        {
            string src = Path.Combine(Project, ".xde-persistence"), dst = Path.Combine(Project, "Build", ".xde-persistence");
            // Source folder 0 holds arm.xcd, the mesh arm.lmd++ that arm.xcd names in its file
            // field, and other.xcd. The needed map asks for arm.xcd and base.xcd in folder 0 and
            // for gone.xcd in a folder 1 that does not exist.
            Directory.CreateDirectory(Path.Combine(src, "0"));
            File.WriteAllText(Path.Combine(src, "0", "arm.xcd"), "{ \"file\": \"arm.lmd++\" }");
            File.WriteAllText(Path.Combine(src, "0", "arm.lmd++"), "mesh");
            File.WriteAllText(Path.Combine(src, "0", "other.xcd"), "{}");
            var needed = new Dictionary<string, HashSet<string>> { ["0"] = new HashSet<string> { "arm.xcd", "base.xcd" }, ["1"] = new HashSet<string> { "gone.xcd" } };

            var counts = PersistenceBuildUtility.CopyPersistenceFiles(src, dst, needed);

            Assert.Equal((1, 1, 1), counts); // base.xcd is computed at run time; the missing folder "1" counts nothing
            Assert.False(Directory.Exists(Path.Combine(dst, "1")));
            // Only arm.xcd and the mesh it references are copied; other.xcd is left out because no
            // built scene needs it. Names are sorted ordinally so the comparison does not depend
            // on file system order.
            Assert.Equal(new[] { "arm.lmd++", "arm.xcd" }, Directory.GetFiles(Path.Combine(dst, "0")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void LibraryRobotMenuRefusesWithoutALicence()
        {
            // The robot menu stops at the licence check, so nothing is selected.
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Industrial Library/Robots/KUKA/IIWA")));
            Assert.Contains("No license found", output);
            Assert.Null(Selection.activeGameObject);
        }

        // Behind the licence check, the imported robot (bodies given it from the host) gets a collision group of its name
        // in the scene's rule, as ImportPrefab creates its collision layer.
        [Fact]
        public void AnImportedLibraryRobotGetsItsOwnCollisionGroupInTheRule()
        {
            var rule = Simulation();
            // The host places the robot prefab, creates an empty GameObject under IIWA and gives
            // it an Xde Rigid Body, so the robot has a body to receive the group.
            Host("place", "Assets/INTERACT/09_LIBRARY/Prefabs/IIWA.prefab", "menu", "GameObject/Create Empty", "parent", "GameObject", "IIWA",
                "select", "GameObject", "menu", "Component/XDE/Bodies/Xde Rigid Body");
            // ImportPrefab's private step past its licence check, which refuses here: no program path or host command reaches it
            typeof(LibraryMenu).GetMethod("CreateCollisionLayer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { GameObject.Find("IIWA"), "IIWA" });

            // The rule must hold exactly one group named IIWA, and the robot's rigid body must
            // list that group as its only collision group.
            var group = Assert.Single(rule.groups, g => g.name == "IIWA");
            Assert.Equal(new[] { group }, GameObject.Find("IIWA").GetComponentInChildren<XdeRigidBody>().collisionGroups);
        }

        // What the library and external camera menus instantiate after the licence check is shipped where they load it.
        [Fact]
        public void TheLibraryItemsAndTheExternalCameraAreShippedWhereTheirMenusLoadThem()
        {
            // Each listed prefab is instantiated from the library folder and must keep the item's
            // name, which shows that an asset with that name is shipped at that path.
            foreach (string item in new[] { "IIWA", "ABB_IRB6700_175_305", "FANUC_M20iA35M", "FANUC_M900iA400L", "UR3", "UR5", "UR10", "STAUBLI_TX2_90L", "ISYBOT", "Sawyer", "Button", "OperatorPanel" })
                Assert.Equal(item, ((GameObject)PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath("Assets/INTERACT/09_LIBRARY/Prefabs/" + item + ".prefab", typeof(GameObject)))).name);
            // The external camera prefab must carry a Camera component.
            var camera = (GameObject)UnityEngine.Object.Instantiate(AssetDatabase.LoadAssetAtPath("Assets/INTERACT/01_IMMERSION/Prefabs/ExternalCamera.prefab", typeof(GameObject)));
            Assert.NotNull(camera.GetComponent<Camera>());
        }

        [Fact]
        public void ConveyorConfiguratorOkLaysTheBaseElementAlongTheLengthAtTheGap()
        {
            var roller = new GameObject("Roller");
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Industrial Library/Production/Conveyor"));
            // The Roller object is selected after the configurator opens, and Tick lets the window
            // pick up the selection before OK is pressed.
            Selection.activeGameObject = roller;
            EditorHost.Tick();
            EditorHost.PressButton("OK");
            EditorHost.OpenWindow(typeof(ConveyorConfiguratorWindow));

            var conveyor = UnityEngine.Object.FindFirstObjectByType<Conveyor>();
            Assert.NotNull(conveyor);
            // The conveyor gets ten copies of the selected object, named after it with their
            // index, and copy 3 (Roller_3) sits at local x = 3 to four decimal places.
            Assert.Equal(10, conveyor.transform.childCount);
            Assert.Equal("Roller_3", conveyor.transform.GetChild(3).name);
            Assert.Equal(3f, conveyor.transform.GetChild(3).localPosition.x, 4);
        }

        [Fact]
        public void TeleportAnchorIsPlacedTenMetresAheadFacingTheOrigin()
        {
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Locomotion/Add Teleport Anchor"));
            // Selected by the menu; in a project without XsmServerSettings a load hook (XdeHierarchyChecker) selects the one it creates next.
            var anchor = GameObject.Find("TeleportAnchor");
            // Position (0, 0, 10) is ten metres along +z, and a 180 degree yaw turns its forward
            // axis to -z, back toward the origin; the angle check allows three decimal places of
            // error.
            Assert.Equal(new Vector3(0, 0, 10), anchor.transform.position);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 180, 0), anchor.transform.rotation), 3);
            // The placement is recorded as one undo step named after the menu.
            Assert.Contains("Add Teleport Anchor", EditorHost.UndoSteps);
        }

        [Fact]
        public void EnvironmentWindowOkPutsTheLabInPlaceOfTheFactoryAndTheDefaultCameraThenOpensAddPlayer()
        {
            // A Main Camera and a Factory are created first, so the test can see both removed when
            // the lab environment is chosen.
            new GameObject("Main Camera", typeof(Camera));
            new GameObject("Factory");
            var window = (AddEnvironmentWindow)EditorHost.OpenWindow(typeof(AddEnvironmentWindow));
            window.m_environment = AddEnvironmentWindow.Environment.LAB;
            EditorHost.PressButton("OK");
            EditorHost.OpenWindow(typeof(AddEnvironmentWindow));

            Assert.NotNull(GameObject.Find("WhiteLab"));
            Assert.Null(GameObject.Find("Factory"));
            Assert.Null(GameObject.Find("Main Camera"));
            // The lab also sets the ambient sky colour to grey at 0.863 per channel, and focus
            // moves to the Add Player window, which opens after the environment is added.
            Assert.Equal(new Color(0.863f, 0.863f, 0.863f), RenderSettings.ambientSkyColor);
            Assert.IsType<AddPlayerWindow>(EditorWindow.focusedWindow);
        }

        [Fact]
        public void AddPlayerMakesPlayerOneWithItsCollisionGroupAndAnAvatarMaterialInItsColour()
        {
            var rule = Simulation();

            AddPlayerOk(DisplayDevice.DESKTOP);

            // The first player gets id 1, a collision group named Player 1 that is added to the
            // scene's rule, and an avatar material saved as Robot_1.mat with emission colour (0,
            // 0.6956, 1).
            var player = GameObject.Find("[Player_1]").GetComponent<PlayerInfo>();
            Assert.Equal(1, player.PlayerId);
            Assert.Equal("Player 1", player.CollisionGroup.name);
            Assert.Contains(player.CollisionGroup, rule.groups);
            var material = player.transform.Find("Avatar/Identity").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Same(AssetDatabase.LoadAssetAtPath<Material>("Assets/INTERACT_DATA/Players/Robot_1.mat"), material);
            Assert.Equal(new Color(0f, 0.6956f, 1f), material.GetColor("_EmissionColor"));

            UnityEngine.Host.PlayLoop.ResetWorld(); // the editor's next run reads the saved variant back
            EditorHost.Reset();
            // Loading the material again after the reset shows that the colour was written to the
            // asset on disk.
            Assert.Equal(new Color(0f, 0.6956f, 1f), AssetDatabase.LoadAssetAtPath<Material>("Assets/INTERACT_DATA/Players/Robot_1.mat").GetColor("_EmissionColor"));
        }

        [Fact]
        public void ASecondPlayerTakesTheNextIdAndStandsBesideTheFirst()
        {
            Simulation();
            AddPlayerOk(DisplayDevice.DESKTOP);
            // Player 1 is moved to (2, 0, 3), so the second player's position is measured from it:
            // (3.2, 0, 3) is 1.2 further along x.
            GameObject.Find("[Player_1]").transform.position = new Vector3(2, 0, 3);

            AddPlayerOk(DisplayDevice.DESKTOP);

            var second = GameObject.Find("[Player_2]");
            Assert.Equal(2, second.GetComponent<PlayerInfo>().PlayerId);
            Assert.Equal(new Vector3(3.2f, 0, 3), second.transform.position);
            // The two avatars' emission colours must differ, so each player gets its own colour.
            Assert.NotEqual(GameObject.Find("[Player_1]").transform.Find("Avatar/Identity").GetComponent<MeshRenderer>().sharedMaterial.GetColor("_EmissionColor"),
                second.transform.Find("Avatar/Identity").GetComponent<MeshRenderer>().sharedMaterial.GetColor("_EmissionColor"));
        }

        [Fact]
        public void TheFullBodyWithHandsModelIsNotAddedWhenAPlayerOneExists()
        {
            Simulation();
            AddPlayerOk(DisplayDevice.DESKTOP);

            // An HMD player with hand tracking and LSSUIT body tracking is refused once Player 1
            // exists; the refusal is logged and no second PlayerInfo is added.
            string output = Output(() => AddPlayerOk(DisplayDevice.HMD, hands: HandTracking.HAND, body: BodyTracking.LSSUIT));

            Assert.Contains("can only be added as Player 1", output);
            Assert.Single(UnityEngine.Object.FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None));
        }

        // A CAVE player's devices and cluster built from the .xvm that XDE/Save VR File wrote, then exported as a CAVE configuration.
        [Fact]
        public void ACavePlayerGetsItsDevicesBuiltFromASavedVrFileAndExportsThem()
        {
            Simulation();
            // The holo scene gets a tracked HeadNode at height 1.7 with body id 3, which Save VR
            // File writes into the .xvm.
            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Create Holo Scene"));
            var holo = GameObject.Find("XDE HOLO SCENE");
            var tracked = new GameObject("HeadNode");
            tracked.transform.SetParent(holo.transform);
            tracked.transform.localPosition = new Vector3(0, 1.7f, 0);
            tracked.AddComponent<ArtTransform>().bodyId = 3;
            // the cluster saved with the file: an application folder and a replica added in the network settings' inspector
            Host("set", "Assets/Resources/XsmNetworkSettings.asset/NetworkSettings.app_folder", "/opt/cave",
                "inspect", "Assets/Resources/XsmNetworkSettings.asset", "click", "+", "inspect", "Assets/Resources/XsmNetworkSettings.asset");
            string xvm = Path.Combine(Project, "cave.xvm");
            // NextFilePath answers the save dialog, so the file goes to cave.xvm in the project;
            // the holo scene is then destroyed, so the player's devices can only come from the
            // file.
            EditorHost.NextFilePath = xvm;
            Assert.True(EditorHost.ExecuteMenuItem("XDE/Save VR File"));
            UnityEngine.Object.DestroyImmediate(holo);

            AddPlayerOk(DisplayDevice.CAVE, xvm);

            // The CAVE player is built from the saved file, so its Devices/HeadNode must have the
            // same position and body id.
            var head = GameObject.Find("[Player_1]").transform.Find("Devices/HeadNode");
            Assert.Equal(new Vector3(0, 1.7f, 0), head.localPosition);
            Assert.Equal(3, head.GetComponent<ArtTransform>().bodyId);
            Assert.True(ExportMenu.ValidateCaveExport()); // the devices are the stereo root: their Screens node
            // the export's work behind its licence check
            string exported = Path.Combine(Project, "CAVEconfig.xvm");
            // The exporter's stereo root is the parent of the Screens node and its head is the
            // HeadNode; Write produces the XML read below.
            new InteractEditor.Stereo.CAVEExporter { xvmPath = exported, stereoRoot = GameObject.Find("Screens").transform.parent.gameObject, head = GameObject.Find("HeadNode").transform }.Write();
            var node = System.Xml.Linq.XDocument.Load(exported).Root.Element("Components").Elements("Node").First();
            // The first Node under Components must be named HeadNode, be flagged as the head node
            // and have tracker id 3. The Network element must keep the replica slave and the
            // application folder set before saving.
            Assert.Equal(("HeadNode", "True", "3"), ((string)node.Attribute("Name"), (string)node.Attribute("HeadNode"), (string)node.Element("Tracker").Attribute("ID")));
            var cluster = System.Xml.Linq.XDocument.Load(exported).Root.Element("Network");
            Assert.Equal("replica", (string)cluster.Element("Slave").Attribute("id"));
            Assert.Equal("/opt/cave", (string)cluster.Element("Application").Attribute("folder"));
        }

        [Fact]
        public void BuildExecutableMenuRefusesWithoutALicence()
        {
            // The build menu stops at its licence check with the same message as the other guarded
            // menus.
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Build Executable")));
            Assert.Contains("No license found", output);
        }

        [Fact]
        public void BuildExecutableBuildsThePlayerAndKeepsTheScenesPointCloudsForTheCopyAfterTheBuild()
        {
            // A point-cloud server pointing at scan.db is placed in the scene, so the build has
            // exactly one point cloud to record.
            new GameObject("scan").AddComponent<xde.unity.OctopclTreeServer>().filePath = Path.Combine(Project, "scan.db");
            string exe = Path.Combine(Project, "Build", "App.exe");

            string output = Output(() => Assert.True(InteractBuilder.BuildExecutable(exe, new[] { "Assets/Scenes/Main.unity" })));

            Assert.True(File.Exists(exe));
            // The build records the point-cloud count in INTERACT.numberPCL and each path under
            // INTERACT.PathPCL plus a one-based index, here PathPCL1 for the only cloud.
            Assert.Equal(1, EditorPrefs.GetInt("INTERACT.numberPCL"));
            Assert.Equal(Path.Combine(Project, "scan.db"), EditorPrefs.GetString("INTERACT.PathPCL1"));
            Assert.Contains("Could not generate the INTERACT build", output); // the post-build copy is behind the licence
        }
    }
}
