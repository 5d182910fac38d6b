using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // H15: the contacts display's inspector draws its settings; the display draws an arrow on each side of each point
    // of a contact the server reports.
    public class ContactsDisplayTests : World
    {
        [Fact]
        public void TheDisplayDrawsAnArrowOnEachSideOfAReportedContactsPoint()
        {
            using var server = PhysicsServer.Server.Start(6174, "xsm");
            var scene = SimulationTests.NewScene(6174);
            scene.gameObject.AddComponent<XdeCollisionGroupsMonitor>();
            var hand = SimulationRuleTests.Body("hand", Vector3.zero);
            var wall = SimulationRuleTests.Body("wall", new Vector3(0.5f, 0, 0)); // overlapping the hand
            foreach (var body in new[] { hand, wall }) // their collider meshes, as the Component menu's Reset sets them
                body.GetComponent<XdeMeshCollider>().Reset();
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
