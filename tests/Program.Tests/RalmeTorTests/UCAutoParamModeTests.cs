/*
 * Plays a scene against an in-process server on port 6457. In the scene, the child body carries an
 * XdeAutoParamMode that points at the parent body. The test checks that the server holds one
 * core/AutoParamMode component whose references are the bodies' MessagePack-encoded ids.
 */
using System.Linq;
using MessagePack;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // An auto param mode joint is configured in play mode with its bodies' play components, as the other joints are.
    public class UCAutoParamModeTests : World
    {
        [Fact]
        public void AnAutoParamModeJointStartsTheSimulationLinkedToItsBodies()
        {
            using var server = PhysicsServer.Server.Start(6457, "xsm");
            var scene = SimulationTests.NewScene(6457);
            var parent = SimulationRuleTests.Body("base", Vector3.zero);
            var child = SimulationRuleTests.Body("arm", Vector3.up);
            child.gameObject.AddComponent<XdeAutoParamMode>().parentBody = parent;

            PlayLoop.EnterPlayMode();
            // Waiting for FAILED as well ends the wait early on a failed start, so the assert
            // shows that state.
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE || scene.SimulationState == SIMULATION_STATE.FAILED);
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            // Single throws if the server holds no such component or more than one.
            var joint = server.Scene.Components.Single(c => c.type == "core/AutoParamMode");
            Assert.Equal(child.Component.getId(), MessagePackSerializer.Deserialize<long>(joint.references["child_body"]));
            Assert.Equal(parent.Component.getId(), MessagePackSerializer.Deserialize<long>(joint.references["parent_body"]));
        }
    }
}
