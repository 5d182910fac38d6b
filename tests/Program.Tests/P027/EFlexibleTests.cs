using System.Linq;
using MessagePack;
using RalmeTor.Core;
using RalmeTor.EFlexible;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N5: a winch (drum, hinge and cable) is uploaded through the eflexible plugin, its angles in radians.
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
            frame.gameObject.AddComponent<XdeFixedJoint>();
            var drum = SimulationRuleTests.Body("drum", Vector3.up);
            var hinge = drum.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = frame;
            hinge.childBody = drum;
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            beam.beamMaterial = ScriptableObject.CreateInstance<BeamMaterial>();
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
            Assert.Equal(components.Single(c => c.type == "core/Beam").id, MessagePackSerializer.Deserialize<long>(uploaded.references["beam"]));
        }
    }
}
