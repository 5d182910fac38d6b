/*
 * Tests scene-level inspectors using the same press-then-draw Click helper. Covered are the
 * engine-defaults button in edit mode and while a simulation runs, the conveyor creator's create
 * and destroy buttons and its keypoint fields under undo, and the connection's Connect button for
 * a scene that does not connect by itself. The calibration tool is tested in frame mode and in
 * points mode. Both calibration tests use one set-up that enters play mode and puts a tracker
 * under a tracking frame; calibrating moves the tracking frame so the tracker lands on the world
 * nodes.
 */
using System.IO;
using RalmeTor.Core;
using RalmeTor.Core.Utils;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using xde_types.core;
using Xunit;
using static Program.Tests.RalmeTorTests.SimulationTests;

namespace Program.Tests.XdeEditorTests
{
    // The conveyor creator's inspector builds and removes a conveyor; in play mode, the connection's Connect button and
    // the calibration tool's calibrate, export and import buttons.
    public class SceneInspectorTests : World
    {
        static void Click(string label, Object target)
        {
            EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        /// <summary>
        /// The VOXELS engine starts with non-default values. One click sets them to 0.01, 0.02 and
        /// 10 and records an undo step named "Change XdeScene".
        /// </summary>
        [Fact]
        public void SetDefaultParametersGivesTheEnginesDefaultsInOneUndoStep()
        {
            var scene = new GameObject("Xde Scene").AddComponent<XdeScene>();
            scene.engine = collision_solver.VOXELS;
            scene.LMDmax = 1;
            scene.voxelSize = 0.5;
            scene.gaussSeidelMinIter = 3;

            Click("Set default parameters for engine", scene);

            Assert.Equal(0.01, scene.LMDmax);
            Assert.Equal(0.02, scene.voxelSize);
            Assert.Equal(10, scene.gaussSeidelMinIter);
            Assert.Contains("Change XdeScene", EditorHost.UndoSteps);
        }

        /// <summary>
        /// Once the scene is active, the same button leaves the engine fields unchanged.
        /// </summary>
        [Fact]
        public void WhileTheSimulationRunsTheEngineSettingsStayAsTheyAre()
        {
            using var server = PhysicsServer.Server.Start(5875, "xsm");
            var scene = NewScene(5875);
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            // Set after activation, so the value checked is the one present when the button is
            // pressed.
            scene.gaussSeidelMinIter = 3;

            Click("Set default parameters for engine", scene);

            Assert.Equal(3, scene.gaussSeidelMinIter);
        }

        /// <summary>
        /// The path runs from the origin to (1,0,0). Two clicks make only one object named "belt
        /// conveyor", with 11 children. Child 5 sits at 0.5, which matches children evenly spaced
        /// 0.1 apart from 0 to 1; each child carries a sliding-velocity body.
        /// </summary>
        [Fact]
        public void CreateConveyorLaysRollersAlongThePathOnceAndDestroyConveyorRemovesThem()
        {
            var start = new GameObject("start").transform;
            var end = new GameObject("end").transform;
            end.position = new Vector3(1, 0, 0);
            var creator = new GameObject("belt").AddComponent<XdeConveyorCreator>();
            creator.linearKeypoints = new[] { start, end };

            Click("Create conveyor", creator);
            Click("Create conveyor", creator);

            var conveyor = Assert.Single(Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None), g => g.name == "belt conveyor");
            Assert.Equal(11, conveyor.transform.childCount);
            Assert.Equal(new Vector3(0.5f, 0, 0), conveyor.transform.GetChild(5).position);
            Assert.NotNull(conveyor.transform.GetChild(5).GetComponent<XdeRigidBodySlidingVelocity>());

            Click("Destroy conveyor", creator);
            // Destroy leaves no object whose name starts with "belt conveyor".
            Assert.DoesNotContain(Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None), g => g.name.StartsWith("belt conveyor"));
        }

        [Fact]
        public void AConveyorWithoutAPathIsNotCreated()
        {
            // A circle-type creator given no keypoints must not add any children when Create is
            // clicked.
            var creator = new GameObject("belt").AddComponent<XdeConveyorCreator>();
            creator.conveyorType = XdeConveyorCreator.ConveyorType.CIRCLE;

            Click("Create conveyor", creator);

            Assert.Equal(0, creator.transform.childCount);
        }

