using System.Diagnostics;
using System.Threading;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.P027
{
    // I8: an identified object's RPC, sent by another peer through the server, runs on this client.
    public class NetworkObjectTests : World
    {
        [Fact]
        public void AnRpcFromAnotherPeerRunsOnTheIdentifiedObject()
        {
            using var server = PhysicsServer.Server.Start(5816, "xsm");
            var scene = SimulationTests.NewScene(5816);
            var identity = new GameObject("shared").AddComponent<XdeIdentity>();
            identity.ResetId();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            var peer = new xsm2.XsmClient("peer");
            peer.TransportConnect("ws://127.0.0.1:5816/ws", null, false, true);
            var watch = Stopwatch.StartNew();
            while (!peer.ConnectedToTransport && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(5);
            var session = peer.OpenSession("xsm", "peer", "", "", "");
            while (!session.IsCompleted && watch.ElapsedMilliseconds < 5000)
                peer.Update();
            peer.send_rpc("XDERPC." + identity.networkID + ".SetSyncPrimary", false, "peer");

            SimulationTests.PlayUntil(() => identity.clientId == "peer");
            Assert.Equal("peer", identity.clientId);
        }
    }
}
