/*
 * Tests each editor load hook by running its type's static constructor, which is what
 * [InitializeOnLoad] triggers in the editor and where the hook subscribes to editor events. The
 * test then raises the event it waits for: a pause, a saved scene being opened, undoable hierarchy
 * changes followed by a play-mode round trip, or an editor tick. Tests that need a simulation
 * start an in-process physics server on their own port, build a scene for it with
 * SimulationTests.NewScene, and play until the scene is active. Output captures what the hooks log
 * while a scene opens.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEditor;
using UnityEditor.Host;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.SceneManagement;
using XdeEditor.Core;
using XdeNetwork;
using Xunit;
using static Program.Tests.RalmeTorTests.SimulationTests;

namespace Program.Tests.XdeEditorTests
{
    // The editor's load hooks, each attached as the editor loads the scripts ([InitializeOnLoad]), then doing its work on
    // the editor's events: pause, opened scenes, hierarchy changes and play mode exits, new unique ids.
    public class LoadHookTests : World
    {
        /// <summary>
        /// RuntimeHelpers.RunClassConstructor runs a static constructor at most once per process,
        /// so a hook already loaded by an earlier test is not attached a second time.
        /// </summary>
        static void Load(System.Type hook) => RuntimeHelpers.RunClassConstructor(hook.TypeHandle);

        [Fact]
        public void SteppingModeTellsTheRunningSceneThatTheEditorIsPaused()
        {
            Load(typeof(SteppingMode));
            // Each test uses its own port so that servers started by different tests do not
            // collide.
            using var server = PhysicsServer.Server.Start(6121, "xsm");
            var scene = NewScene(6121);
            EditorApplication.EnterPlaymode();
            // The pause only matters once the simulation runs, so the test waits for the active
            // state first.
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            EditorApplication.isPaused = true; // the toolbar's Pause pauses the server's simulation too
            // The tick lets the hook notice the changed pause flag. The scene's flag is checked
            // straight after the tick, but the server's state is polled with PlayUntil because it
            // may only change later.
            EditorHost.Tick();
            Assert.True(scene.ApplicationIsPaused);
            PlayUntil(() => server.Scene.Paused);
            Assert.True(server.Scene.Paused);

            EditorApplication.isPaused = false;
            EditorHost.Tick();
            Assert.False(scene.ApplicationIsPaused);
            PlayUntil(() => !server.Scene.Paused);
            Assert.False(server.Scene.Paused);
        }

        /// <summary>
        /// Sets up two cullers, one whose filter is a single space (expected to be reported as
        /// null) and one with a real filter that must not be reported, plus one body in two
        /// collision groups. The groups are made assets so that the saved scene can refer to them.
        /// </summary>
        [Fact]
        public void OpeningASceneWarnsOfACullerWithoutFilterAndOfABodyInSeveralCollisionGroups()
        {
            Load(typeof(CheckDeprecatedScene));
            // as in the editor, where every load hook is in: the native-library preloader's scene handler throws here (no native server)
            Load(typeof(SteppingMode).Assembly.GetType("InteractEditor.DllImporterHotfixEditor"));
            new GameObject("door").AddComponent<XdeNetworkCuller>().filter = " ";
            new GameObject("lamp").AddComponent<XdeNetworkCuller>().filter = "lamp";
            var body = new GameObject("part").AddComponent<XdeRigidBody>();
            foreach (string group in new[] { "Tools", "Parts" })
            {
                var g = ScriptableObject.CreateInstance<XdeCollisionGroup>();
                AssetDatabase.CreateAsset(g, "Assets/" + group + ".asset");
                body.collisionGroups.Add(g);
            }
            EditorSceneManager.SaveScene(SceneManager.GetActiveScene(), "Assets/Plant.unity");

            // Output collects what is logged while the saved scene is reopened, which is when the
            // hook runs its checks.
            string output = Output(() => EditorSceneManager.OpenScene("Assets/Plant.unity"));

            Assert.Contains("door: The filter on the culler is null", output);
            Assert.DoesNotContain("lamp: The filter", output);
            Assert.Contains("bodies of this scene part have multiple collision groups", output);
        }

        /// <summary>
        /// The body is selected, then a shape is parented under it. After that, a hierarchy change
        /// with no scale change leaves the body's persistence valid, while scaling the body before
        /// the next hierarchy change marks it deprecated. Ending play mode returns the scene to its
        /// unmarked state.
        /// </summary>
        [Fact]
        public void ScalingASelectedBodyDeprecatesItsPersistenceUntilPlayModeEnds()
        {
            Load(typeof(XdeHierarchyChecker));
            using var server = PhysicsServer.Server.Start(6122, "xsm");
            NewScene(6122);
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>();
            var shape = new GameObject("shape").AddComponent<XdeMeshCollider>();
            XdeEditor.Network.ServerSettings.GetServerSettings(); // made (and selected) once, as in a set-up project
            Selection.activeGameObject = body.gameObject;
            // Parenting through Undo is a hierarchy change the hook sees, and it puts the collider
            // under the body.
            Undo.SetTransformParent(shape.transform, body.transform, "Parent shape");
            EditorHost.Tick(); // the collider's scale and state are recorded
            // Clears any mark the set-up steps may have left, so the asserts only see what the
            // later changes do.
            body.MarkPersistenceAsDeprecated(false);

            // An unrelated creation, with the body's scale unchanged, must leave the flag off.
            Undo.RegisterCreatedObjectUndo(new GameObject("other"), "Create other");
            EditorHost.Tick();
            Assert.False(body.deprecatedPersistence);

            // The scale change alone is not checked; the next hierarchy change and tick are what
            // set the flag.
            body.transform.localScale = new Vector3(2, 2, 2);
            Undo.RegisterCreatedObjectUndo(new GameObject("again"), "Create again");
            EditorHost.Tick();
            Assert.True(body.deprecatedPersistence);

            // After the round trip the body is looked up again by the primitive's name Cube rather
            // than through the body variable.
            EditorApplication.EnterPlaymode();
            EditorApplication.ExitPlaymode();
            Assert.False(GameObject.Find("Cube").GetComponent<XdeRigidBody>().deprecatedPersistence); // the scene put back after play
        }

        /// <summary>
        /// Two bodies share id 5 in a scene that is saved and reopened. After one editor tick, one
        /// of them still has 5 and the other has a different id.
        /// </summary>
        [Fact]
        public void APastedBodyWithAnIdAlreadyInUseGetsANewOneOnTheNextEditorUpdate()
        {
            Load(typeof(XsmUIDOverseer));
            new GameObject("a").AddComponent<XdeRigidBody>().Id = 5;
            new GameObject("b").AddComponent<XdeRigidBody>().Id = 5; // a pasted copy
            EditorSceneManager.SaveScene(SceneManager.GetActiveScene(), "Assets/Plant.unity");
            var opened = EditorSceneManager.OpenScene("Assets/Plant.unity");

            EditorHost.Tick();

            // Each root object is expected to carry a body, and two distinct ids with 5 among them
            // means exactly one body was renumbered.
            int[] ids = opened.GetRootGameObjects().Select(g => g.GetComponent<XdeRigidBody>().Id).ToArray();
            Assert.Contains(5, ids);
            Assert.Equal(2, ids.Distinct().Count());
        }
    }
}