        [Fact]
        public void ABezierPointPickedInTheInspectorIsTakenBackByUndo()
        {
            var point = new GameObject("point").transform;
            var creator = new GameObject("belt").AddComponent<XdeConveyorCreator>();
            creator.conveyorType = XdeConveyorCreator.ConveyorType.QUADRATIC;

            // The "Point 1" field takes the object path with its component and fills index 0 of
            // quadraticKeypoints.
            EditorHost.EnterValue("Point 1", "point/Transform");
            EditorHost.DrawInspector(creator);
            Assert.Same(point, creator.quadraticKeypoints[0]);

            // Undo takes the pick back, so the field was set as an undoable change.
            UnityEditor.Undo.PerformUndo();

            Assert.Null(creator.quadraticKeypoints[0]);
        }

        [Fact]
        public void ConnectStartsASceneThatDoesNotConnectOnItsOwn()
        {
            using var server = PhysicsServer.Server.Start(5877, "xsm");
            var scene = NewScene(5877);
            scene.autoConnect = false;
            var connection = new GameObject("connection").AddComponent<XdeConnection>();
            connection.scene = scene;
            connection.desc = XdeNetwork.ClientSettings.getClientSettings().desc;
            PlayLoop.EnterPlayMode();
            // Twenty frames without autoConnect must not reach the active state, so reaching it
            // afterwards is due to Connect.
            for (int i = 0; i < 20; i++) PlayLoop.Frame();
            Assert.NotEqual(SIMULATION_STATE.ACTIVE, scene.SimulationState);

            Click("Connect", connection);
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
        }

        /// <summary>
        /// Enters play mode before building the objects. Because SetParent is called with
        /// worldPositionStays false, the tracker starts at the tracking frame's origin.
        /// </summary>
        static XdeCalibrationTool CalibrationTool(out Transform tracking, out Transform tracker)
        {
            PlayLoop.EnterPlayMode();
            tracking = new GameObject("tracking").transform;
            tracker = new GameObject("tracker").transform;
            tracker.SetParent(tracking, false);
            var tool = new GameObject("calibration").AddComponent<XdeCalibrationTool>();
            tool.deviceRef = tracking;
            tool.deviceNode = tracker;
            return tool;
        }

        /// <summary>
        /// The tracker sits at local (1,0,0) and the target at (5,2,0), so calibrating puts
        /// tracking at (4,2,0). Exporting, resetting tracking to the origin and importing brings
        /// the tracker back onto the target.
        /// </summary>
        [Fact]
        public void CalibrateFrameBringsTheTrackerOntoItsNodeAndTheExportedFrameImportsBack()
        {
            var tool = CalibrationTool(out Transform tracking, out Transform tracker);
            tracker.localPosition = new Vector3(1, 0, 0);
            tool.worldNode = new GameObject("target").transform;
            tool.worldNode.position = new Vector3(5, 2, 0);

            Click("Calibrate frame", tool);
            Assert.True(Vector3.Distance(new Vector3(4, 2, 0), tracking.position) < 1e-5f);

            EditorHost.NextFilePath = Path.Combine(Project, "calib.xml");
            Click("Select File", tool);
            Click("Export", tool);
            tracking.position = Vector3.zero;
            Click("Import", tool);

            Assert.True(Vector3.Distance(tool.worldNode.position, tracker.position) < 1e-5f);
        }

        [Fact]
        public void CalibratingThreePointsFitsTheTrackingFramesRotationAndOffset()
        {
            var tool = CalibrationTool(out Transform tracking, out Transform tracker);
            tool.mode = XdeCalibrationTool.CalibrationMode.Points;
            var turn = Quaternion.AngleAxis(90, Vector3.up);
            var offset = new Vector3(1, 2, 3);
            var points = new[] { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 2) };
            // Each world node is the matching point turned 90 degrees about the up axis and
            // shifted by (1,2,3).
            tool.worldNodes = System.Array.ConvertAll(points, p => new GameObject("node").transform);
            for (int i = 0; i < points.Length; i++)
                tool.worldNodes[i].position = offset + turn * points[i];

            // Each point is calibrated while the tracker sits at that local position, so the fit
            // must recover the offset and turn; the loose tolerances allow for a fitted result.
            for (int i = 0; i < points.Length; i++)
            {
                tracker.localPosition = points[i];
                Click($"Calibrate point {i}", tool);
            }

            Assert.True(Vector3.Distance(offset, tracking.position) < 1e-3f);
            Assert.True(Quaternion.Angle(turn, tracking.rotation) < 0.1f);
        }
    }
}
