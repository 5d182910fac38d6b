/*
 * Tests for circular beams (cables). Each test starts a physics server, opens a scene on the same
 * port and builds a cable from a beam material and either start and end transforms or a reference
 * configuration. It then enters play mode and waits for the scene to go active. The first two
 * tests decode the MessagePack values the server received for the beam and its attach. The later
 * ones check the graphical node positions the client gets back, the renderer's curvature flag, the
 * stretcher, and the swept-volume recording and mesh, using Run to wait on each async call through
 * the play loop.
 */
using System.Linq;
using MessagePack;
using RalmeTor.Core;
using xde.unity.math;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A circular beam (cable) is uploaded with its nodes and material, and stretched.
    public class BeamTests : World
    {
        [Fact]
        public void ACableIsUploadedWithItsNodesAndMaterial()
        {
            using var server = PhysicsServer.Server.Start(5813, "xsm");
            var scene = SimulationTests.NewScene(5813);
            // Twelve nodes along a straight 1 m cable, from 'start' at the origin to 'end' at (1,
            // 0, 0).
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            beam.beamMaterial = ScriptableObject.CreateInstance<BeamMaterial>();
            beam.beamMaterial.linearMass = 0.5f;
            beam.straightBeamNbNodes = 12;
            beam.referenceStartPosition = new GameObject("start").transform;
            beam.referenceEndPosition = new GameObject("end").transform;
            beam.referenceEndPosition.position = new Vector3(1, 0, 0);

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var uploaded = server.Scene.Components.Single(c => c.type == "core/Beam");
            // Values arrive as MessagePack bytes keyed by name; the linear mass starts as a float,
            // so it is compared to 6 decimals.
            Assert.Equal(12, MessagePackSerializer.Deserialize<int>(uploaded.values["nb_nodes"]));
            Assert.Equal(0.5, MessagePackSerializer.Deserialize<double>(uploaded.values["linear_mass"]), 6);
        }

        // A body attached by its position to a straight 2 m cable holds the node nearest it, the middle one.
        [Fact]
        public void ABodyAttachedByItsPositionHoldsTheCablesNearestNode()
        {
            using var server = PhysicsServer.Server.Start(6217, "xsm");
            var scene = SimulationTests.NewScene(6217);
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            beam.beamMaterial = ScriptableObject.CreateInstance<BeamMaterial>();
            // Eleven nodes over 2 m are 0.2 m apart, at x = 0, 0.2, …, 2; the clamp at (1, 0.1, 0)
            // is nearest to x = 1, which is node index 5.
            beam.straightBeamNbNodes = 11;
            beam.referenceStartPosition = new GameObject("start").transform;
            beam.referenceEndPosition = new GameObject("end").transform;
            beam.referenceEndPosition.position = new Vector3(2, 0, 0);
            var attach = beam.gameObject.AddComponent<XdeCircularBeamAttach>();
            attach.body = SimulationRuleTests.Body("clamp", new Vector3(1, 0.1f, 0));
            // The attach is listed in the beam's attachPoints as well as being added as a
            // component on the cable.
            beam.attachPoints = new[] { attach };

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var uploaded = server.Scene.Components.Single(c => c.type == "core/BeamAttach");
            Assert.Equal(5, MessagePackSerializer.Deserialize<int>(uploaded.values["node_index"]));
        }

        // A cable bent under its renderer's minimum bend radius is too tight on the nodes the server publishes; its
        // stretcher lengthens it in steps along the line between its ends, where the server lays its nodes, and straight
        // it is fine again.
        [Fact]
        public void AStretcherStraightensABentCableAlongItsEnds()
        {
            using var server = PhysicsServer.Server.Start(6166, "xsm");
            var scene = SimulationTests.NewScene(6166);
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            beam.beamMaterial = ScriptableObject.CreateInstance<BeamMaterial>();
            beam.configurationType = xde_types.core.beam_configuration.NonOriented;
            // Five nodes on a circle of radius 0.1 m, at angles i·π/6 (0°, 30°, 60°, 90° and
            // 120°). Neighbours are 2·0.1·sin(15°) ≈ 0.052 m apart, and the arc's 0.1 m radius is
            // below the renderer's 0.2 m minimum.
            beam.referenceConfiguration = Enumerable.Range(0, 5).Select(i => new Displacement(0.1f * new Vector3(Mathf.Cos(i * Mathf.PI / 6), Mathf.Sin(i * Mathf.PI / 6), 0))).ToArray();
            var rendering = beam.gameObject.AddComponent<XdeBeamMeshRenderer>();
            rendering.m_minimumBendRadius = 0.2f;
            rendering.RenderingMode = XdeBeamMeshRenderer.Rendering.CURVATURE;
            var monitor = beam.gameObject.AddComponent<RalmeTor.Core.Monitoring.XdeBeamVelocityMonitor>();
            monitor.beam = beam;
            var stretcher = beam.gameObject.AddComponent<XdeBeamStretcher>();
            stretcher.beam = beam;
            stretcher.velMonitor = monitor;
            // A relative increase of 1 targets double the length, reached in steps of 0.25; that
            // is why the wait below targets 2 × bent and waits for runStretch to turn off.
            stretcher.relativeSizeIncrement = 1f;
            stretcher.intermediateSizeIncrement = 0.25f;
            PlayLoop.EnterPlayMode();
            // Waiting for five graphical positions ensures the server has published the nodes
            // before their length is measured.
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE && beam.GraphicalPositions.Length == 5);
            Assert.False(rendering.m_cableHasValidCurvature);
            // Sums the four segment lengths between the five nodes; for the arc, bent ≈ 4 × 0.052
            // ≈ 0.207 m.
            float Length() => Enumerable.Range(1, 4).Sum(i => Vector3.Distance(beam.GraphicalPositions[i - 1].position, beam.GraphicalPositions[i].position));
            float bent = Length();

            stretcher.IncreaseLength();
            // Waits until the stretcher stops and the length reaches twice the bent length within
            // 1 mm, about 0.414 m.
            SimulationTests.PlayUntil(() => !stretcher.runStretch && Length() > 2 * bent - 1e-3f);
            Assert.Equal(2 * bent, Length(), 3);
            // The last published node lies where the stretcher placed it; the two are compared as
            // Vector3d.
            Assert.Equal(stretcher.StretchedPositions.positions[4].position, (Vector3d)beam.GraphicalPositions[4].position);
            Assert.True(rendering.m_cableHasValidCurvature);
        }

        // A cable's end attached to a body goes with it when the body moves, bending the cable under its minimum radius;
        // the cable's swept volume has a voxel at each place its nodes took.
        [Fact]
        public void AnAttachedEndGoesWithItsBodyAndBendsTheCable()
        {
            using var server = PhysicsServer.Server.Start(6167, "xsm");
            var scene = SimulationTests.NewScene(6167);
            var plug = SimulationRuleTests.Body("plug", new Vector3(1, 0, 0));
            plug.transform.localScale = 0.05f * Vector3.one;
            // The free joint is what lets the test move the plug later with SetPositionAsync.
            var free = plug.gameObject.AddComponent<XdeFreeJoint>();
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            beam.beamMaterial = ScriptableObject.CreateInstance<BeamMaterial>();
            beam.straightBeamNbNodes = 11;
            beam.referenceStartPosition = new GameObject("start").transform;
            // The end reference is the plug itself, so the cable runs straight for 1 m from the
            // origin to the plug, with its 11 nodes 0.1 m apart.
            beam.referenceEndPosition = plug.transform;
            var rendering = beam.gameObject.AddComponent<XdeBeamMeshRenderer>();
            rendering.m_minimumBendRadius = 0.2f;
            rendering.RenderingMode = XdeBeamMeshRenderer.Rendering.CURVATURE;
            var attach = beam.gameObject.AddComponent<XdeCircularBeamAttach>();
            // End mode ties the cable's last node to the plug, so node 10 follows it.
            attach.mode = xde_types.core.beam_attach_mode.End;
            attach.body = plug;
            beam.attachPoints = new[] { attach };
            var swept = new GameObject("sweep").AddComponent<XdeBeamSweptVolume>();
            swept.beam = beam;
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE && beam.GraphicalPositions.Length == 11);
            Assert.True(rendering.m_cableHasValidCurvature);
            Run(swept.LaunchTrajectoryRecordingAsync(false));
            long started = server.Scene.Frame; // a step records the nodes' places before the move
            SimulationTests.PlayUntil(() => server.Scene.Frame > started);

            var moved = new Vector3(1, 0.2f, 0);
            // The returned task is discarded; the wait below is on node 10 reaching the plug's new
            // place and on the curvature flag turning false.
            _ = free.SetPositionAsync(new Displacement(moved, Quaternion.identity));
            SimulationTests.PlayUntil(() => Vector3.Distance(beam.GraphicalPositions[10].position, moved) < 1e-3f && !rendering.m_cableHasValidCurvature);
            // Node 9 stays at (0.9, 0, 0) while node 10 rises 0.2 m, so the last segment turns
            // sharply.
            Assert.Equal(new Vector3(0.9f, 0, 0), beam.GraphicalPositions[9].position);
            Assert.False(rendering.m_cableHasValidCurvature);
            Run(swept.StopTrajectoryRecordingAsync());
            var mesh = swept.ComputeTrajectorySweptVolumeMeshAsync();
            Run(mesh);
            // Eleven node places recorded before the move plus node 10's new place make 12 places,
            // with 8 vertices for each place's voxel.
            Assert.Equal(12 * 8, mesh.Result.vertexCount);
        }

        // From the host: a cable bent to a 0.1 m radius, under its renderer's 0.2 m minimum, shows red; its swept volume
        // (a script hidden from the Component menu, dragged onto an object) records its nodes' places and exports the mesh.
        [Fact]
        public void AHostMadeCableShowsItsBendAndExportsItsSweptVolume()
        {
            using var server = PhysicsServer.Server.Start(6391, "xsm");
            // The mesh is exported under the project's Assets folder so that AssetDatabase can
            // load it afterwards.
            string asset = System.IO.Path.Combine(Project, "Assets", "CableSweep.asset");
            // Points the client at port 6391, builds the scene object, the collision and contact
            // rule sets, and a scene context with its installer. It then builds a cable from three
            // reference positions on a 0.1 m arc (0°, 45°, 90°) converted to displacements, adds a
            // CURVATURE renderer with a 0.2 m minimum bend radius and a sweep object. Finally it
            // plays, records, stops, computes and exports, with waits that give the async steps
            // time to finish.
            string output = Host("--project", Project, "set", "Assets/Resources/XsmClientSettings.asset/ClientSettings.desc.connection.serverPort", "6391",
                "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Xde Scene",
                "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                "set", "SceneContext/SceneContext._monoInstallers.Array.size", "1", "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "cable", "select", "cable", "menu", "Component/XDE/Bodies/Xde Circular Beam",
                "menu", "Assets/Create/XDE/BeamMaterial", "set", "cable/XdeCircularBeam.beamMaterial", "Assets/BeamMaterial.asset",
                "set", "cable/XdeCircularBeam.configurationType", "configuration_positions", "set", "cable/XdeCircularBeam.referencePositions.Array.size", "3",
                "set", "cable/XdeCircularBeam.referencePositions.Array.data[0]", "0.1,0,0", "set", "cable/XdeCircularBeam.referencePositions.Array.data[1]", "0.0707,0.0707,0",
                "set", "cable/XdeCircularBeam.referencePositions.Array.data[2]", "0,0.1,0", "click", "Convert beam to displacement reference", "inspect", "cable", "XdeCircularBeam",
                "select", "cable", "menu", "Component/XDE/Rendering/Xde Beam Mesh Renderer",
                "set", "cable/XdeBeamMeshRenderer.m_renderingMode", "CURVATURE", "set", "cable/XdeBeamMeshRenderer.m_minimumBendRadius", "0.2",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "sweep", "drag", "src/RalmeTor/Core/XdeBeamSweptVolume.cs", "sweep",
                "set", "sweep/XdeBeamSweptVolume.beam", "cable/XdeCircularBeam", "play", "20", "wait", "2", "inspect", "cable", "MeshRenderer",
                "click", "Create XdeBeamSweptVolumeRenderer", "inspect", "sweep", "XdeBeamSweptVolume", "click", "Record trajectory", "inspect", "sweep", "XdeBeamSweptVolume",
                "wait", "1", "click", "Stop recording", "inspect", "sweep", "XdeBeamSweptVolume", "wait", "1",
                "click", "Compute beam trajectory swept volume", "inspect", "sweep", "XdeBeamSweptVolume", "wait", "2", "inspect", "sweep", "XdeBeamSweptVolume",
                "file", asset, "click", "Export mesh", "inspect", "sweep", "XdeBeamSweptVolume");
            // The inspected MeshRenderer reports its vertex colours; pure red RGBA(1, 0, 0, 1)
            // marks the bend that is tighter than the minimum radius.
            Assert.Contains("Vertex Color: RGBA(1.000, 0.000, 0.000, 1.000) x24", output);
            // Three nodes give 3 × 8 vertices, eight for the voxel at each node's place.
            Assert.Equal(3 * 8, UnityEditor.AssetDatabase.LoadAssetAtPath<Mesh>("Assets/CableSweep.asset").vertexCount);
        }

        /// <summary>
        /// Runs the play loop until the task finishes, then fails the test if the task faulted or
        /// was cancelled; the tests' async calls only advance as frames run.
        /// </summary>
        static void Run(System.Threading.Tasks.Task task) { SimulationTests.PlayUntil(() => task.IsCompleted); Assert.True(task.IsCompletedSuccessfully); }
    }
}
