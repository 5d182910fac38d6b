using System;
using System.Linq;
using NetMQ;
using NetMQ.Sockets;
using Program.Tests.RalmeTorTests;
using RalmeTor.Zmq;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.XdeStereoTests
{
    // The primary's side: replicas ask it for the frame-lock port, then are stepped by its sync server, frame after frame
    // (a replica player joining it from the start: ClusterTests).
    public class FrameLockTests : World, IDisposable
    {
        const int PhysicsPort = 5831, UnityPort = 5832;

        // A primary with the ZMQ installer and a frame lock, in play mode; returns the frame-lock port of each replica.
        static int Primary(params string[] replicas)
        {
            var scene = SimulationTests.NewScene(PhysicsPort);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<ZMQInstaller>()).ToArray();
            var frameLock = new GameObject("Frame lock").AddComponent<XdeZMQFrameLock>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => frameLock.server != null);
            byte[] port = null;
            foreach (var replica in replicas)
            {
                using var ask = new RequestSocket(">tcp://127.0.0.1:" + UnityPort);
                ask.SendMoreFrame("SYNC_PORT").SendFrame(replica);
                port = null;
                SimulationTests.PlayUntil(() => ask.TryReceiveFrameBytes(TimeSpan.Zero, out port));
                Assert.NotNull(port);
            }
            return BitConverter.ToInt32(port, 0);
        }

        static void Report(RequestSocket sync, string replica) => sync.SendMoreFrame(BitConverter.GetBytes(0)).SendFrame(replica);

        // The GO of a step: its frame number and the primary's time.
        static (int frame, float time, float deltaTime) Go(RequestSocket sync, TimeSpan wait)
        {
            if (!sync.TryReceiveFrameBytes(wait, out byte[] frame))
                return (-1, 0, 0);
            Assert.True(sync.TryReceiveFrameBytes(TimeSpan.FromSeconds(5), out byte[] time));
            return (BitConverter.ToInt32(frame, 0), BitConverter.ToSingle(time, 0), BitConverter.ToSingle(time, 4));
        }

        public FrameLockTests() => ClientSettings.getClientSettings().desc.unityPort = UnityPort;

        void IDisposable.Dispose()
        {
            ClientSettings.getClientSettings().desc.unityPort = 0;
            base.Dispose();
        }

        [Fact]
        public void ReplicaIsSteppedInLockstepWithThePrimarysClock()
        {
            using var server = PhysicsServer.Server.Start(PhysicsPort, "xsm");
            using var sync = new RequestSocket(">tcp://127.0.0.1:" + Primary("wall"));
            var steps = new (int frame, float time, float deltaTime)[3];
            for (int k = 0; k < 3; k++)
            {
                PlayLoop.Frame();
                Report(sync, "wall");
                steps[k] = Go(sync, TimeSpan.FromSeconds(5));
            }
            Assert.Equal(new[] { steps[0].frame, steps[0].frame + 1, steps[0].frame + 2 }, steps.Select(s => s.frame));
            Assert.All(steps, s => Assert.Equal(0.02f, s.deltaTime));
            Assert.Equal(0.02f, steps[1].time - steps[0].time, 4);
            Assert.Equal(0.02f, steps[2].time - steps[1].time, 4);
        }

        [Fact]
        public void SilentReplicaHoldsTheOthersForTheStepTimeoutOnly()
        {
            using var server = PhysicsServer.Server.Start(PhysicsPort, "xsm");
            using var sync = new RequestSocket(">tcp://127.0.0.1:" + Primary("wall", "floor"));
            int FramesToGo()
            {
                Report(sync, "wall");
                int frames = 0;
                // The GO leaves within the frame that releases it; it is waited for a moment on the way.
                while (Go(sync, TimeSpan.FromMilliseconds(100)).frame < 0 && frames < 20)
                {
                    PlayLoop.Frame();
                    frames++;
                }
                return frames;
            }
            FramesToGo();
            int frames = FramesToGo();
            // step_timeout 0.1 s of the primary's clock at 0.02 s a frame.
            Assert.InRange(frames, 5, 6);
        }
    }
}
