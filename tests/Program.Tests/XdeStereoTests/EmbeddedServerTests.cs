/*
 * Checks that embedded mode ties the server's lifetime to play mode. With the client setting on, a
 * scene on port 6231 reaches ACTIVE and the port accepts connections. After play mode ends,
 * nothing listens there.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.XdeStereoTests
{
    // A scene in embedded mode starts the in-process server (xde_server_zmq) on its port, runs on it, and ends it.
    public class EmbeddedServerTests : World
    {
        [Fact]
        public void AnEmbeddedSceneStartsItsServerAndRunsOnIt()
        {
            var desc = ClientSettings.getClientSettings().desc;
            try
            {
                // The setting is on shared client settings, so the finally block turns it off
                // again.
                desc.useEmbeddedServer = true;
                var scene = SimulationTests.NewScene(6231);
                SimulationRuleTests.Body("box", Vector3.zero);
                PlayLoop.EnterPlayMode();
                SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
                Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
                Assert.True(Listening(6231));
            }
            finally
            {
                desc.useEmbeddedServer = false;
                PlayLoop.ExitPlayMode();
            }
            // Checked after ExitPlayMode, so a port still open here means the embedded server
            // outlived play mode.
            Assert.False(Listening(6231));
        }

        /// <summary>
        /// A port counts as listening when a TCP connect to loopback succeeds; a refused connect
        /// raises SocketException and gives false.
        /// </summary>
        static bool Listening(int port)
        {
            try { using var c = new TcpClient("127.0.0.1", port); return true; }
            catch (SocketException) { return false; }
        }
    }
}
