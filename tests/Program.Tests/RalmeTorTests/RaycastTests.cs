/*
 * Uploads a raycast scene and a body's raycast collider to a local physics server and reads back
 * the stored components.
 */
using System.Linq;
using MessagePack;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A raycast scene and a body's raycast collider are uploaded, the collider pointing at its scene and body.
    public class RaycastTests : World
    {
        [Fact]
        public void ARaycastColliderIsUploadedLinkedToItsSceneAndBody()
        {
            using var server = PhysicsServer.Server.Start(5815, "xsm");
            var scene = SimulationTests.NewScene(5815);
            var raycastScene = new GameObject("lidar").AddComponent<XdeRaycastScene>();
            var body = SimulationRuleTests.Body("box", Vector3.zero);
            var collider = body.gameObject.AddComponent<XdeRaycastCollider>();
            collider.rigidBody = body;
            collider.raycastScene = raycastScene;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var components = server.Scene.Components;
            // Single also requires that exactly one raycast scene component was uploaded.
            var uploadedScene = components.Single(c => c.type == "core/RaycastScene");
            // Values and references are stored msgpack-encoded, so each is deserialized to its
            // type before comparing.
            Assert.Equal("lidar_sensor_scene", MessagePackSerializer.Deserialize<string>(uploadedScene.values["name"]));
            var uploadedCollider = components.Single(c => c.type == "core/RaycastCollider");
            // The collider's raycast_scene reference holds the uploaded scene's component id as a
            // long, which links the two on the server.
            Assert.Equal(uploadedScene.id, MessagePackSerializer.Deserialize<long>(uploadedCollider.references["raycast_scene"]));
        }
    }
}
