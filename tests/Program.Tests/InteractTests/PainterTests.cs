using Interact.RuntimeTools;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;

namespace Program.Tests.InteractTests
{
    // The shipped PhysicsManager's painter, fed the mode manager's calls as another peer's stroke brings them.
    public class PainterTests : World
    {
        // This peer is player_11; player_1 starts a stroke (its header, its first point, its creation): it is drawn here.
        [Fact]
        public void AStrokeOfAPlayerWhoseIdEndsInTheSameDigitIsDrawn()
        {
            Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "set", "PhysicsManager/StartServers.m_Enabled", "false");
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            var desc = ClientSettings.getClientSettings().desc;
            var id = desc.id;
            desc.id = "player_11";
            try
            {
                var modes = Object.FindFirstObjectByType<XdeModeManager>();
                modes.SendItem(0, 1, 1);
                modes.SendVector3(0, 1, 1, "pos0", new Vector3(1, 2, 3));
                modes.FinishedItem(0, 1, 1, 0);
            }
            finally
            {
                desc.id = id;
            }

            var line = GameObject.Find("UserDrawings").GetComponentInChildren<LineRenderer>();
            Assert.NotNull(line);
            Assert.Equal(new Vector3(1, 2, 3), line.GetPosition(0));
        }
    }
}
