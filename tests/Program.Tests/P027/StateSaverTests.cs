using System.IO;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // N1: a running simulation's state (the bodies' on the server, and here which body a weldable joint holds) is saved
    // to a file and applied back, by hand or by the auto saver.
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
            // the server's state of the bodies is saved with it
            Assert.Contains(hand, XdeStateSaver.GetChangedElementsInState(XdeStateSaver.LoadStateFromFile(path)));
            weld.parentBody = null;
            Assert.True(XdeStateSaver.ApplyState(XdeStateSaver.LoadStateFromFile(path), true));
            Assert.Same(hand, weld.parentBody);
        }

        // N1: the auto saver saves the running scene's state each interval, keeps its last saves (newest at 0, at most
        // maxSaves) and applies the newest back.
        [Fact]
        public void TheAutoSaverKeepsItsLastSavesNewestFirstAndAppliesTheNewest()
        {
            using var server = PhysicsServer.Server.Start(6165, "xsm");
            var scene = SimulationTests.NewScene(6165);
            var hand = SimulationRuleTests.Body("hand", Vector3.zero);
            var tool = SimulationRuleTests.Body("tool", Vector3.up);
            var weld = tool.gameObject.AddComponent<XdeWeldableJoint>();
            weld.parentBody = hand;
            weld.childBody = tool;
            ((ISerializationCallbackReceiver)weld).OnBeforeSerialize();
            var auto = scene.gameObject.AddComponent<XdeAutoStateSaver>();
            auto.xdeScene = scene;
            auto.saveFolder = Path.Combine(Project, "autosaves");
            auto.saveInterval = 1;
            auto.maxSaves = 2;
            auto.autoSave = true;
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            string Saved(int i) => Path.Combine(auto.saveFolder, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "_autosave" + i + ".sav");

            SimulationTests.PlayUntil(() => File.Exists(Saved(0)));
            auto.autoSave = false;
            auto.Save();
            SimulationTests.PlayUntil(() => File.Exists(Saved(0)) && File.Exists(Saved(1)));
            Assert.True(File.Exists(Saved(0)) && File.Exists(Saved(1)));
            auto.Save();
            SimulationTests.PlayUntil(() => File.Exists(Saved(0)));
            Assert.False(File.Exists(Saved(2)));

            weld.parentBody = null;
            auto.LoadLastSave();
            Assert.Same(hand, weld.parentBody);
        }
    }
}
