using System.Reflection;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // H15: the contacts display's inspector draws its settings; the display draws an arrow on each side of each point
    // of a contact its monitor reports.
    public class ContactsDisplayTests : World
    {
        [Fact]
        public void TheDisplayDrawsAnArrowOnEachSideOfAReportedContactsPoint()
        {
            var scene = SimulationTests.NewScene(6174);
            var groups = scene.gameObject.AddComponent<XdeCollisionGroupsMonitor>();
            var hand = new GameObject("hand").AddComponent<XdeRigidBody>();
            var wall = new GameObject("wall").AddComponent<XdeRigidBody>();
            var contacts = hand.gameObject.AddComponent<XdeContactsMonitor>();
            contacts.bodyA = hand;
            var display = hand.gameObject.AddComponent<XdeContactsDisplay>();
            EditorHost.DrawInspector(display);
            Assert.Contains("Scaling Method: Constant", EditorHost.Drawn);

            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            // The contact is reported with its points as the monitor's adapter reads them from the server's state.
            var points = new xde_types.core.contact_bodypair();
            points.points.Add(new xde_types.core.contact_point { gap = -0.01, a_j = Vector3.zero, n_j = Vector3.up });
            typeof(XdeCollisionGroupsMonitor).GetMethod("ReportContactPoints", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(groups, new object[] { hand, wall, points });
            PlayLoop.Frame();

            Assert.Equal(2, display.ArrowCount);
        }
    }
}
