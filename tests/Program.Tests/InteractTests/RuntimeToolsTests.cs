using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Interact;
using Interact.RuntimeTools;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.InteractTests
{
    // Passthrough, screenshots and painting strokes, a stroke shared between peers.
    public class RuntimeToolsTests : World
    {
        static Camera Camera(string name)
        {
            var camera = new GameObject(name).AddComponent<Camera>();
            camera.clearFlags = CameraClearFlags.Skybox;
            camera.backgroundColor = Color.blue;
            camera.allowHDR = true;
            return camera;
        }

        [Fact]
        public void PassthroughHidesTheEnvironmentAndClearsTheCamerasThenRestoresThem()
        {
            var player = new GameObject("Player").AddComponent<PlayerInfo>();
            var main = Camera("Main");
            EditorHost.SetSerializedField(player, "m_mainCamera", "Main");
            var environment = new GameObject("Factory").AddComponent<EnvironmentRoot>().gameObject;
            PlayLoop.EnterPlayMode();
            Passthrough.PlayerInfo = player;
            Assert.Throws<Exception>(() => Passthrough.PlayerInfo = player);

            Assert.True(Passthrough.Toggle());
            Assert.True(Passthrough.PassthroughEnabled);
            Assert.False(environment.activeSelf);
            Assert.Equal(CameraClearFlags.SolidColor, main.clearFlags);
            Assert.Equal(Color.clear, main.backgroundColor);
            Assert.False(main.allowHDR);

            Assert.False(Passthrough.Toggle());
            Assert.True(environment.activeSelf);
            Assert.Equal(CameraClearFlags.Skybox, main.clearFlags);
            Assert.Equal(Color.blue, main.backgroundColor);
            Assert.True(main.allowHDR);
        }

        // From the host: with a headset connected (`xr connect`), StartXr initializes the OpenXR loader and switches on
        // the passthrough of the scene's one XR player.
        [Fact]
        public void AConnectedHeadsetStartsXrWithThePlayersPassthrough()
        {
            var output = Host("--project", Project, "menu", "GameObject/3D Object/Cube", "select", "Cube", "menu", "Component/Scripts/Interact/EnvironmentRoot",
                "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/Rendering/Camera", "menu", "Component/Scripts/Interact/PlayerInfo",
                "menu", "Component/Scripts/Interact/StartXr", "set", "GameObject/PlayerInfo.m_displayDevice", "HMD", "set", "GameObject/PlayerInfo.m_passthrough", "true",
                "set", "GameObject/PlayerInfo.m_mainCamera", "GameObject", "xr", "connect", "XR-3", "play", "1", "tree");
            Assert.Contains("Cube (inactive)", output);
            Assert.True(Passthrough.PassthroughEnabled);
            Passthrough.Disable();
        }

        [Fact]
        public void PassthroughWithoutAPlayerIsRefused()
        {
            Assert.Contains("Passthrough Enable called without PlayerInfo", Output(Passthrough.Enable));
            Assert.False(Passthrough.PassthroughEnabled);
        }

        [Fact]
        public void AScreenshotIsSavedAsAPngInTheScreenshotsFolder()
        {
            var camera = Camera("Screenshot");
            camera.targetTexture = new RenderTexture(64, 32, 24);
            var screener = new Screener();
            string saved = null;
            screener.ScreenshotSaved += p => saved = p;

            screener.TakeScreenshot(camera);

            Assert.Equal(Path.Combine(Project, "Assets", "Screenshots"), Path.GetDirectoryName(saved));
            var png = File.ReadAllBytes(saved);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            screener.FolderPath = "relative/folder";
            Assert.Equal(Path.Combine(Project, "Assets", "Screenshots"), screener.FolderPath);
        }

        [Fact]
        public void APaintingStrokeTakesPointsApartAndRefusesAJump()
        {
            var painting = new GameObject("Painting").AddComponent<PaintingService>();
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();

            painting.CreateLine(Vector3.zero);
            Assert.False(painting.TryAddPoint(new Vector3(0.005f, 0, 0)));
            Assert.True(painting.TryAddPoint(new Vector3(0.05f, 0, 0)));
            PlayLoop.Frame();
            Assert.True(painting.TryAddPoint(new Vector3(0.1f, 0, 0)));
            Assert.Equal(3, painting.LineSize);
            Assert.Equal(new Vector3(0.1f, 0, 0), painting.GetLinePoint(2));
            Assert.Throws<Exception>(() => painting.TryAddPoint(new Vector3(1, 0, 0)));

            painting.EndLine();
            Assert.Equal(1, painting.LineNumber); // this peer's painting service closed the line: its line number moved on
            var line = GameObject.Find("UserDrawings").GetComponentInChildren<LineRenderer>();
            Assert.Equal(3, line.positionCount);
        }

        // Two players on one server (the shipped PhysicsManager, a VR player and a PC player added with Add Player); this
        // peer joins as the PC player (the list's second row: the host clicks by name, so the first row's toggle is renamed),
        // then a peer process joins as the VR player (-client: the primary's own server is behind the licence check) and
        // paints with its right trigger: the stroke appears on this peer with all its points, and ends here when it is released there.
        [Fact]
        public void AStrokePaintedOnOnePeerAppearsOnTheOther()
        {
            using var server = PhysicsServer.Server.Start(6171, "mp");
            string[] scene = { "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "menu", "GameObject/Create Empty",
                "select", "GameObject", "menu", "Component/Scripts/UnityEngine.EventSystems/EventSystem",
                "click", "OK", "window", "AddPlayerWindow", "click", "PC_Unselected", "window", "AddPlayerWindow",
                "click", "OK", "window", "AddPlayerWindow",
                "set", "Modes/ModeController.m_startingMode", "Painter", "play", "2" };
            string[] join = { "click", "Toggle", "play", "1", "click", "ServerAddress=127.0.0.1", "click", "ServerPort=6171", "click", "ServerRealm=mp",
                "click", "ServerLocation=/", "click", "ValidateButton", "play", "50", "wait", "2" };
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (string argument in new[] { Path.Combine(Path.GetDirectoryName(typeof(UnityHost.HostProgram).Assembly.Location), "UnityHost.dll"),
                    "--project", Path.Combine(Project, "peer"), "-client", "xr", "connect", "Quest" }.Concat(scene).Concat(join)
                    .Concat(new[] { "xr", "right", "pose", "0,1,0", "0,0,0", "play", "1", "xr", "right", "trigger", "1", "play", "2" })
                    .Concat(Enumerable.Range(1, 10).SelectMany(i => new[] { "xr", "right", "pose", (0.05 * i).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",1,0", "0,0,0", "play", "1" }))
                    .Concat(new[] { "xr", "right", "trigger", "0", "play", "2" }))
                start.ArgumentList.Add(argument);
            Process peer = null;
            PaintingService painting = null;
            // once this peer is in the session, the painting peer starts
            Application.LogCallback joined = (message, trace, type) =>
            {
                if (message == "Connected to Phy server " && peer == null)
                {
                    painting = UnityEngine.Object.FindFirstObjectByType<PaintingService>();
                    peer = Process.Start(start);
                }
            };
            Application.logMessageReceived += joined;
            LineRenderer stroke = null; // the stroke as this peer draws it
            UnityEditor.EditorApplication.CallbackFunction watch = () => stroke = GameObject.Find("UserDrawings")?.GetComponentInChildren<LineRenderer>() ?? stroke;
            UnityEditor.EditorApplication.update += watch;
            string tree;
            try
            {
                tree = Host(scene.Concat(new[] { "set", "PlayerSelectionPopUp(Clone)/Dialog/Players/PlayerItem(Clone)/Toggle/GameObject.m_Name", "First toggle" })
                    .Concat(join).Concat(new[] { "wait", "10", "tree" }).ToArray());
            }
            finally
            {
                Application.logMessageReceived -= joined;
                UnityEditor.EditorApplication.update -= watch;
            }
            peer.StandardOutput.ReadToEnd();
            peer.WaitForExit();

            Assert.Contains("UserDrawings (0, 0, 0) [Transform]\n  New Game Object (0, 0, 0) [Transform, LineRenderer]", tree);
            Assert.Equal(1, painting.LineNumber); // this peer's painting service closed the line: its line number moved on
            Assert.Equal(11, stroke.positionCount); // the start and the 10 moves: the one after the batch of ten too
        }
    }
}
