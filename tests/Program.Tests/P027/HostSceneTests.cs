using System.Linq;
using RalmeTor.Core;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.P027
{
    // Issue 7: a physics scene made from the start's commands (an XdeScene root with its rule sets, a scene context
    // running the core installer, two bodies with colliders, one held by a joint) plays: each Xde behaviour gets its
    // adapter injected, and the adapters are registered, created and uploaded to the server.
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
                .Concat(body).Concat(new[] { "menu", "Component/XDE/Joints/Xde Fixed Joint" }).Concat(body).Append("tree").ToArray());
            Assert.Contains("GameObject (0, 0, 0) [Transform, XdeScene, XdeCollisionRuleSet, XdeContactRuleSet]", output);

            string log = Output(() =>
            {
                PlayLoop.EnterPlayMode();
                SimulationTests.PlayUntil(() => XdeScene.Instance.SimulationState == SIMULATION_STATE.ACTIVE);
            });

            Assert.DoesNotContain("was not injected", log);
            Assert.Equal(SIMULATION_STATE.ACTIVE, XdeScene.Instance.SimulationState);
            Assert.Equal(new[] { "core/FixedJoint", "core/RigidBody", "core/RigidBody" },
                server.Scene.Components.Select(c => c.type).Where(t => t.EndsWith("Joint") || t.EndsWith("RigidBody")).OrderBy(t => t));
        }
    }
}
