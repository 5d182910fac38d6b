using System;
using System.IO;
using System.Threading.Tasks;
using Interact.Server;
using RalmeTor.Core;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using Program.Tests.RalmeTorTests;

namespace Program.Tests.InteractTests
{
    // The INTERACT start-up: child servers in order, the licence refusing the local physics server, a replica
    // client connecting to an external server.
    public class ServerTests : World
    {
        static (StartServers, XdeServer) Manager(int port, PhysicsServerMode mode)
        {
            var scene = SimulationTests.NewScene(port);
            scene.autoConnect = false;
            var starter = scene.gameObject.AddComponent<StartServers>();
            var xde = new GameObject("XDE").AddComponent<XdeServer>();
            xde.transform.SetParent(scene.transform, false);
            EditorHost.SetSerializedField(starter, "m_xdeServer", "XDE");
            starter.PhysicsServerMode = mode;
            return (starter, xde);
        }

        // The shipped PhysicsManager placed as from the Project window, an ART server put under it, played.
        [Fact]
        public void StartUpRefusesTheLocalPhysicsServerThenStartsTheOtherServersInOrder()
        {
            XdeNetwork.ClientSettings.getClientSettings().desc.connection.serverPort = 5900; // no server listens there
            var log = Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "menu", "GameObject/Create Empty",
                "set", "GameObject/GameObject.m_Name", "ART", "menu", "Component/Scripts/Interact.Server/ArtServer", "parent", "ART", "PhysicsManager",
                "play", "20", "tree");

            int refused = log.IndexOf("[INTERACT] Server PhysicsManager is not allowed to run.", StringComparison.Ordinal);
            int tracking = log.IndexOf("[INTERACT] Server executable of ART not found", StringComparison.Ordinal);
            Assert.True(refused >= 0, log);
            Assert.True(tracking > refused, log);
            Assert.DoesNotContain("Exception", log);
            Assert.Contains("  Manipulator (0, 0, 0) [Transform, XdeTransform, XdePositionBasedManipulator]", log);
        }

        [Fact]
        public void AReplicaClientConnectsToTheExternalServerWithoutLaunchingOne()
        {
            using var server = PhysicsServer.Server.Start(5901, "xsm");
            var (starter, xde) = Manager(5901, PhysicsServerMode.External);
            xde.AutoStart = false;
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            xde.ClientDescription.isPrimary = false;

            Task<bool> start = starter.StartServer(xde);
            SimulationTests.PlayUntil(() => start.IsCompleted);

            Assert.True(start.Result);
            Assert.True(xde.IsClientConnected);
            Assert.False(xde.IsStarted);
            var again = Output(() => { var t = starter.StartServer(xde); SimulationTests.PlayUntil(() => t.IsCompleted); Assert.False(t.Result); });
            Assert.Contains("[INTERACT] Client XDE is already connected.", again);
        }

        [Fact]
        public void StartingTheLocalServerDirectlyIsRefusedByTheLicence()
        {
            var (_, xde) = Manager(5902, PhysicsServerMode.External);
            PlayLoop.EnterPlayMode();
            bool started = true;
            var log = Output(() => { var t = xde.StartLocalServer(); SimulationTests.PlayUntil(() => t.IsCompleted); started = t.Result; });

            Assert.False(started);
            Assert.Contains("Failed to validate license at start local server", log);
            Assert.False(xde.IsStarted);
            Assert.False(LicenseSignature.GetSignature(out var totp));
            Assert.Null(totp);
        }

        [Fact]
        public void StoppingAServerThatIsNotStartedIsAnError()
        {
            var (starter, xde) = Manager(5903, PhysicsServerMode.External);
            var log = Output(() => Assert.False(starter.StopServer(xde).Result));
            Assert.Contains("[INTERACT] Server XDE is not started.", log);
        }

        [Fact]
        public void TheConnectionStringCarriesRealmAndCredentialsOnlyWithAUserName()
        {
            var (_, xde) = Manager(5904, PhysicsServerMode.External);
            var c = xde.ConnectionSettings;
            c.serverAddress = "127.0.0.1"; c.serverPort = 5904; c.serverRealm = "xsm"; c.useWss = false;
            c.userName = ""; c.password = "secret";
            Assert.Equal("xsm@ws://127.0.0.1:5904/ws", xde.GetConnectionString());

            c.userName = "bob"; c.useWss = true; c.serverRealm = "";
            Assert.Equal("wss://bob:secret@127.0.0.1:5904/ws", xde.GetConnectionString());
        }
    }
}
