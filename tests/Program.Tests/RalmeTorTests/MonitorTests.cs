/*
 * Tests two monitors in play mode. The physical time monitor reads times from a live in-process
 * server that the scene is pointed at on port 5814. The timer monitor gets frame statistics
 * directly through SetEndframeData, with no server, and its callbacks append to a string so that
 * the test can check their count and order.
 */
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A monitor's values are read from the state the server publishes each step; the timers monitor's integration
    // callbacks.
    public class MonitorTests : World
    {
        [Fact]
        public void ThePhysicalTimeMonitorFollowsTheServersSteps()
        {
            using var server = PhysicsServer.Server.Start(5814, "xsm");
            var scene = SimulationTests.NewScene(5814);
            var monitor = new GameObject("time").AddComponent<XdePhysicalTimeMonitor>();
            PlayLoop.EnterPlayMode();
            // PlayUntil gives up after 10 s without failing, so a server that never reaches 0.1 is
            // caught by the asserts below.
            SimulationTests.PlayUntil(() => monitor.PhysicalTime >= 0.1);
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            Assert.True(monitor.PhysicalTime >= 0.1);
            Assert.True(monitor.RealServerTime > 0);
        }

        // An integration error calls the failure callback once per run of error steps, an alarm the alarm callback.
        [Fact]
        public void AnIntegrationFailureIsReportedOncePerRunOfFailedSteps()
        {
            SimulationTests.NewScene(6171);
            var monitor = new GameObject("timers").AddComponent<XdePerformancesTimerMonitor>();
            PlayLoop.EnterPlayMode();
            string calls = "";
            monitor.OnIntegrationFailure = status => calls += "failure ";
            monitor.OnIntegrationAlarm = status => calls += "alarm ";
            foreach (var status in new[] { IntegrationResultType.UnknownError, IntegrationResultType.LuFactorisationError,
                         IntegrationResultType.NoError, IntegrationResultType.ConstraintSolverError,
                         IntegrationResultType.VelocityMonitorAlarm, IntegrationResultType.MaxSolverIterationsReached })
                monitor.SetEndframeData(new xde_types.frame_stats { integration_status = (int)status });
            // The first two errors give one failure and NoError ends that run, so
            // ConstraintSolverError gives the second failure; the two later statuses give one
            // alarm between them.
            Assert.Equal("failure failure alarm ", calls);
        }
    }
}
