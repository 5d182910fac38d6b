/*
 * Connects a second xsm client as another peer to a local physics server. A SetSyncPrimary RPC,
 * addressed by the object's network ID, makes that peer the object's client. A networked
 * transform's x position travels to the peer as a sync var while this client owns it. Once the
 * peer owns the object, values travel back from it.
 */
using System.Diagnostics;
using System.Threading;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // An identified object's RPC, sent by another peer through the server, runs on this client; sync vars go both ways.
    public class NetworkObjectTests : World
    {
        // another peer's session on the server at this port
        static xsm2.XsmClient Peer(int port, out Stopwatch watch)
        {
            // Both waits share one stopwatch, so connecting and opening the session get 5 s
            // together. The peer is returned whatever the outcome.
            var peer = new xsm2.XsmClient("peer");
            peer.TransportConnect("ws://127.0.0.1:" + port + "/ws", null, false, true);
            watch = Stopwatch.StartNew();
            while (!peer.ConnectedToTransport && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(5);
            // The session's open completes only as the client is pumped with Update.
            var session = peer.OpenSession("xsm", "peer", "", "", "");
            while (!session.IsCompleted && watch.ElapsedMilliseconds < 5000)
                peer.Update();
            return peer;
        }

        [Fact]
        public void AnRpcFromAnotherPeerRunsOnTheIdentifiedObject()
        {
            using var server = PhysicsServer.Server.Start(5816, "xsm");
            var scene = SimulationTests.NewScene(5816);
            var identity = new GameObject("shared").AddComponent<XdeIdentity>();
            identity.ResetId();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            var peer = Peer(5816, out _);
            // The topic is XDERPC.<networkID>.<method>. With false and "peer" as its arguments,
            // the object's clientId becomes "peer".
            peer.send_rpc("XDERPC." + identity.networkID + ".SetSyncPrimary", false, "peer");

            SimulationTests.PlayUntil(() => identity.clientId == "peer");
            Assert.Equal("peer", identity.clientId);
        }

        // A networked transform owned by this client publishes its moves to the other peers through the server;
        // once another peer owns it, the values that peer publishes move it here.
        [Fact]
        public void ANetworkTransformPublishesItsMovesAndThenFollowsThePeerThatOwnsIt()
        {
            using var server = PhysicsServer.Server.Start(6161, "xsm");
            var scene = SimulationTests.NewScene(6161);
            var shared = new GameObject("shared");
            shared.AddComponent<XdeNetworkTransform>();
            var identity = shared.GetComponent<XdeIdentity>();
            identity.ResetId();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            // The returned stopwatch keeps running, so binding the sync var below shares the
            // peer's 5 s budget.
            var peer = Peer(6161, out var watch);
            string topic = "XDESYNCVAR." + identity.networkID + ".px";
            float seen = 0;
            var bound = peer.bind_rpc(topic, (float x) => seen = x);
            while (!bound.IsCompleted && watch.ElapsedMilliseconds < 5000)
                peer.Update();

            shared.transform.position = new Vector3(2, 0, 0);
            // The peer handles incoming values only when it is updated, so the wait pumps it on
            // every frame.
            SimulationTests.PlayUntil(() => { peer.Update(); return seen == 2f; });
            Assert.Equal(2f, seen);

            peer.send_rpc("XDERPC." + identity.networkID + ".SetSyncPrimary", false, "peer");
            SimulationTests.PlayUntil(() => identity.clientId == "peer");
            // The peer now owns the object, so a value it publishes on the same px topic moves the
            // local transform.
            peer.send_rpc(topic, false, 5f);
            SimulationTests.PlayUntil(() => shared.transform.localPosition.x == 5f);
            Assert.Equal(5f, shared.transform.localPosition.x);
        }
    }
}
