using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N4: a monitor's values are read from the state the server publishes each step.
    public class MonitorTests : World
    {
        [Fact]
        public void ThePhysicalTimeMonitorFollowsTheServersSteps()
        {
            using var server = PhysicsServer.Server.Start(5814, "xsm");
            var scene = SimulationTests.NewScene(5814);
            var monitor = new GameObject("time").AddComponent<XdePhysicalTimeMonitor>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => monitor.PhysicalTime >= 0.1);
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            Assert.True(monitor.PhysicalTime >= 0.1);
            Assert.True(monitor.RealServerTime > 0);
        }
    }
}
