// The editor's load hooks of InteractEditor (licence check at start-up and release at quit, the local server around
// edit-mode commands) and its asset post-processor, run as the editor runs them.
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using InteractEditor.LicenseManager;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    public class LoadHooksTests : World
    {
        static readonly Assembly Scripts = typeof(EditorLicenseManager).Assembly;

        static void Hook(string type, string method, params object[] args) =>
            Scripts.GetType(type).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);

        [Fact]
        public void WithoutALicenceTheStartUpCheckOffersTheLicenseManagerOncePerSession()
        {
            string output = Output(() => Hook("InteractEditor.LicenseManager.EditorLicenseManager", "CheckLicenseOnStart"));
            Assert.Contains("No INTERACT license", output);
            Assert.IsType<LicenseManagerWindow>(EditorWindow.focusedWindow);

            output = Output(() => Hook("InteractEditor.LicenseManager.EditorLicenseManager", "CheckLicenseOnStart"));
            Assert.DoesNotContain("No INTERACT license", output);
        }

        [Fact]
        public void QuittingTheEditorReleasesTheLicence()
        {
            // its load hook puts this on the editor's quitting event (raising the whole event here would unhook the other
            // load hooks for the rest of this test process)
            string output = Output(() => Hook("InteractEditor.EditorQuit", "Quitting"));
            Assert.Contains("[License] Quitting.", output);
        }

        [Fact]
        public void AnEditModeServerCommandIsCancelledWhenTheLocalServerIsRefusedItsLicence()
        {
            Hook("InteractEditor.Server.RunLocalServerHandler", "RegisterServerCallbacks"); // what its load hook queues for the first editor update
            new GameObject("Server").AddComponent<Interact.Server.XdeServer>();
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>();
            bool done = true;
            string output = Output(() => done = body.GenerateCompositePersistenceFileAsync().Result);
            Assert.False(done);
            Assert.Contains("Failed to validate license at start local server", output);
        }

        [Fact]
        public void DeletingAPointCloudPrefabOffersToDeleteItsDatabase()
        {
            Directory.CreateDirectory("Assets/Clouds");
            File.WriteAllText("Assets/Clouds/.scan.db", "0 0 0 255 255 255\n");
            string output = Output(() => Hook("InteractEditor.InteractAssetPostProcessor", "OnPostprocessAllAssets",
                new string[0], new[] { "Assets/Clouds/scan.prefab" }, new string[0], new string[0]));
            Assert.Contains("Do you want to destroy the point cloud database file", output);
            Assert.False(File.Exists("Assets/Clouds/.scan.db"));
        }

        [Fact]
        public void ImportingTheServerExecutableSetsTheServerFolder()
        {
            Hook("InteractEditor.InteractAssetPostProcessor", "OnPostprocessAllAssets",
                new[] { "Assets/INTERACT/00_CORE/XDE/bin/Plugins/x86_64/run_server.exe" }, new string[0], new string[0], new string[0]);
            Assert.Equal(".\\Assets\\INTERACT\\00_CORE\\XDE\\bin\\Plugins\\x86_64", XdeEditor.Network.ServerSettings.GetServerSettings().serverDir);
        }

        [Fact]
        public void AnImportedModelIsMadeReadable()
        {
            Directory.CreateDirectory("Assets/Models");
            File.WriteAllText("Assets/Models/arm.obj", "v 0 0 0\n");
            var processor = (AssetPostprocessor)System.Activator.CreateInstance(Scripts.GetType("InteractEditor.InteractAssetPostProcessor"), true);
            typeof(AssetPostprocessor).GetProperty("assetPath").SetValue(processor, "Assets/Models/arm.obj"); // as the import pipeline gives it
            processor.GetType().GetMethod("OnPreprocessModel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(processor, null);
            Assert.True(((ModelImporter)AssetImporter.GetAtPath("Assets/Models/arm.obj")).isReadable);
        }

        // The change events' handler meets a placed robot whose body has a collision group while the scene's PhysicsManager
        // has no rule yet: the editor logs the handler's exception and carries on.
        [Fact]
        public void AnExceptionInTheChangeEventsHandlerIsLoggedAndTheEditorGoesOn()
        {
            File.WriteAllText("Assets/Robot.prefab", "%YAML 1.1 (Unity editor stand-in: asset text)\n--- &1 GameObject\n  m_Name: Robot\n--- &2 Transform\n  m_GameObject: 1\n" +
                "--- &3 RalmeTor.Core.XdeRigidBody\n  m_GameObject: 1\n  collisionGroups: [{path: Assets/INTERACT/00_CORE/Content/Collisions/Default.asset}]\n");
            string output = Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "place", "Assets/Robot.prefab", "tree");
            Assert.Contains("Error: System.NullReferenceException", output);
            Assert.Contains("Robot (0, 0, 0) [Transform, XdeRigidBody]", output);
        }
    }
}
