/*
 * Tests inspector buttons during a running simulation. Most tests start a physics server on a port
 * of their own, build a scene bound to that port, enter play mode and wait until the simulation is
 * ACTIVE before pressing a button. Results are read back from the server's scene, from the
 * component's fields or from the static XdeStateSaver.stateSaves list. Because that list outlives
 * each test, counts are taken relative to its size before play.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MessagePack;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;
using static Program.Tests.RalmeTorTests.SimulationTests;

namespace Program.Tests.XdeEditorTests
{
    // In a running simulation, a joint controller's inspector sends its gains, the latency monitor's inspector
    // times echoes to the server, the state saver's inspector saves states.
    public class SimulationInspectorTests : World
    {
        [Fact]
        public void UpdateGainsSendsThePDGainsOfTheController()
        {
            using var server = PhysicsServer.Server.Start(5944, "xsm");
            var scene = NewScene(5944);
            var parent = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>();
            parent.gameObject.AddComponent<XdeMeshCollider>();
            // The parent has a fixed joint and the child a hinge toward the parent, which gives
            // the controller a joint to drive.
            parent.gameObject.AddComponent<XdeFixedJoint>();
            var child = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>();
            child.gameObject.AddComponent<XdeMeshCollider>();
            var hinge = child.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = parent;
            hinge.childBody = child;
            var controller = child.gameObject.AddComponent<XdeUnitJointPDController>();
            controller.targetJoint = hinge;

            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            // The gains change only once the simulation is ACTIVE, so the button has to send them
            // to the running scene.
            controller.proportionalGain = 42;
            controller.derivedGain = 3;
            EditorHost.PressButton("Update gains");
            EditorHost.DrawInspector(controller);

            // The controller is found on the server by its component type. Single also requires
            // that exactly one such component was uploaded.
            var uploaded = server.Scene.Components.Single(c => c.type == "core/UnitJointController");
            // The gains arrive asynchronously, so play continues until the key appears.
            PlayUntil(() => server.Scene.Get(uploaded.id).values.ContainsKey("gains"));
            // The gains are a MessagePack array of doubles in the order proportional, derived: 42
            // and 3.
            Assert.Equal(new[] { 42.0, 3.0 }, MessagePackSerializer.Deserialize<double[]>(server.Scene.Get(uploaded.id).values["gains"]));
        }

        // The PID and PD controllers' inspectors warn that the target joint must be reduced while it is set not reduced,
        // and not once it is reduced or left to the automatic reduction (a joint's default).
        [Fact]
        public void TheControllersMustBeReducedWarningShowsOnlyForAJointSetNotReduced()
        {
            foreach (string controller in new[] { "PID", "PD" })
            {
                // Each call runs a new host that makes a cube with a hinge and the controller,
                // sets the hinge's reductionMode and returns the inspected controller's text.
                string inspect(string mode) => Host("--project", Project, "menu", "GameObject/3D Object/Cube", "select", "Cube",
                    "menu", "Component/XDE/Joints/Xde Hinge Joint", "select", "Cube", "menu", "Component/XDE/Joints/Xde Unit Joint " + controller + " Controller",
                    "set", "Cube/XdeHingeJoint.reductionMode", mode, "inspect", "Cube", "XdeUnitJoint" + controller + "Controller");

                Assert.Contains("Target Joint must be reduced!", inspect("NOT_REDUCED"));
                Assert.DoesNotContain("Target Joint must be reduced!", inspect("REDUCED"));
                Assert.DoesNotContain("Target Joint must be reduced!", inspect("AUTO"));
            }
        }

        [Fact]
        public void SaveStateKeepsTheRunningStateInMemoryAndWritesItToTheChosenFile()
        {
            using var server = PhysicsServer.Server.Start(5945, "xsm");
            var scene = NewScene(5945);
            GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>().gameObject.AddComponent<XdeMeshCollider>();
            var saver = scene.gameObject.AddComponent<XdeStateSaver>();
            int before = XdeStateSaver.stateSaves.Count;
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            EditorHost.PressButton("Save state");
            EditorHost.DrawInspector(saver);
            PlayUntil(() => XdeStateSaver.stateSaves.Count > before);
            string file = System.IO.Path.Combine(Project, "Saves", "first.sav");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            // NextFilePath answers the save dialog the next button opens.
            EditorHost.NextFilePath = file;
            EditorHost.PressButton("Save state to file");
            EditorHost.DrawInspector(saver);

            // One state more than before shows that writing to file used the saved state instead
            // of adding another. The file must also load back into a state.
            Assert.Equal(before + 1, XdeStateSaver.stateSaves.Count);
            Assert.NotNull(XdeStateSaver.LoadStateFromFile(file));
        }


        // From a scene never saved (File > New Scene), the states in memory are applied to new scenes, a scene file per
        // state, and the open scene stays, without an error.
        [Fact]
        public void StatesInMemoryGoToNewScenesFromASceneNeverSaved()
        {
            using var server = PhysicsServer.Server.Start(5946, "xsm");
            // Starting from an empty new scene leaves the active scene without a path.
            UnityEditor.SceneManagement.EditorSceneManager.NewScene(UnityEditor.SceneManagement.NewSceneSetup.EmptyScene, UnityEditor.SceneManagement.NewSceneMode.Single);
            var scene = NewScene(5946);
            GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>().gameObject.AddComponent<XdeMeshCollider>();
            var saver = scene.gameObject.AddComponent<XdeStateSaver>();
            int before = XdeStateSaver.stateSaves.Count;
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            EditorHost.PressButton("Save state");
            EditorHost.DrawInspector(saver);
            PlayUntil(() => XdeStateSaver.stateSaves.Count > before);
            // The saved state stays in the static list after play ends and is applied in edit
            // mode.
            PlayLoop.ExitPlayMode();

            saver = Object.FindFirstObjectByType<XdeStateSaver>(); // the scene put back as it was before play
            // Scene files are named after the chosen path plus _state and the state's index. The
            // state saved here sits at index before, so run.unity gives run_state{before}.unity.
            EditorHost.NextFilePath = System.IO.Path.Combine(Project, "Assets", "Scenes", "run.unity");
            string output = Output(() =>
            {
                EditorHost.PressButton("Apply states in memory to new scenes");
                EditorHost.DrawInspector(saver);
            });

            Assert.DoesNotContain("Exception", output);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Project, "Assets", "Scenes", "run_state" + before + ".unity")));
            // An empty path shows the open scene is still the unsaved one and was not replaced by
            // a generated scene.
            Assert.Equal("", UnityEngine.SceneManagement.SceneManager.GetActiveScene().path);
        }
    
        [Fact]
        public void LatencyMonitoringTimesEchoesToTheServerUntilStopped()
        {
            using var server = PhysicsServer.Server.Start(6123, "xsm");
            var scene = NewScene(6123);
            var monitor = scene.gameObject.AddComponent<RalmeTor.Core.Monitoring.XdePerformancesTimerMonitor>();
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            EditorHost.PressButton("Start latency monitoring");
            EditorHost.DrawInspector(monitor);
            // maxLatency above zero means at least one echo has been timed.
            PlayUntil(() => monitor.maxLatency > 0);
            EditorHost.PressButton("Stop");
            EditorHost.DrawInspector(monitor);

            Assert.False(monitor.MonitoringInProgress);
            // The average must lie between the shortest and longest timed echo.
            Assert.InRange(monitor.avgLatency, monitor.minLatency, monitor.maxLatency);
            Assert.True(server.Scene.Running); // paused for each echo, then resumed
        }
    }
}
