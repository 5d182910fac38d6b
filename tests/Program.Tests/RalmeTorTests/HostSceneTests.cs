using System.Diagnostics;
using System.Linq;
using System.Threading;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A physics scene made from the start's commands (an XdeScene root with its rule sets, a scene context
    // running the core installer, two bodies with colliders, one fixed, one free) plays: each Xde behaviour gets its
    // adapter injected, the adapters are registered, created and uploaded to the server, and the simulation runs until
    // play mode ends.
    public class HostSceneTests : World
    {
        [Fact]
        public void AHostMadeSceneRegistersEveryBehavioursAdapterWithTheServer()
        {
            using var server = PhysicsServer.Server.Start(6100, "xsm");
            ClientSettings.getClientSettings().desc.connection.serverPort = 6100;
            var body = new[] { "menu", "GameObject/3D Object/Cube", "menu", "Component/XDE/Bodies/Xde Rigid Body", "menu", "Component/XDE/Bodies/Xde Mesh Collider" };
            string output = Host(new[] { "--project", Project,
                    "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Xde Scene",
                    "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                    "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.size", "1",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext" }
                .Concat(body).Concat(new[] { "menu", "Component/XDE/Joints/Xde Fixed Joint" }).Concat(body)
                .Concat(new[] { "menu", "Component/XDE/Joints/Xde Free Joint" }).Append("tree").ToArray());
            Assert.Contains("GameObject (0, 0, 0) [Transform, XdeScene, XdeCollisionRuleSet, XdeContactRuleSet]", output);

            string log = Output(() =>
            {
                PlayLoop.EnterPlayMode();
                SimulationTests.PlayUntil(() => XdeScene.Instance.SimulationState == SIMULATION_STATE.ACTIVE);
            });

            Assert.DoesNotContain("was not injected", log);
            Assert.Equal(SIMULATION_STATE.ACTIVE, XdeScene.Instance.SimulationState);
            Assert.True(server.Scene.Running);
            Assert.Equal(new[] { "core/FixedJoint", "core/FreeJoint", "core/RigidBody", "core/RigidBody" },
                server.Scene.Components.Select(c => c.type).Where(t => t.EndsWith("Joint") || t.EndsWith("RigidBody")).OrderBy(t => t));

            // a body the client moves comes back where it was sent, through the state stream
            var free = Object.FindObjectOfType<XdeFreeJoint>();
            var sent = new Vector3(3, 2, 1);
            _ = free.SetPositionAsync(new xde.unity.math.Displacement(sent, Quaternion.identity));
            SimulationTests.PlayUntil(() => Vector3.Distance(free.transform.position, sent) < 1e-3f);
            Assert.Equal(sent, free.transform.position);

            // leaving play mode closes the session, and the simulation stops with it
            PlayLoop.ExitPlayMode();
            var watch = Stopwatch.StartNew();
            while (server.Scene.Running && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            Assert.False(server.Scene.Running);
        }
    }
}
