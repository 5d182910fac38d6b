using System.Threading.Tasks;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A running simulation is paused, stepped, locked, resumed and stopped from the scene.
    public class SimulationLifecycleTests : World
    {
        static T Run<T>(Task<T> task)
        {
            SimulationTests.PlayUntil(() => task.IsCompleted);
            return task.Result;
        }

        [Fact]
        public void PauseStepLockResumeAndStopReachTheServer()
        {
            using var server = PhysicsServer.Server.Start(6210, "xsm");
            var scene = SimulationTests.NewScene(6210);
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.AddComponent<XdeRigidBody>();
            body.AddComponent<XdeMeshCollider>();
            body.AddComponent<XdeFixedJoint>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            // pausing holds the server's steps; a step asked while paused advances it exactly once, on the next tick
            Assert.Equal(0, Run(scene.PauseSimulation()));
            Assert.True(server.Scene.Paused);
            long frame = server.Scene.Frame;
            System.Threading.Thread.Sleep(50);
            Assert.Equal(frame, server.Scene.Frame);
            scene.Manager.StepSimulation();
            PlayLoop.Frame();
            PlayLoop.Frame();
            Assert.Equal(frame + 1, server.Scene.Frame);
            Assert.True(server.Scene.Paused);

            // a lock is taken once on the server; a top-level lock is refused while it is held
            Assert.True(Run(scene.AcquireLock()));
            Assert.True(server.Scene.Locked);
            Assert.False(Run(scene.AcquireTopLevelLock()));
            Run(scene.ReleaseLock().ContinueWith(_ => 0));
            Assert.False(server.Scene.Locked);

            // resuming lets the server step on its own again
            Assert.Equal(0, Run(scene.ResumeSimulation()));
            Assert.False(server.Scene.Paused);
            SimulationTests.PlayUntil(() => server.Scene.Frame > frame + 3);
            Assert.True(server.Scene.Frame > frame + 3);

            // stopping ends the server's run, clears its scene and leaves the simulation inactive
            Run(scene.StopPhysicAsync().ContinueWith(_ => 0));
            Assert.False(server.Scene.Running);
            Assert.Empty(server.Scene.Components);
            Assert.Equal(SIMULATION_STATE.INACTIVE, scene.Manager.SimulationState);
        }

        // work that throws under the scene's lock still releases it; leaving play mode stops the running simulation
        [Fact]
        public void AThrowingLockedWorkReleasesTheLockAndLeavingPlayStopsTheServer()
        {
            using var server = PhysicsServer.Server.Start(6219, "xsm");
            var scene = SimulationTests.NewScene(6219);
            GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            var work = scene.RunWithLockAsync(() => throw new System.InvalidOperationException("work failed"));
            SimulationTests.PlayUntil(() => work.IsCompleted);
            Assert.True(work.IsFaulted);
            Assert.False(server.Scene.Locked);

            Assert.DoesNotContain("Error", Output(PlayLoop.ExitPlayMode));
            Assert.False(server.Scene.Running);
            Assert.Empty(server.Scene.Components);
        }
    }
}
