using Xunit;

namespace Program.Tests.InteractTests
{
    // Two players in the scene bring up the player selection pop-up; the chosen
    // player and connection settings configure the client, which joins the server as a replica.
    public class PlayerSelectionTests : World
    {
        // The shipped PhysicsManager and two PC players added with Add Player, played: the list's second row chosen (the host
        // clicks a UI element by name, so the first row's toggle is renamed), the server typed in and Validate clicked.
        [Fact]
        public void TheChosenPlayerJoinsTheServerAsAReplicaWithTheEnteredSettings()
        {
            using var server = PhysicsServer.Server.Start(5905, "realm5905");
            string output = Host("--project", Project, "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab",
                "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/Scripts/UnityEngine.EventSystems/EventSystem",
                "click", "PC_Unselected", "window", "AddPlayerWindow", "click", "OK", "window", "AddPlayerWindow",
                "click", "PC_Unselected", "window", "AddPlayerWindow", "click", "OK", "window", "AddPlayerWindow",
                "play", "2", "set", "PlayerSelectionPopUp(Clone)/Dialog/Players/PlayerItem(Clone)/Toggle/GameObject.m_Name", "First toggle",
                "click", "Toggle", "play", "1", "click", "ServerAddress=127.0.0.1", "click", "ServerPort=5905", "click", "ServerRealm=realm5905",
                "click", "ServerLocation=/", "click", "ValidateButton", "play", "50", "wait", "2", "tree");

            Assert.Contains("Multiplayer simulation starting, waiting for host ...", output);
            Assert.Contains("session 1 (player_2) opened in realm realm5905", output);
            Assert.DoesNotContain("PlayerSelectionPopUp", output.Substring(output.LastIndexOf("> tree")));
        }

        // The pop-up's connection mode picked from its dropdown (the dropdown clicked, then its item): the distant mode shows
        // the WSS toggle instead of the port; clicked on, the chosen player joins the typed address over wss on port 443.
        [Fact]
        public void TheDistantModePickedInTheDropdownJoinsOverWssOnPort443()
        {
            string output = Host("--project", Project, "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab",
                "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/Scripts/UnityEngine.EventSystems/EventSystem",
                "click", "PC_Unselected", "window", "AddPlayerWindow", "click", "OK", "window", "AddPlayerWindow",
                "click", "PC_Unselected", "window", "AddPlayerWindow", "click", "OK", "window", "AddPlayerWindow",
                "play", "2", "set", "PlayerSelectionPopUp(Clone)/Dialog/Players/PlayerItem(Clone)/Toggle/GameObject.m_Name", "First toggle",
                "click", "Toggle", "click", "ConnectionMode=Distant", "play", "1", "tree", "click", "ServerWss", "click", "ServerAddress=127.0.0.1",
                "click", "ValidateButton", "play", "5", "wait", "1");

            Assert.Contains("    ServerPort (inactive) ", output);
            Assert.Contains("    ServerWss (0, 0, 0) ", output);
            Assert.Contains("connecting to 127.0.0.1:443", output);
            Assert.Contains("endpoint=wss://127.0.0.1/ws", output);
        }
    }
}
