using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests.XdeStereoTests
{
    // From the start: a primary and a replica player (two host processes, -client -id=front) whose client settings
    // share the unity port; the replica takes the frame lock's port from the primary and steps on its GOs, and shows
    // the bodies where the primary's physics puts them.
    public class ClusterTests : World
    {
        // A core scene on the physics server (a cube hinged at its initial angle, 30°) with the ZMQ installer and a frame
        // lock, played.
        Process Player(string name, params string[] arguments)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(Path.GetDirectoryName(typeof(UnityHost.HostProgram).Assembly.Location), "UnityHost.dll"));
            foreach (string argument in new[] { "--project", Path.Combine(Project, name),
                    "set", "Assets/Resources/XsmClientSettings.asset/ClientSettings.desc.unityPort", "5835",
                    "set", "Assets/Resources/XsmClientSettings.asset/ClientSettings.desc.connection.serverPort", "5836",
                    "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Xde Scene",
                    "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                    "menu", "Component/XDE/ZMQ/Xde ZMQ Installer",
                    "menu", "Component/XDE/ZMQ/Xde ZMQ Frame Lock",
                    "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.size", "2",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.data[1]", "GameObject",
                    "menu", "GameObject/3D Object/Cube", "menu", "Component/XDE/Bodies/Xde Rigid Body", "menu", "Component/XDE/Bodies/Xde Mesh Collider",
                    "menu", "Component/XDE/Joints/Xde Hinge Joint", "set", "Cube/XdeHingeJoint.initialAngle", "30",
                    "set", "Cube/XdeHingeJoint.axis", "0,0,1", "set", "Cube/XdeHingeJoint.center", "1,0,0" }.Concat(arguments))
                start.ArgumentList.Add(argument);
            return Process.Start(start);
        }

        [Fact]
        public void AReplicaPlayerStepsOnThePrimaryPlayersFrameLock()
        {
            using var server = PhysicsServer.Server.Start(5836, "xsm");
            // the host runs frames unpaced: the primary's clock would pass its 5 s replica timeout before the replica starts
            using var primary = Player("primary", "set", "GameObject/XdeZMQFrameLock.sync_timeout", "1000", "play", "1000000");
            string port = null, line, replicaLog;
            try
            {
                while (port == null && (line = primary.StandardOutput.ReadLine()) != null)
                    if (line.StartsWith("Unity frameLock port : "))
                        port = line.Substring(23);
                using var replica = Player("replica", "play", "50", "wait", "2", "tree", "-client", "-id=front");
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
            Assert.Contains("Cube (0.134, -0.5, 0)", replicaLog); // turned by the server, as on the primary
        }
    }
}
