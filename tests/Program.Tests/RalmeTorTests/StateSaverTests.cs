using System.IO;
using System.Linq;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A running simulation's state (the bodies' on the server, and here which body a weldable joint holds) is saved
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
            UnityEditor.Selection.activeGameObject = tool.gameObject; // the host's Component menu: the editor serializes the joint it adds (its unique id)
            UnityEditor.Host.EditorHost.ExecuteMenuItem("Component/XDE/Joints/Xde Weldable joint");
            var weld = tool.GetComponent<XdeWeldableJoint>();
            weld.parentBody = hand;
            weld.childBody = tool;
            var saver = scene.gameObject.AddComponent<XdeStateSaver>();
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

        // From the host: a hinge's body saved to a file at its start angle (30°) is put back there by the inspector's Apply state
        // after the joint was moved (60°), the body's transform with it, so the next run starts from the saved pose.
        [Fact]
        public void TheInspectorsApplyStatePutsAMovedBodyBackAtItsSavedPose()
        {
            using var server = PhysicsServer.Server.Start(5826, "xsm");
            ClientSettings.getClientSettings().desc.connection.serverPort = 5826;
            string output = Host(new[] { "--project", Project,
                "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Xde Scene",
                "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                "menu", "Component/XDE/Tools/Xde State Saver",
                "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                "set", "SceneContext/SceneContext._monoInstallers.Array.size", "1",
                "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext",
                "menu", "GameObject/3D Object/Cube", "menu", "Component/XDE/Bodies/Xde Rigid Body", "menu", "Component/XDE/Bodies/Xde Mesh Collider",
                "menu", "Component/XDE/Joints/Xde Hinge Joint", "set", "Cube/XdeHingeJoint.initialAngle", "30",
                "set", "Cube/XdeHingeJoint.axis", "0,0,1", "set", "Cube/XdeHingeJoint.center", "1,0,0",
                "file", Path.Combine(Project, "Saves", "hinge.sav"), "inspect", "GameObject", "XdeStateSaver", "click", "Pick save file",
                "inspect", "GameObject", "XdeStateSaver", "set", "GameObject/XdeStateSaver.saveMode", "File",
                "play", "50", "wait", "3", "inspect", "GameObject", "XdeStateSaver", "click", "Save state",
                "inspect", "GameObject", "XdeStateSaver", "wait", "1", "stop",
                "set", "Cube/XdeHingeJoint.initialAngle", "60", "tree",
                "inspect", "GameObject", "XdeStateSaver", "click", "Apply state", "inspect", "GameObject", "XdeStateSaver", "tree",
                "play", "50", "wait", "3", "tree" });
            string[] cube = output.Split('\n').Where(l => l.StartsWith("Cube ")).ToArray();
            Assert.Equal(new[] { "(0, 0, 0)", "(0.134, -0.5, 0)", "(0.134, -0.5, 0)" }, cube.Select(l => l.Split(" [")[0].Substring(5)));
        }

        // The auto saver saves the running scene's state each interval, keeps its last saves (newest at 0, at most
        // maxSaves) and applies the newest back.
        [Fact]
        public void TheAutoSaverKeepsItsLastSavesNewestFirstAndAppliesTheNewest()
        {
            using var server = PhysicsServer.Server.Start(6165, "xsm");
            var scene = SimulationTests.NewScene(6165);
            var hand = SimulationRuleTests.Body("hand", Vector3.zero);
            var tool = SimulationRuleTests.Body("tool", Vector3.up);
            UnityEditor.Selection.activeGameObject = tool.gameObject; // the host's Component menu, as above
            UnityEditor.Host.EditorHost.ExecuteMenuItem("Component/XDE/Joints/Xde Weldable joint");
            var weld = tool.GetComponent<XdeWeldableJoint>();
            weld.parentBody = hand;
            weld.childBody = tool;
            UnityEditor.Selection.activeGameObject = scene.gameObject; // the host's menu, set, click and inspect (its Reset takes the scene)
            UnityEditor.Host.EditorHost.ExecuteMenuItem("Component/XDE/Tools/Xde Auto State Saver");
            var auto = scene.GetComponent<XdeAutoStateSaver>();
            foreach (var (field, value) in new[] { ("saveInterval", "1"), ("maxSaves", "2"), ("autoSave", "true") })
                UnityEditor.Host.EditorHost.SetSerializedField(auto, field, value);
            UnityEditor.Host.EditorHost.NextFilePath = Path.Combine(Project, "autosaves");
            Click(auto, "Pick Save Folder ");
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
            Click(auto, "Load Last Save");
            Assert.Same(hand, weld.parentBody);
        }

        static void Click(Object inspected, string button)
        {
            UnityEditor.Host.EditorHost.PressButton(button);
            UnityEditor.Host.EditorHost.DrawInspector(inspected);
        }
    }
}
