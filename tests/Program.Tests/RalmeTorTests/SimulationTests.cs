using System.Diagnostics;
using System.Threading;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;

namespace Program.Tests.RalmeTorTests
{
    // The physics scene the tests play (an XdeScene root with its rule sets and the core installer, on the in-process server's
    // port) and their frame loop. Its own test is HostSceneTests, the scene made by the start's commands.
    public static class SimulationTests
    {
        internal static XdeScene NewScene(int port)
        {
            ClientSettings.getClientSettings().desc.connection.serverPort = port;
            var root = new GameObject("Xde Scene");
            var scene = root.AddComponent<XdeScene>();
            root.AddComponent<XdeCollisionRuleSet>();
            root.AddComponent<XdeContactRuleSet>();
            var installers = new GameObject("Installer");
            installers.transform.SetParent(root.transform, false);
            var context = installers.AddComponent<Zenject.SceneContext>();
            context.Installers = new Zenject.MonoInstaller[] { installers.AddComponent<Installer>() };
            return scene;
        }

        internal static void PlayUntil(System.Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 10000)
            {
                PlayLoop.Frame();
                Thread.Sleep(5);
            }
        }
    }
}
