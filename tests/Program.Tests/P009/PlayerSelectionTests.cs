using System;
using System.Linq;
using System.Reflection;
using Interact;
using Interact.Server;
using Interact.UserManagement;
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
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        static T Child<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        static PlayerInfo Player(string name, int id)
        {
            var player = new GameObject(name).AddComponent<PlayerInfo>();
            Set(player, "m_playerId", id);
            var listener = Child<AudioListener>(player.transform, "Camera");
            return player;
        }

        static GameObject PopUp()
        {
            var popUp = new GameObject("PopUp");
            var selector = popUp.AddComponent<PlayerSelector>();
            var item = new GameObject("Item").AddComponent<PlayerItem>();
            Set(item, "m_name", Child<Text>(item.transform, "Name"));
            Set(item, "m_playerType", Child<Text>(item.transform, "Type"));
            Set(item, "m_toggle", Child<Toggle>(item.transform, "Toggle"));
            Set(item, "m_options", new GameObject("Options"));
            Set(selector, "m_itemPrefab", item.gameObject);
            Set(selector, "m_toggleGroup", Child<ToggleGroup>(popUp.transform, "List"));
            Set(selector, "m_validateButton", Child<Button>(popUp.transform, "Validate"));
            Set(selector, "m_cnxMode", Child<Dropdown>(popUp.transform, "Mode"));
            foreach (var field in new[] { "m_serverAddress", "m_serverPort", "m_serverRealm", "m_serverLocation" })
                Set(selector, field, Child<InputField>(popUp.transform, field));
            Set(selector, "m_serverWss", Child<Toggle>(popUp.transform, "Wss"));
            var ping = Child<Button>(popUp.transform, "Ping");
            Child<Text>(ping.transform, "Label");
            ping.gameObject.AddComponent<Image>();
            Set(selector, "m_pingBtn", ping);
            return popUp;
        }

        [Fact]
        public void TheChosenPlayerJoinsTheServerAsAReplicaWithTheEnteredSettings()
        {
            using var server = PhysicsServer.Server.Start(5905, "realm5905");
            var scene = SimulationTests.NewScene(5999);
            scene.autoConnect = false;
            var starter = scene.gameObject.AddComponent<StartServers>();
            var xde = Child<XdeServer>(scene.transform, "XDE");
            Set(starter, "m_xdeServer", xde);
            Set(starter, "m_playerSelectionPopUpPrefab", PopUp());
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
            SetText(popUp, "m_serverAddress", "127.0.0.1");
            SetText(popUp, "m_serverPort", "5905");
            SetText(popUp, "m_serverRealm", "realm5905");
            SetText(popUp, "m_serverLocation", "/");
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

        static void SetText(PlayerSelector popUp, string field, string text) =>
            ((InputField)typeof(PlayerSelector).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popUp)).text = text;

        [Fact]
        public void ValidatingGivesTheSettingsOfTheModeAndRefusesAnUnknownMode()
        {
            var popUp = PopUp().GetComponent<PlayerSelector>();
            popUp.PlayerInfos = new[] { Player("Operator", 1) };
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            PlayerConnectionSettings settings = null;
            popUp.OnPlayerSelected += (_, s) => settings = s;

            var mode = (Dropdown)typeof(PlayerSelector).GetField("m_cnxMode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popUp);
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
