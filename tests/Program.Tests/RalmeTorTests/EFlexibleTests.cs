/*
 * Tests for the eflexible plugin. The first two start a physics server on a port shared with a new
 * scene and append EFlexibleInstaller to the scene context's installers. They build a winch or a
 * tabulated tether, then decode the uploaded component's MessagePack values and references. The
 * last test drives the editor host to create a tabulated field asset, import a text table into it,
 * apply it and check the stored grid parameters.
 */
using System.Linq;
using MessagePack;
using RalmeTor.Core;
using RalmeTor.EFlexible;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A winch (drum, hinge and cable) and a tabulated tether are uploaded through the eflexible plugin.
    public class EFlexibleTests : World
    {
        [Fact]
        public void AWinchIsUploadedWithItsDrumHingeAndCable()
        {
            using var server = PhysicsServer.Server.Start(5823, "xsm");
            var scene = SimulationTests.NewScene(5823);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<EFlexibleInstaller>()).ToArray();
            var frame = SimulationRuleTests.Body("frame", Vector3.zero);
            // The fixed joint anchors the frame, which the drum's hinge uses as its parent.
            frame.gameObject.AddComponent<XdeFixedJoint>();
            var drum = SimulationRuleTests.Body("drum", Vector3.up);
            var hinge = drum.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = frame;
            hinge.childBody = drum;
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            beam.beamMaterial = ScriptableObject.CreateInstance<BeamMaterial>();
            // The cable starts at the drum's transform; its 'end' object stays at the origin.
            beam.referenceStartPosition = drum.transform;
            beam.referenceEndPosition = new GameObject("end").transform;
            var winch = drum.gameObject.AddComponent<XdeWinch>();
            winch.drum = drum;
            winch.hinge = hinge;
            winch.beam = beam;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var components = server.Scene.Components;
            var uploaded = components.Single(c => c.type == "eflexible/Winch");
            Assert.Equal(Mathf.PI / 2, MessagePackSerializer.Deserialize<double>(uploaded.values["welding_angle"]), 5);
            // The winch refers to the beam by the server id of the uploaded core/Beam component.
            Assert.Equal(components.Single(c => c.type == "core/Beam").id, MessagePackSerializer.Deserialize<long>(uploaded.references["beam"]));
        }

        // A tabulated tether is uploaded with its application points in its bodies' frames and its force table.
        [Fact]
        public void ATabulatedTetherIsUploadedWithItsPointsInBodyFrameAndItsForceTable()
        {
            using var server = PhysicsServer.Server.Start(6163, "xsm");
            var scene = SimulationTests.NewScene(6163);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<EFlexibleInstaller>()).ToArray();
            var ship = SimulationRuleTests.Body("ship", Vector3.zero);
            // The ship is turned 90° about y, so the winch point at world (1, 0, 0) lies at (0, 0,
            // 1) in the ship's frame, the offsetA asserted below.
            ship.transform.rotation = Quaternion.Euler(0, 90, 0);
            var robot = SimulationRuleTests.Body("robot", new Vector3(0, -5, 0));
            var tether = new GameObject("tether").AddComponent<XdeTabulatedTether>();
            tether.bodyA = ship;
            tether.applicationPointA = new GameObject("winch").transform;
            tether.applicationPointA.position = new Vector3(1, 0, 0);
            tether.bodyB = robot;
            tether.field = ScriptableObject.CreateInstance<XdeTabulationField>();
            // A 2 × 1 grid bounded at 10, with one cell at horizontal index 1 holding force A =
            // (3, 4).
            tether.field.parameters = new TGridParams { horizontalResolution = 2, verticalResolution = 1, far_bound = 10 };
            tether.field.values = new System.Collections.Generic.List<TGridValue> { new TGridValue { forceA = new Vector2(3, 4), hIndex = 1 } };

            // Output captures the log while play mode starts and the scene activates, so any
            // exception from the tether's setup appears in it.
            string log = Output(() =>
            {
                PlayLoop.EnterPlayMode();
                SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            });
            Assert.DoesNotContain("Exception", log); // its Start takes the force arrows' mesh from the shipped ContactArrow
            var uploaded = server.Scene.Components.Single(c => c.type == "eflexible/TabulatedTether");
            var offset = MessagePackSerializer.Deserialize<double[]>(uploaded.values["offsetA"]);
            // Rounding to 5 decimals absorbs the float error from the rotation.
            Assert.Equal(new[] { 0.0, 0.0, 1.0 }, offset.Select(v => System.Math.Round(v, 5)));
            var field = xde_types.eflexible.xde_tabulated_field.default_value();
            // The field is a serialized structure, decoded through the registry into a
            // default-initialised xde_tabulated_field.
            xsm.serialization.msgpack.Registry.Read(new System.IO.MemoryStream(uploaded.values["field"]), ref field);
            Assert.Equal((2, 1, 10.0), (field.horizontal_resolution, field.vertical_resolution, field.far_bound));
            var cell = Assert.Single(field.values);
            // The cell's hIndex of 1 arrives as i, and its force A keeps the values 3 and 4.
            Assert.Equal((1, 3.0, 4.0), (cell.i, cell.force_A.x, cell.force_A.y));
        }

        // A tabulation file's table (two levels of two points, then the file's end mark) is imported into a new
        // tabulated field from its inspector.
        [Fact]
        public void ATabulationFilesTableIsImportedIntoAField()
        {
            string file = System.IO.Path.Combine(Project, "aero.dat");
            // The asserts expect two levels of two points each, a far bound of 4 and an upper
            // bound of 1.0, matching the largest point value 4 and the last level 1.0 in this
            // table.
            System.IO.File.WriteAllText(file, "aero\n11\n2 0.5\n0 1 2\n4 1 2\n2 1.0\n0 1 2\n4 1 2\n-1 0\n");
            string asset = "Assets/New XdeTabulationField.asset";
            // Import reads the chosen file into the inspector, Apply writes it to the asset, and
            // the asset is then loaded through AssetDatabase.
            Host("--project", Project, "menu", "Assets/Create/XDE/Tabulated Field", "inspect", asset, "file", file, "click", "Import from file",
                "inspect", asset, "click", "Apply", "inspect", asset);
            var field = UnityEditor.AssetDatabase.LoadAssetAtPath<XdeTabulationField>(asset);
            Assert.Equal((2, 2, 4.0, 1.0), (field.parameters.verticalResolution, field.parameters.horizontalResolution, field.parameters.far_bound, field.parameters.upper_bound));
        }
    }
}
