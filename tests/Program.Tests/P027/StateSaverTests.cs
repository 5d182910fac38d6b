using System.IO;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N1: a running simulation's state is saved to a file and applied back (here: which body a weldable joint holds).
    public class StateSaverTests : World
    {
        [Fact]
        public void AStateSavedToAFileIsAppliedBack()
        {
            using var server = PhysicsServer.Server.Start(5824, "xsm");
            var scene = SimulationTests.NewScene(5824);
            var hand = SimulationRuleTests.Body("hand", Vector3.zero);
            var tool = SimulationRuleTests.Body("tool", Vector3.up);
            var weld = tool.gameObject.AddComponent<XdeWeldableJoint>();
            weld.parentBody = hand;
            weld.childBody = tool;
            var saver = scene.gameObject.AddComponent<XdeStateSaver>();
            // The editor serializes what it adds, which queues the behaviours for their unique ids; the stand-ins don't.
            ((ISerializationCallbackReceiver)weld).OnBeforeSerialize();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            string path = Path.Combine(Project, "states", "grip.sav");
            var save = saver.SaveStateToFileAsync(path);
            SimulationTests.PlayUntil(() => save.IsCompleted);
            weld.parentBody = null;
            Assert.True(XdeStateSaver.ApplyState(XdeStateSaver.LoadStateFromFile(path), true));
            Assert.Same(hand, weld.parentBody);
        }
    }
}
