using System.Linq;
using MessagePack;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // J15: a circular beam (cable) is uploaded with its nodes and material, and stretched.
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

        // J15: a stretcher lengthens its cable by its increment in small steps, laying the nodes evenly along the line
        // from the first to the last.
        [Fact]
        public void AStretcherLengthensTheCableInStepsAlongItsEnds()
        {
            using var server = PhysicsServer.Server.Start(6166, "xsm");
            var scene = SimulationTests.NewScene(6166);
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            beam.beamMaterial = ScriptableObject.CreateInstance<BeamMaterial>();
            beam.straightBeamNbNodes = 11;
            beam.referenceStartPosition = new GameObject("start").transform;
            beam.referenceEndPosition = new GameObject("end").transform;
            beam.referenceEndPosition.position = new Vector3(2, 0, 0);
            var monitor = beam.gameObject.AddComponent<RalmeTor.Core.Monitoring.XdeBeamVelocityMonitor>();
            monitor.beam = beam;
            var stretcher = beam.gameObject.AddComponent<XdeBeamStretcher>();
            stretcher.beam = beam;
            stretcher.velMonitor = monitor;
            stretcher.relativeSizeIncrement = 0.1f;
            stretcher.intermediateSizeIncrement = 0.05f;
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            stretcher.IncreaseLength();
            PlayLoop.Frame();
            Assert.True(stretcher.runStretch);
            SimulationTests.PlayUntil(() => !stretcher.runStretch);
            Assert.Equal(2.2f, stretcher.CurrentLength, 3);
            var nodes = stretcher.StretchedPositions.positions;
            Assert.Equal(11, nodes.Count);
            Assert.Equal(0.22, nodes[1].position.x, 3);
            Assert.Equal(2.2, nodes[10].position.x, 3);
        }
    }
}
