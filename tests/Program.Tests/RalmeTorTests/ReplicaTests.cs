/*
 * Sets the shared network and client settings and creates the network root from its menu item. It
 * then presses L and K in play mode and reads each command line that arrives at a loopback
 * listener on the daemon port. The settings are restored afterwards because they outlive the test.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // In play mode the network root's L and K keys send the replica machines' daemon its commands, from the
    // primary client only. The daemon is a listener on this machine's loopback.
    public class ReplicaTests : World
    {
        static void Press(GameObject go, KeyCode key)
        {
            // Sets the event that OnGUI reads and calls OnGUI on the object directly, without
            // waiting for a frame.
            Event.current = new Event { type = EventType.KeyDown, keyCode = key };
            go.SendMessage("OnGUI");
        }

        static string Received(TcpListener daemon)
        {
            // Takes one connection and reads its first line. Returns null when no connection comes
            // within 5 s.
            var accepted = daemon.AcceptTcpClientAsync();
            if (!accepted.Wait(5000))
                return null;
            using var client = accepted.Result;
            return new StreamReader(client.GetStream()).ReadLine();
        }

        [Fact]
        public void TheLaunchKeyAndKillReachTheDaemonOfTheActiveReplicasFromThePrimaryOnly()
        {
            var daemon = new TcpListener(IPAddress.Loopback, 6102);
            daemon.Start();
            try
            {
                var settings = NetworkSettings.getNetworkSettings();
                settings.daemon_port = 6102;
                settings.app_folder = "/opt/app";
                settings.connection = new ConnectionSettings { serverAddress = "127.0.0.1", serverPort = 6103 };
                settings.replicas = new List<ReplicaDescription> {
                    new ReplicaDescription { active = false, id = "off", address = "127.0.0.1" },
                    new ReplicaDescription { id = "wall", role = "display", address = "127.0.0.1" } };
                var desc = ClientSettings.getClientSettings().desc;
                desc.appName = "Plant";
                desc.isPrimary = true;
                // The scene is not set to connect by itself. Port 6103 appears only as the -server
                // argument given to the replicas.
                SimulationTests.NewScene(6103).autoConnect = false;
                Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Network"));
                var root = GameObject.Find("XDE Network");
                PlayLoop.EnterPlayMode();
                PlayLoop.Frame();

                Press(root, KeyCode.L);
                // Only the active replica is launched. The path is app_folder/appName, and the
                // arguments carry its id, role and server address:port.
                Assert.Equal("launch \"/opt/app/Plant\" \"-replica -id=wall -role=display -server=127.0.0.1:6103\"", Received(daemon));
                Press(root, KeyCode.K);
                Assert.Equal("kill \"Plant\"", Received(daemon));
                // No connection is left waiting, so each key sent one command and the inactive
                // replica got none.
                Assert.False(daemon.Pending());

                desc.isPrimary = false;
                // As a non-primary client, neither key opens a connection.
                Press(root, KeyCode.L);
                Press(root, KeyCode.K);
                Assert.False(daemon.Pending());
            }
            finally
            {
                NetworkSettings.getNetworkSettings().replicas.Clear();
                NetworkSettings.getNetworkSettings().connection = null;
                ClientSettings.getClientSettings().desc.isPrimary = true;
                daemon.Stop();
            }
        }
    }
}
