using UnityEditor.Host;
using UnityEngine;
using XdeNetwork;
using Xunit;

namespace Program.Tests.P038
{
    // H20: the network settings' inspector edits the replica list.
    public class NetworkInspectorTests : World
    {
        static void Click(string label, Object target)
        {
            EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        [Fact]
        public void PlusAddsClientReplicasNamedByTheirCountAndMinusRemovesTheLast()
        {
            var settings = ScriptableObject.CreateInstance<NetworkSettings>();

            Click("+", settings);
            Click("+", settings);
            Click("+", settings);
            Click("-", settings);

            Assert.Equal(new[] { "replica", "replica_1" }, settings.replicas.ConvertAll(r => r.id));
            Assert.All(settings.replicas, r => Assert.Equal("client", r.role));
        }

        [Fact]
        public void MinusOnAnEmptyReplicaListDoesNothing()
        {
            var settings = ScriptableObject.CreateInstance<NetworkSettings>();

            Click("-", settings);

            Assert.Empty(settings.replicas);
            Assert.Contains("[+]", EditorHost.Drawn);
        }
    }
}
