using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Interact.Library;
using Interact.Simulation;
using InteractEditor;
using InteractEditor.Library;
using InteractEditor.UI.Menu;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.P037
{
    // A1-A7: project setup, library, licence. The licence stand-in refuses, so the menus refuse and the work behind the
    // check is run directly.
    public class SetupTests : World
    {
        // A prefab asset made by the test where the INTERACT package's own prefab is not in the tree.
        static void MakePrefab(string path, params Type[] components)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var go = new GameObject(Path.GetFileNameWithoutExtension(path), components);
            // The editor calls Reset() on a component added in edit mode; the stand-in doesn't, so the test does.
            foreach (var c in go.GetComponents<MonoBehaviour>())
                c.GetType().GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)?.Invoke(c, null);
            PrefabUtility.SaveAsPrefabAsset(go, path);
            UnityEngine.Object.DestroyImmediate(go);
        }

        [Fact]
        public void CreateNewSimulationMenuRefusesWithoutALicence()
        {
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Create New Simulation")));
            Assert.Contains("No license found", output);
            Assert.Null(GameObject.Find("[PhysicsManager]"));
        }

        [Fact]
        public void CreateNewSimulationInBatchModeWithoutThePackagePrefabsLogsTheMissingPrefabAndFails()
        {
            string output = Output(() => Assert.True(InteractMenu.CreateNewSimulation(true).IsFaulted));
            Assert.Contains("PhysicsManager prefab not found", output);
            Assert.Null(GameObject.Find("[PhysicsManager]"));
        }

        [Fact]
        public void CreateNewSimulationInBatchModeMakesThePhysicsManagerWithOneRuleOfEachKindNamedForTheScene()
        {
            MakePrefab("Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", typeof(InteractPhysicsManager));
            MakePrefab("Assets/INTERACT/00_CORE/Resources/Prefabs/EventSystem.prefab", typeof(Interact.InputManagement.InteractEventSystem));
            MakePrefab("Assets/INTERACT/01_IMMERSION/Prefabs/Lights.prefab");
            MakePrefab("Assets/INTERACT/01_IMMERSION/Prefabs/FACTORY/Factory.prefab");
            Output(() => Assert.True(InteractMenu.CreateNewSimulation(true).IsCompletedSuccessfully));
            var manager = GameObject.Find("[PhysicsManager]");
            Assert.NotNull(manager);
            var rule = Assert.Single(manager.GetComponent<XdeCollisionRuleSet>().rules);
            string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            Assert.Equal("_CollisionRule_" + scene, rule.name);
            Assert.Equal("_ContactRule_" + scene, Assert.Single(manager.GetComponent<XdeContactRuleSet>().rules).name);
            Assert.NotNull(GameObject.Find("[EventSystem]"));
            Assert.True(File.Exists("Assets/INTERACT_DATA/Settings/InteractEditorSettings.asset"));
            Assert.NotNull(GameObject.Find("Factory"));
            Assert.Equal(StereoRenderingPath.SinglePass, PlayerSettings.stereoRenderingPath);
            Assert.Equal(25, LayerMask.NameToLayer("AvatarHead"));
        }

        [Fact]
        public void CreateNewSimulationRunTwiceKeepsOneManagerOneEventSystemAndOneRuleOfEachKind()
        {
            MakePrefab("Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", typeof(InteractPhysicsManager));
            MakePrefab("Assets/INTERACT/00_CORE/Resources/Prefabs/EventSystem.prefab", typeof(Interact.InputManagement.InteractEventSystem));
            MakePrefab("Assets/INTERACT/01_IMMERSION/Prefabs/Lights.prefab");
            MakePrefab("Assets/INTERACT/01_IMMERSION/Prefabs/FACTORY/Factory.prefab");
            Output(() => InteractMenu.CreateNewSimulation(true));
            var rule = InteractPhysicsManager.Instance.CollisionRule;

            Output(() => Assert.True(InteractMenu.CreateNewSimulation(true).IsCompletedSuccessfully));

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
            string output = Output(() => InteractBuilder.OnPostprocessBuild1(BuildTarget.StandaloneWindows64, build + "/App.exe"));
            Assert.Contains("Could not generate the INTERACT build", output);
            Assert.False(Directory.Exists(build + "/App_Data"));
        }

        [Fact]
        public void PersistenceCopyTakesOnlyTheBuiltScenesFilesAndTheMeshesTheyReference()
        {
            string src = Path.Combine(Project, ".xde-persistence"), dst = Path.Combine(Project, "Build", ".xde-persistence");
            Directory.CreateDirectory(Path.Combine(src, "0"));
            File.WriteAllText(Path.Combine(src, "0", "arm.xcd"), "{ \"file\": \"arm.lmd++\" }");
            File.WriteAllText(Path.Combine(src, "0", "arm.lmd++"), "mesh");
            File.WriteAllText(Path.Combine(src, "0", "other.xcd"), "{}");
            var needed = new Dictionary<string, HashSet<string>> { ["0"] = new HashSet<string> { "arm.xcd", "base.xcd" }, ["1"] = new HashSet<string> { "gone.xcd" } };

            var counts = PersistenceBuildUtility.CopyPersistenceFiles(src, dst, needed);

            Assert.Equal((1, 1, 1), counts); // base.xcd is computed at run time; the missing folder "1" counts nothing
            Assert.False(Directory.Exists(Path.Combine(dst, "1")));
            Assert.Equal(new[] { "arm.lmd++", "arm.xcd" }, Directory.GetFiles(Path.Combine(dst, "0")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void LibraryRobotMenuRefusesWithoutALicence()
        {
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Industrial Library/Robots/KUKA/IIWA")));
            Assert.Contains("No license found", output);
            Assert.Null(Selection.activeGameObject);
        }

        [Fact]
        public void ConveyorConfiguratorOkLaysTheBaseElementAlongTheLengthAtTheGap()
        {
            MakePrefab("Assets/INTERACT/09_LIBRARY/Prefabs/Conveyor.prefab", typeof(Conveyor));
            var roller = new GameObject("Roller");
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Industrial Library/Production/Conveyor"));
            Selection.activeGameObject = roller;
            EditorHost.Tick();
            EditorHost.PressButton("OK");
            EditorHost.OpenWindow(typeof(ConveyorConfiguratorWindow));

            var conveyor = UnityEngine.Object.FindFirstObjectByType<Conveyor>();
            Assert.NotNull(conveyor);
            Assert.Equal(10, conveyor.transform.childCount);
            Assert.Equal("Roller_3", conveyor.transform.GetChild(3).name);
            Assert.Equal(3f, conveyor.transform.GetChild(3).localPosition.x, 4);
        }

        [Fact]
        public void TeleportAnchorIsPlacedTenMetresAheadFacingTheOrigin()
        {
            MakePrefab("Assets/INTERACT/01_IMMERSION/Content/XRITK/Anchor/TeleportAnchor.prefab");
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Locomotion/Add Teleport Anchor"));
            // Selected by the menu; in a project without XsmServerSettings a load hook (XdeHierarchyChecker) selects the one it creates next.
            var anchor = GameObject.Find("TeleportAnchor");
            Assert.Equal(new Vector3(0, 0, 10), anchor.transform.position);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 180, 0), anchor.transform.rotation), 3);
            Assert.Contains("Add Teleport Anchor", EditorHost.UndoSteps);
        }
    }
}
