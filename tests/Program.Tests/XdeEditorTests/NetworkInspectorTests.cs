using UnityEditor.Host;
using UnityEngine;
using XdeNetwork;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // The network settings' inspector edits the replica list, and opens a replica's extra arguments window.
    public class NetworkInspectorTests : World
    {
        static void Click(string label, Object target)
        {
            EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        // The client and network settings ship where they are loaded from: drawn from the host, client replicas added (named by
        // their count) and the last removed are saved.
        [Fact]
        public void TheShippedSettingsAreInspectedFromTheHostAndTheReplicasEditedAreSaved()
        {
            const string network = "Assets/Resources/XsmNetworkSettings.asset";
            string output = Host("--project", Project, "inspect", "Assets/Resources/XsmClientSettings.asset", "inspect", network,
                "click", "+", "inspect", network, "click", "+", "inspect", network, "click", "+", "inspect", network, "click", "-", "inspect", network);

            Assert.Contains("Id: primary", output);
            Assert.Contains("Id: replica_2", output);
            string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(Project, network));
            Assert.Contains("{active: 1, id: replica, role: client,", saved);
            Assert.Contains("{active: 1, id: replica_1, role: client,", saved);
            Assert.DoesNotContain("replica_2", saved);
        }

        [Fact]
        public void MinusOnAnEmptyReplicaListDoesNothing()
        {
            var settings = ScriptableObject.CreateInstance<NetworkSettings>();

            Click("-", settings);

            Assert.Empty(settings.replicas);
            Assert.Contains("[+]", EditorHost.Drawn);
        }
    
        [Fact]
        public void ExtraOpensTheWindowOfThatReplicaAndDoneClosesIt()
        {
            var settings = ScriptableObject.CreateInstance<NetworkSettings>();
            settings.replicas.Add(new ReplicaDescription { id = "left", address = "127.0.0.1" });
            settings.replicas.Add(new ReplicaDescription { id = "right", address = "127.0.0.2" });

            Click("extra", settings); // the first row's button
            EditorHost.OpenWindow(typeof(XdeEditor.Network.ReplicaExtraWindow));
            Assert.Contains("Editing replica left @ 127.0.0.1", EditorHost.Drawn);

            EditorHost.PressButton("Done");
            EditorHost.OpenWindow(typeof(XdeEditor.Network.ReplicaExtraWindow));
            EditorHost.OpenWindow(typeof(XdeEditor.Network.ReplicaExtraWindow)); // closed by Done: a new window, of no replica
            Assert.Contains("Missing replica data", EditorHost.Drawn);
        }
    }
}
