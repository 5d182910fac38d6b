using System;
using System.Linq;
using System.Threading.Tasks;
using NetMQ;
using NetMQ.Sockets;
using Program.Tests.P027;
using RalmeTor.Zmq;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.P032
{
    // I5: replicas ask the primary for the frame-lock port, then are stepped by its sync server, frame after frame.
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
            var desc = ClientSettings.getClientSettings().desc;
            desc.unityPort = 0;
            desc.isPrimary = true;
            desc.id = "primary";
            base.Dispose();
        }

        [Fact]
        public void AReplicaAsksThePrimaryForTheSyncPortThenStepsOnItsGoes()
        {
            using var server = PhysicsServer.Server.Start(PhysicsPort, "xsm");
            ClientSettings.getClientSettings().desc.isPrimary = false;
            ClientSettings.getClientSettings().desc.id = "front";
            // the primary's side: its interconnection answers the sync port, its sync server gives frames 10, 11, 12
            using var interconnection = new RouterSocket("@tcp://127.0.0.1:" + UnityPort);
            using var syncServer = new RouterSocket();
            int syncPort = syncServer.BindRandomPort("tcp://127.0.0.1");
            var primary = Task.Run(() =>
            {
                var ask = interconnection.ReceiveMultipartMessage();
                interconnection.SendMoreFrame(ask[0].Buffer).SendMoreFrameEmpty().SendFrame(BitConverter.GetBytes(syncPort));
                var names = new string[3];
                for (int k = 0; k < 3; k++)
                {
                    var report = syncServer.ReceiveMultipartMessage();
                    names[k] = BitConverter.ToInt32(report[2].Buffer, 0) + " " + report[3].ConvertToString();
                    syncServer.SendMoreFrame(report[0].Buffer).SendMoreFrameEmpty().SendMoreFrame(BitConverter.GetBytes(10 + k)).SendFrame(new byte[8]);
                }
                return ask[2].ConvertToString() + " " + ask[3].ConvertToString() + ", " + string.Join(", ", names);
            });
            var scene = SimulationTests.NewScene(PhysicsPort);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<ZMQInstaller>()).ToArray();
            var frameLock = new GameObject("Frame lock").AddComponent<XdeZMQFrameLock>();
            frameLock.sync_timeout = 0.2f;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => frameLock.frame == 12);

            Assert.Equal(12, frameLock.frame);
            Assert.Equal("SYNC_PORT front, 0 front, 0 front, 0 front", primary.Result);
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
