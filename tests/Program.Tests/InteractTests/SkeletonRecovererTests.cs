using Interact.XdeExtension;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.InteractTests
{
    // A physical skeleton that lags far behind its tracking stops colliding, every body part of it, until it is close again.
    public class SkeletonRecovererTests : World
    {
        [Fact]
        public void AllBodyPartsLeaveTheirGroupsWhileThePalmLagsAndRejoinOnceItIsClose()
        {
            using var server = PhysicsServer.Server.Start(6168, "xsm");
            var scene = SimulationTests.NewScene(6168);
            var group = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var device = new GameObject("skeleton").AddComponent<XdeTransformSkeletonDevice>();
            var palm = SimulationRuleTests.Body("palm", Vector3.zero);
            var finger = SimulationRuleTests.Body("finger", new Vector3(0.1f, 0, 0));
            foreach (var part in new[] { palm, finger })
            {
                part.transform.SetParent(device.transform, true);
                part.collisionGroups.Add(group);
            }
            var tracked = new GameObject("tracked palm").transform;
            tracked.position = new Vector3(1, 0, 0);
            device.trackers.Add(tracked);
            // The recoverer finds the palm and its tracker from the skeleton device alone.
            device.gameObject.AddComponent<XdeSkeletonRecoverer>().skeletonDevice = device;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE && !finger.collisionGroups.Contains(group));
            Assert.DoesNotContain(group, palm.collisionGroups);
            Assert.DoesNotContain(group, finger.collisionGroups);

            tracked.position = new Vector3(0.05f, 0, 0);
            SimulationTests.PlayUntil(() => finger.collisionGroups.Contains(group));
            Assert.Contains(group, palm.collisionGroups);
            Assert.Contains(group, finger.collisionGroups);
        }
    }
}
