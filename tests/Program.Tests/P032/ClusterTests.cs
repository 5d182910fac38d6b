using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests.P032
{
    // I5 from the start: a primary and a replica player (two host processes, -client -id=front) whose client settings
    // share the unity port; the replica takes the frame lock's port from the primary and steps on its GOs.
    public class ClusterTests : World
    {
        // A core scene (no physics server: autoConnect off) with the ZMQ installer and a frame lock, played.
        Process Player(string name, params string[] arguments)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(Path.GetDirectoryName(typeof(UnityHost.HostProgram).Assembly.Location), "UnityHost.dll"));
            foreach (string argument in new[] { "--project", Path.Combine(Project, name),
                    "set", "Assets/Resources/XsmClientSettings.asset/ClientSettings.desc.unityPort", "5835",
                    "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Xde Scene",
                    "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                    "set", "GameObject/XdeScene.autoConnect", "false", "menu", "Component/XDE/ZMQ/Xde ZMQ Installer",
                    "menu", "Component/XDE/ZMQ/Xde ZMQ Frame Lock",
                    "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.size", "2",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.data[1]", "GameObject" }.Concat(arguments))
                start.ArgumentList.Add(argument);
            return Process.Start(start);
        }

        [Fact]
        public void AReplicaPlayerStepsOnThePrimaryPlayersFrameLock()
        {
            // the host runs frames unpaced: the primary's clock would pass its 5 s replica timeout before the replica starts
            using var primary = Player("primary", "set", "GameObject/XdeZMQFrameLock.sync_timeout", "1000", "play", "1000000");
            string port = null, line, replicaLog;
            try
            {
                while (port == null && (line = primary.StandardOutput.ReadLine()) != null)
                    if (line.StartsWith("Unity frameLock port : "))
                        port = line.Substring(23);
                using var replica = Player("replica", "play", "50", "-client", "-id=front");
                var output = replica.StandardOutput.ReadToEndAsync();
                if (!replica.WaitForExit(60000))
                    replica.Kill();
                replicaLog = output.Result + replica.StandardError.ReadToEnd();
            }
            finally
            {
                primary.Kill();
            }
            string primaryLog = primary.StandardOutput.ReadToEnd();

            Assert.Contains("frame lock: replica front synchronised by tcp://127.0.0.1:" + port, replicaLog);
            Assert.DoesNotContain("no step from the primary", replicaLog);
            Assert.Contains("accepting client front", primaryLog);
        }
    }
}
