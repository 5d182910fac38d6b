using System.Diagnostics;
using System.Linq;
using System.Threading;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.P027
{
    // I4, I10: a core physics scene in play mode connects to the server, uploads and registers its components and runs.
    public class SimulationTests : World
    {
        static XdeRigidBody Body(string name, Vector3 position)
        {
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = name;
            body.transform.position = position;
            var rigidBody = body.AddComponent<XdeRigidBody>();
            body.AddComponent<XdeMeshCollider>();
            return rigidBody;
        }

        internal static XdeScene NewScene(int port)
        {
            ClientSettings.getClientSettings().desc.connection.serverPort = port;
            var root = new GameObject("Xde Scene");
            var scene = root.AddComponent<XdeScene>();
            root.AddComponent<XdeCollisionRuleSet>();
            root.AddComponent<XdeContactRuleSet>();
            var installers = new GameObject("Installer");
            installers.transform.SetParent(root.transform, false);
            var context = installers.AddComponent<Zenject.SceneContext>();
            context.Installers = new Zenject.MonoInstaller[] { installers.AddComponent<Installer>() };
            return scene;
        }

        internal static void PlayUntil(System.Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000)
            {
                PlayLoop.Frame();
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void PlayModeUploadsTheSceneAndRunsIt()
        {
            using var server = PhysicsServer.Server.Start(5801, "xsm");
            var scene = NewScene(5801);
            var parent = Body("base", Vector3.zero);
            parent.gameObject.AddComponent<XdeFixedJoint>();
            var child = Body("arm", new Vector3(0, 1, 0));
            var hinge = child.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = parent;
            hinge.childBody = child;
            var free = Body("free", new Vector3(3, 0, 0));
            var freeJoint = free.gameObject.AddComponent<XdeFreeJoint>();

            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            Assert.True(server.Scene.Running);
            Assert.Equal(new[] { "core/FixedJoint", "core/FreeJoint", "core/HingeJoint", "core/RigidBody", "core/RigidBody", "core/RigidBody" },
                server.Scene.Components.Select(c => c.type).Where(t => t.EndsWith("Joint") || t.EndsWith("RigidBody")).OrderBy(t => t));

            // a body the client moves comes back where it was sent, through the state stream
            var sent = new Vector3(3, 2, 1);
            _ = freeJoint.SetPositionAsync(new xde.unity.math.Displacement(sent, Quaternion.identity));
            PlayUntil(() => Vector3.Distance(free.transform.position, sent) < 1e-3f);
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
