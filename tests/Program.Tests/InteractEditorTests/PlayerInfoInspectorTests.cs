using Interact;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    // The player's inspector draws its read-only display device field (a drawer that measures its own property).
    public class PlayerInfoInspectorTests : World
    {
        [Fact]
        public void ThePlayerInspectorDrawsItsDisplayDevice()
        {
            var player = new GameObject("Player").AddComponent<PlayerInfo>();
            EditorHost.DrawInspector(player);
            Assert.Contains(EditorHost.Drawn, line => line.Contains("Display Device"));
        }
    }
}
