using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests.InteractTests
{
    // The player's own arguments set the client and the server launch: -client -id= -realm= -server=ip:port make it
    // join that server as a replica under that id (instead of launching the local server, which the licence refuses);
    // -runAtStart=false keeps the legacy server launcher from launching.
    public class CommandLineTests : World
    {
        // The start (stubs/UnityHost) as a player process: a core physics scene (an XdeScene root with its rule sets, a
        // scene context running the core installer) with the given components, played, the player's arguments last.
        string Player(string[] components, params string[] arguments)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(Path.GetDirectoryName(typeof(UnityHost.HostProgram).Assembly.Location), "UnityHost.dll"));
            foreach (string argument in new[] { "--project", Project,
                    "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Xde Scene",
                    "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                    "set", "GameObject/XdeScene.autoConnect", "false" }
                .Concat(components).Concat(new[] {
                    "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.size", "1",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext" })
                .Concat(arguments))
                start.ArgumentList.Add(argument);
            using var player = Process.Start(start);
            var errors = player.StandardError.ReadToEndAsync();
            string output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            return output + errors.Result;
        }

        [Fact]
        public void ClientArgumentsJoinTheGivenServerAsAReplicaUnderTheGivenId()
        {
            using var server = PhysicsServer.Server.Start(6101, "replicas");
            string player = null;
            string log = Output(() => player = Player(new[] {
                    "menu", "Component/Scripts/Interact.Server/StartServers", "menu", "Component/Scripts/Interact.Server/XdeServer",
                    "set", "GameObject/StartServers.m_xdeServer", "GameObject", "set", "GameObject/StartServers.m_physicsServerMode", "External" },
                "play", "50000", "-client", "-id=player_3", "-realm=replicas", "-server=127.0.0.1:6101"));

            Assert.Contains("session 1 (player_3) opened in realm replicas", log);
            Assert.DoesNotContain("is not allowed to run", player);
        }

        [Fact]
        public void RunAtStartFalseKeepsTheServerLauncherFromLaunching()
        {
            string[] launcher = { "menu", "Component/Scripts/RalmeTor.Core/XdeRunServer" };
            // the package's run_server is found and launched through a terminal (/usr/bin/gnome-terminal, not on this machine)
            Assert.Contains("/usr/bin/gnome-terminal", Player(launcher, "play", "1"));
            Assert.DoesNotContain("/usr/bin/gnome-terminal", Player(launcher, "play", "1", "-runAtStart=false"));
        }
    }
}
