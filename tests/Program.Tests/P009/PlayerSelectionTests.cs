using System;
using System.Linq;
using Interact;
using Interact.Server;
using Interact.UserManagement;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.P009
{
    // I7 (and I1's multiplayer branch): two players in the scene bring up the player selection pop-up; the chosen
    // player and connection settings configure the client, which joins the server as a replica.
    public class PlayerSelectionTests : World
    {
        const string PopUpPrefab = "Assets/INTERACT/00_CORE/Resources/Prefabs/PlayerSelectionPopUp.prefab";

        static PlayerInfo Player(string name, int id)
        {
            var player = new GameObject(name).AddComponent<PlayerInfo>();
            EditorHost.SetSerializedField(player, "m_playerId", id.ToString());
            return player;
        }

        // the pop-up's field, as the user reaches it
        static T Field<T>(PlayerSelector popUp, string name) where T : Component => popUp.transform.Find("Dialog/" + name).GetComponent<T>();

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

        [Fact]
        public void ValidatingGivesTheSettingsOfTheModeAndRefusesAnUnknownMode()
        {
            var popUp = ((GameObject)PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath<GameObject>(PopUpPrefab))).GetComponent<PlayerSelector>();
            popUp.PlayerInfos = new[] { Player("Operator", 1) };
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            PlayerConnectionSettings settings = null;
            popUp.OnPlayerSelected += (_, s) => settings = s;

            var mode = Field<Dropdown>(popUp, "ConnectionMode");
            mode.options = new[] { "Host", "Client", "Other" }.Select(o => new Dropdown.OptionData(o)).ToList();
            var validate = Field<Button>(popUp, "ValidateButton").onClick;
            mode.value = 1;
            validate.Invoke();
            Assert.Equal(NetworkMode.CLIENT, settings.NetworkMode);
            Assert.Equal("demo1", settings.Realm);

            mode.value = 2;
            Assert.Throws<ArgumentOutOfRangeException>(() => validate.Invoke());
        }
    }
}
