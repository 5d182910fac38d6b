/*
 * Runs a body's mesh collider updater against a local physics server and decodes the mesh it
 * sends. Also checks that a terrain collider builds its meshes at the terrain's height rather than
 * at the origin's.
 */
using System.Linq;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A running body's mesh collider is given a new mesh, its vertices scaled then put in the body's frame.
    public class MeshColliderUpdaterTests : World
    {
        [Fact]
        public void ANewMeshIsSentScaledAndInTheBodysFrame()
        {
            // The server and the scene share the port, which is how the scene reaches this server.
            using var server = PhysicsServer.Server.Start(6169, "xsm");
            var scene = SimulationTests.NewScene(6169);
            var body = SimulationRuleTests.Body("box", new Vector3(1, 0, 0));
            var updater = body.gameObject.AddComponent<XdeMeshColliderUpdater>();
            updater.meshCollider = body.GetComponent<XdeMeshCollider>();
            var shape = GameObject.CreatePrimitive(PrimitiveType.Cube);
            shape.transform.position = new Vector3(3, 0, 0);
            shape.transform.localScale = 2 * Vector3.one;
            updater.targetMesh = shape.GetComponent<MeshFilter>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            var set = updater.SetTransformedMeshAsync();
            SimulationTests.PlayUntil(() => set.IsCompleted);
            // The updater's component on the server holds the mesh under "mesh" as a
            // msgpack-encoded mesh batch, decoded here with the registry.
            var sent = server.Scene.Components.Single(c => c.type.EndsWith("ColliderUpdater")).values["mesh"];
            var batch = new xde_types.mesh_batch();
            xsm.serialization.msgpack.Registry.Read(new System.IO.MemoryStream(sent), ref batch);
            // Unity's cube primitive has 4 vertices and 2 triangles per face, which gives 24 and
            // 12.
            Assert.Equal(24, batch.vertices.Count);
            Assert.Equal(12, batch.triangles.Count);
            var corner = shape.GetComponent<MeshFilter>().sharedMesh.vertices[0];
            // Cube corner c lies at (3,0,0) + 2c in the world. In the frame of the body at
            // (1,0,0), that is (2,0,0) + 2c.
            Assert.True(Vector3.Distance(new Vector3(2, 0, 0) + 2 * corner, (Vector3)batch.vertices[0]) < 1e-5f);
        }

        // The collider meshes of a terrain placed 5 m up lie on it, not 5 m under it.
        [Fact]
        public void ATerrainsColliderLiesOnTheRaisedTerrain()
        {
            var terrain = new GameObject("Terrain").AddComponent<Terrain>();
            terrain.terrainData = new TerrainData { size = new Vector3(10, 1, 10) };
            terrain.transform.position = new Vector3(-5, 5, -5);
            var ground = new GameObject("ground").AddComponent<XdeTerrainCollider>();
            ground.terrain = terrain;
            PlayLoop.EnterPlayMode();
            // The 10 by 10 terrain starts at x = z = -5, so its centre is at x = z = 0. Its flat
            // heights put it at y = 5.
            Assert.True(Vector3.Distance(new Vector3(0, 5, 0), ground.GetComponentInChildren<XdeMeshCollider>().mesh.bounds.center) < 1e-4f);
        }
    }
}
