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
using Program.Tests.P027;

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
            new GameObject("Camera").AddComponent<AudioListener>().transform.SetParent(player.transform, false);
            return player;
        }

        // the pop-up's field, as the user reaches it
        static T Field<T>(PlayerSelector popUp, string name) where T : Component => popUp.transform.Find("Dialog/" + name).GetComponent<T>();

        [Fact]
        public void TheChosenPlayerJoinsTheServerAsAReplicaWithTheEnteredSettings()
        {
            using var server = PhysicsServer.Server.Start(5905, "realm5905");
            var scene = SimulationTests.NewScene(5999);
            scene.autoConnect = false;
            var starter = scene.gameObject.AddComponent<StartServers>();
            var xde = new GameObject("XDE").AddComponent<XdeServer>();
            xde.transform.SetParent(scene.transform, false);
            EditorHost.SetSerializedField(starter, "m_xdeServer", "XDE");
            EditorHost.SetSerializedField(starter, "m_playerSelectionPopUpPrefab", PopUpPrefab);
            var first = Player("Operator", 1);
            var second = Player("Visitor", 2);

            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            PlayLoop.Frame();
            Assert.Equal(PhysicsServerMode.External, starter.PhysicsServerMode);
            Assert.All(new[] { first, second }, p => Assert.False(p.GetComponentInChildren<AudioListener>().enabled));

            var popUp = UnityEngine.Object.FindObjectsByType<PlayerSelector>(FindObjectsSortMode.None).Single(s => s.ServerManager == starter);
            var items = popUp.GetComponentsInChildren<PlayerItem>();
            Assert.Equal(new[] { "Operator", "Visitor" }, items.Select(i => i.PlayerInfo.name));
            items.Single(i => i.PlayerInfo == second).GetComponentInChildren<Toggle>().isOn = true;
            Field<InputField>(popUp, "ServerAddress").text = "127.0.0.1";
            Field<InputField>(popUp, "ServerPort").text = "5905";
            Field<InputField>(popUp, "ServerRealm").text = "realm5905";
            Field<InputField>(popUp, "ServerLocation").text = "/";
            popUp.OnValidatePlayer();
            SimulationTests.PlayUntil(() => xde.IsClientConnected);

            Assert.True(popUp == null);
            Assert.False(xde.ClientDescription.isPrimary);
            Assert.Equal("player_2", xde.ClientDescription.id);
            Assert.Equal(5905, xde.ConnectionSettings.serverPort);
            Assert.True(xde.IsClientConnected);
            Assert.True(second.GetComponentInChildren<AudioListener>().enabled);
            Assert.False(first.GetComponentInChildren<AudioListener>().enabled);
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
            mode.value = 1;
            popUp.CnxModeChanged();
            popUp.OnValidatePlayer();
            Assert.Equal(NetworkMode.CLIENT, settings.NetworkMode);
            Assert.Equal("demo1", settings.Realm);

            mode.value = 2;
            Assert.Throws<ArgumentOutOfRangeException>(() => popUp.OnValidatePlayer());
        }
    }
}
