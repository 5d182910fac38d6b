using System.Diagnostics;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using static Program.Tests.InteractImmersionTests.DesktopDragTests;
using static Program.Tests.RalmeTorTests.SimulationTests;

namespace Program.Tests.InteractImmersionTests
{
    // The shipped rig's snap turn, on the shipped PhysicsManager connected to the physics server.
    public class PhysicalizedSnapTurnProviderTests : World
    {
        // A right stick resting with a slight drift inside the dead zone (the host's `xr right thumbstick 0.02,0`) turns nothing.
        [Fact]
        public void AStickDriftingInsideTheDeadZoneDoesNotTurnTheRig()
        {
            using var server = PhysicsServer.Server.Start(6451, "xsm");
            var scene = PhysicsManager(6451);
            Host("place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab", "xr", "connect", "Quest");
            var rig = GameObject.Find("AVATAR_OPENXR").transform;
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            HostXr.SetControl("right", "thumbstick", "0.02,0");
            var watch = Stopwatch.StartNew();
            PlayUntil(() => watch.ElapsedMilliseconds > 1500);
            Assert.Equal(Quaternion.identity, rig.rotation);
        }
    }
}
