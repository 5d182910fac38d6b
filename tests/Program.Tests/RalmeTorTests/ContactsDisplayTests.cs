using System.Linq;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // The contacts display's inspector draws its settings; the display draws an arrow on each side of each point
    // of a contact the server reports.
    public class ContactsDisplayTests : World
    {
        [Fact]
        public void TheDisplayDrawsAnArrowOnEachSideOfAReportedContactsPoint()
        {
            using var server = PhysicsServer.Server.Start(6174, "xsm");
            var scene = SimulationTests.NewScene(6174);
            scene.gameObject.AddComponent<XdeCollisionGroupsMonitor>();
            Host(SimulationRuleTests.MenuBody("hand", Vector3.zero).Concat(SimulationRuleTests.MenuBody("wall", new Vector3(0.5f, 0, 0))).ToArray()); // overlapping
            var hand = GameObject.Find("hand").GetComponent<XdeRigidBody>();
            var contacts = hand.gameObject.AddComponent<XdeContactsMonitor>();
            contacts.bodyA = hand;
            var display = hand.gameObject.AddComponent<XdeContactsDisplay>();
            EditorHost.DrawInspector(display);
            Assert.Contains("Scaling Method: Constant", EditorHost.Drawn);

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => display.ArrowCount > 0);
            Assert.Equal(2, display.ArrowCount); // the server reports one point of the pair
        }
    }
}
