/*
 * Runs the persistence window's buttons against an in-process server whose persistence folder,
 * under Project, is seeded with one cache file per scene subfolder. Before the window opens
 * through the XDE/Persistence menu, the client settings' port is set to each test's server. Run
 * presses a button and opens the window, then keeps ticking the editor, pumping the main-thread
 * context and redrawing. It stops once the expected effect shows and no command is running, or
 * after ten seconds.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor.Host;
using UnityEngine.Host;
using XdeEditor.Core;
using XdeNetwork;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // The persistence window's buttons act on the server's persistence folder (the in-process server on loopback).
    public class PersistenceWindowTests : World
    {
        // Draws the window with the button pressed, then runs the editor loop (ticks, continuations, redraws) until the
        // command's work is seen and the window has taken the command's end (its one running command is cleared).
        static void Run(string button, System.Func<bool> done)
        {
            // Reads the private static field running by reflection; a non-null value means a
            // command is still underway.
            var running = typeof(XdeEditor.EditorAsyncCommand).GetField("running", BindingFlags.NonPublic | BindingFlags.Static);
            // Installed before the press so the command's continuations come back to this thread
            // when PlayLoop.Pump runs them.
            PlayLoop.InstallMainThreadContext();
            EditorHost.PressButton(button);
            EditorHost.OpenWindow(typeof(XdePersistenceWindow));
            var watch = Stopwatch.StartNew();
            // Both conditions are needed, because the folder change can show before the window has
            // handled the command's end. The ten-second cap stops a stuck command from hanging the
            // test; the asserts after Run then fail.
            while ((!done() || running.GetValue(null) != null) && watch.ElapsedMilliseconds < 10000)
            {
                EditorHost.Tick();
                PlayLoop.Pump();
                // Redrawing on each pass gives the window the chance to take the command's result.
                EditorHost.OpenWindow(typeof(XdePersistenceWindow));
            }
        }

        [Fact]
        public void ClearAllPersistenceEmptiesTheServersPersistenceFolder()
        {
            string folder = Path.Combine(Project, "persistence");
            Directory.CreateDirectory(Path.Combine(folder, "SceneA"));
            File.WriteAllText(Path.Combine(folder, "SceneA", "arm.xcd"), "cache");
            using var server = PhysicsServer.Server.Start(5940, "xsm", folder);
            ClientSettings.getClientSettings().desc.connection.serverPort = 5940;

            Assert.True(EditorHost.ExecuteMenuItem("XDE/Persistence"));
            // Done once the seeded cache file is gone.
            Run("Clear all persistence", () => !File.Exists(Path.Combine(folder, "SceneA", "arm.xcd")));

            Assert.False(File.Exists(Path.Combine(folder, "SceneA", "arm.xcd")));
        }

        /// <summary>
        /// The scene's custom subfolder names "assembly" as the current scene, so only "other"
        /// loses its cache file.
        /// </summary>
        [Fact]
        public void ClearAllButTheCurrentSceneKeepsOnlyTheScenesOwnFolder()
        {
            string folder = Path.Combine(Project, "persistence");
            foreach (string scene in new[] { "assembly", "other" })
            {
                Directory.CreateDirectory(Path.Combine(folder, scene));
                File.WriteAllText(Path.Combine(folder, scene, "arm.xcd"), "cache");
            }
            using var server = PhysicsServer.Server.Start(5943, "xsm", folder);
            ClientSettings.getClientSettings().desc.connection.serverPort = 5943;
            new UnityEngine.GameObject("Xde Scene").AddComponent<RalmeTor.Core.XdeScene>().persistenceSceneCustomSubFolder = "assembly";

            Assert.True(EditorHost.ExecuteMenuItem("XDE/Persistence"));
            Run("Clear persistence for all scenes EXCEPT the current one", () => !File.Exists(Path.Combine(folder, "other", "arm.xcd")));

            Assert.False(File.Exists(Path.Combine(folder, "other", "arm.xcd")));
            Assert.True(File.Exists(Path.Combine(folder, "assembly", "arm.xcd")));
        }

        /// <summary>
        /// Browsing draws, after the scene folder's name, the body's name without its extension and
        /// the file size. The file holds the five characters of "cache", so its size is 5.
        /// </summary>
        [Fact]
        public void BrowseListsEachScenesBodiesWithTheirSizes()
        {
            string folder = Path.Combine(Project, "persistence");
            Directory.CreateDirectory(Path.Combine(folder, "assembly"));
            File.WriteAllText(Path.Combine(folder, "assembly", "arm.xcd"), "cache");
            using var server = PhysicsServer.Server.Start(6244, "xsm", folder);
            ClientSettings.getClientSettings().desc.connection.serverPort = 6244;
            new UnityEngine.GameObject("Xde Scene").AddComponent<RalmeTor.Core.XdeScene>();

            Assert.True(EditorHost.ExecuteMenuItem("XDE/Persistence"));
            // The body's name being drawn is the sign that browsing has finished.
            Run("Browse Persistence", () => EditorHost.Drawn.Contains("arm"));

            Assert.Equal(new[] { "assembly", "arm", "5" }, EditorHost.Drawn.SkipWhile(d => d != "assembly").Take(3));
        }
    }
}
