using System;
using System.IO;
using System.Linq;
using Interact;
using Interact.RuntimeTools;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P009
{
    // J11 passthrough, J12 screenshots and painting strokes.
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

        // J11 from the host: with a headset connected (`xr connect`), StartXr initializes the OpenXR loader and switches on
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
            Assert.Equal(1, painting.LineNumber);
            var line = GameObject.Find("UserDrawings").GetComponentInChildren<LineRenderer>();
            Assert.Equal(3, line.positionCount);
        }
    }
}
