/*
 * Covers the INTERACT/Scenarize menus. Run through the host, Create Scenario is refused without a
 * licence and leaves no "[Scenario]" object. The part-target code is reached past the licence
 * check by invoking the private static CreateAsbKeypoint through reflection. It is invoked once
 * for a plain cube under a table and once for a cube carrying an XdeRigidBody.
 */
using System.Reflection;
using RalmeTor.Assembly;
using RalmeTor.Core;
using UnityEditor.Host;
using UnityEngine;
using XdeNetwork;
using Xunit;

namespace Program.Tests.RalmeTorAssemblyTests
{
    // The INTERACT/Scenarize menus, behind the licence check.
    public class ScenarizeMenuTests : World
    {
        [Fact]
        public void CreateScenarioIsRefusedWithoutLicence()
        {
            // Host runs the menu item and returns its text output, which is searched for the
            // refusal.
            string output = Host("menu", "INTERACT/Scenarize/Create Scenario");
            Assert.Contains("No license found", output);
            Assert.Null(GameObject.Find("[Scenario]"));
        }

        // Create Part Target after the check: the code the menu runs for each selected object.
        [Fact]
        public void CreatePartTargetMakesKeypointAndPlacingStep()
        {
            var scenario = new GameObject("[Scenario]").AddComponent<XdeAsbScenario>();
            var table = new GameObject("Table");
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = "Lid";
            part.transform.SetParent(table.transform, false);
            part.transform.position = new Vector3(1, 2, 3);
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = "Block";
            body.AddComponent<XdeRigidBody>();

            // The method is private and static, so it is invoked with a null target and the object
            // and scenario as arguments.
            MethodInfo create = typeof(InteractEditor.UI.Menu.AssemblyMenu).GetMethod("CreateAsbKeypoint", BindingFlags.NonPublic | BindingFlags.Static);
            create.Invoke(null, new object[] { part, scenario });
            create.Invoke(null, new object[] { body, scenario });

            // The keypoint takes the part's parent, the table, and the part's world position
            // (1,2,3).
            var target = GameObject.Find("Target_Lid");
            Assert.Same(table.transform, target.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), target.transform.position);
            // The step under the scenario holds just the new keypoint and the part's XdeAsbPart.
            var step = scenario.transform.Find("Step Lid").GetComponent<XdeAsbPlacing>();
            Assert.Equal(new[] { target.GetComponent<XdeAsbKeypoint>() }, step.keypoints);
            Assert.Equal(new XdeAsbInterestPoint[] { part.GetComponent<XdeAsbPart>() }, step.interestPoints);
            // The part is also given an identity whose clientId is "player_1".
            Assert.Equal("player_1", part.GetComponent<XdeIdentity>().clientId);
            // a physical body becomes a part without a network transform
            Assert.NotNull(body.GetComponent<XdeAsbPart>());
            Assert.Null(body.GetComponent<XdeNetworkTransform>());
        }
    }
}
