using Interact.Simulation;
using RalmeTor.Core;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractTests
{
    // The cable settings pushed onto its beam.
    public class CablePropertiesTests : World
    {
        // No computed cable yet (a new cable's default): the beam's renderer is shown again afterwards.
        [Fact]
        public void GenerateNodesWithNoComputedCableKeepsTheBeamShown()
        {
            var beam = new GameObject("Cable").AddComponent<XdeCircularBeam>();
            var renderer = beam.gameObject.AddComponent<XdeBeamMeshRenderer>();
            var cable = new Cable { CircularBeam = beam };

            cable.GenerateNodes();

            Assert.True(renderer.enabled);
        }
    }
}
