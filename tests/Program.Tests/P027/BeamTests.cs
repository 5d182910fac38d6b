using System.Linq;
using MessagePack;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // J15: a circular beam (cable) is uploaded with its nodes and material.
    public class BeamTests : World
    {
        [Fact]
        public void ACableIsUploadedWithItsNodesAndMaterial()
        {
            using var server = PhysicsServer.Server.Start(5813, "xsm");
            var scene = SimulationTests.NewScene(5813);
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
            Assert.Equal(12, MessagePackSerializer.Deserialize<int>(uploaded.values["nb_nodes"]));
            Assert.Equal(0.5, MessagePackSerializer.Deserialize<double>(uploaded.values["linear_mass"]), 6);
        }
    }
}
