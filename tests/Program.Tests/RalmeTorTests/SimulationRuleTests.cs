/*
 * Drives the scene start against a local physics server in three cases. Also provides the Body and
 * MenuBody helpers that other tests use to make a physics body in code or through host commands.
 */
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // The rules the simulation start rests on: a refused connection, a component that can't be configured and one whose optional frame is left empty.
    public class SimulationRuleTests : World
    {
        /// <summary>
        /// A cube primitive gives the mesh collider a mesh to take. The mesh collider is added
        /// before the rigid body.
        /// </summary>
        internal static XdeRigidBody Body(string name, Vector3 position)
        {
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = name;
            body.transform.position = position;
            body.AddComponent<XdeMeshCollider>();
            return body.AddComponent<XdeRigidBody>();
        }

        // The host's commands making a cube body at that place: its mesh collider (its Reset takes the cube's mesh) and rigid body.
        internal static string[] MenuBody(string name, Vector3 position) => new[] { "menu", "GameObject/3D Object/Cube", "set", "Cube/GameObject.m_Name", name,
            "select", name, "menu", "Component/XDE/Bodies/Xde Mesh Collider", "menu", "Component/XDE/Bodies/Xde Rigid Body",
            "set", name + "/Transform.m_LocalPosition", System.FormattableString.Invariant($"{position.x},{position.y},{position.z}") };

        [Fact]
        public void ARefusedConnectionKeepsTheSceneInactiveUntilTheServerComes()
        {
            var scene = SimulationTests.NewScene(5811);
            Body("box", Vector3.zero);
            PlayLoop.EnterPlayMode();
            // With no server on the port, 20 frames still leave the scene inactive rather than
            // failed.
            for (int i = 0; i < 20; i++)
                PlayLoop.Frame();
            Assert.Equal(SIMULATION_STATE.INACTIVE, scene.SimulationState);

            // The server is started late on the same port. The scene reaches it on its own,
            // without entering play mode again.
            using var server = PhysicsServer.Server.Start(5811, "xsm");
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            Assert.True(server.Scene.Running);
        }

        [Fact]
        public void ABeamWithoutMaterialFailsTheStartAndTheServerDoesNotRun()
        {
            using var server = PhysicsServer.Server.Start(5812, "xsm");
            var scene = SimulationTests.NewScene(5812);
            new GameObject("cable").AddComponent<XdeCircularBeam>();
            PlayLoop.EnterPlayMode();
            // The start ends in FAILED, and the server's scene never runs.
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.FAILED);
            Assert.Equal(SIMULATION_STATE.FAILED, scene.SimulationState);
            Assert.False(server.Scene.Running);
        }

        [Fact]
        public void ACouplingWhoseReferenceIsLeftEmptyConfiguresAndTheSimulationStarts()
        {
            using var server = PhysicsServer.Server.Start(5857, "xsm");
            var scene = SimulationTests.NewScene(5857);
            var tool = Body("tool", Vector3.zero);
            var coupling = tool.gameObject.AddComponent<XdeCartesianPDcoupling>();
            coupling.targetRigidBody = tool;
            coupling.H_jc_0_t0 = new GameObject("frame").transform; // H_ref left empty, as the coupling allows
            PlayLoop.EnterPlayMode();
            // The wait accepts either end state, so a failed start ends the wait at once and fails
            // the assert below.
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE || scene.SimulationState == SIMULATION_STATE.FAILED);
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            Assert.True(server.Scene.Running);
        }
    }
}
