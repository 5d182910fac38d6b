/*
 * Tests the VR file menu items and holo scene generation. Saving writes the XDE HOLO SCENE tree to
 * an .xvm, and loading it rebuilds the tree with the same references between screens, projectors
 * and windows. A .vrx builds the stereo rig and fills the network replicas, which a later save
 * writes out. The last test runs as a replica, with isPrimary turned off on shared client
 * settings.
 */
using System.IO;
using System.Linq;
using UnityEditor.Host;
using UnityEngine;
using Xunit;
using XdeStereo;

namespace Program.Tests.XdeStereoTests
{
    // XDE/Save VR File writes the holo scene as an .xvm; XDE/Load VR File rebuilds the scene from it, or makes one
    // from a .vrx and takes its cluster into the network settings.
    // A holo scene generates its cameras, screens, windows, tracking and replica cullers from a .vrx file; on a
    // replica it hides the main camera and the screen-space GUI.
    public class VrFileTests : World
    {
        // The menu items are found in the loaded scripts, as the host loads them at start.

        const string Vrx = @"<MiddleVR>
  <DeviceManager><Driver><Tracker Name=""ART"" Up=""Y"" NeutralPosition=""0,0,0""/></Driver></DeviceManager>
  <DisplayManager>
    <Node3D Name=""Stage"" Parent=""None""/>
    <Node3D Name=""HeadNode"" Parent=""Stage"" PositionLocal=""0,0,1.7"" Tracker=""ART.Tracker3""/>
    <Screen Name=""Wall"" Parent=""Stage"" PositionLocal=""0,2,1.5"" Width=""3"" Height=""2""/>
    <CameraStereo Name=""Cam"" Parent=""HeadNode"" Screen=""Wall"" VerticalFOV=""60"" Near=""0.1"" Far=""100"" AspectRatio=""1.5"" InterEyeDistance=""0.064""/>
    <Viewport Name=""VP"" Camera=""Cam"" Width=""1920"" Height=""1080"" Top=""0"" Left=""0"" Stereo=""1"" StereoMode=""0""/>
  </DisplayManager>
  <ClusterManager>
    <ClusterServer ClusterID=""master"" Address=""127.0.0.1""/>
    <ClusterClient ClusterID=""wall"" Address=""127.0.0.1"" Viewports=""VP""/>
  </ClusterManager>
</MiddleVR>";

        [Fact]
        public void SavedHoloSceneIsRebuiltByLoadingTheFile()
        {
            EditorHost.ExecuteMenuItem("GameObject/Xde/Create Holo Scene");
            var root = GameObject.Find("XDE HOLO SCENE").transform;
            var screen = new GameObject("Screen");
            screen.transform.SetParent(root, false);
            screen.transform.localPosition = new Vector3(0, 1, 2);
            var portal = screen.AddComponent<XdeScreenPortal>();
            portal.w = 2; portal.h = 1.5f;
            var head = new GameObject("Head");
            head.transform.SetParent(root, false);
            var window = head.AddComponent<XdeZMQOpenGlWindow>();
            var eye = new GameObject("Eye");
            eye.transform.SetParent(head.transform, false);
            eye.AddComponent<Camera>().fieldOfView = 50;
            // The projector's link to the portal is one of the references the file must keep.
            eye.AddComponent<XdeScreenProjector>().mPortal = portal;
            var signal = eye.AddComponent<XdeCameraSignal>();
            window.signals = new[] { signal };

            var file = Path.Combine(Project, "holo.xvm");
            EditorHost.NextFilePath = file;
            // NextFilePath answers the dialog each menu item opens, so it is set before every
            // call.
            Assert.True(EditorHost.ExecuteMenuItem("XDE/Save VR File"));
            Assert.True(File.Exists(file));

            EditorHost.NextFilePath = file;
            Assert.True(EditorHost.ExecuteMenuItem("XDE/Load VR File"));
            // The root holds ART origin, then Screen and Head in their saved order, which shows
            // the old children were replaced rather than added to.
            Assert.Equal(new[] { "ART origin", "Screen", "Head" }, root.Cast<Transform>().Select(t => t.name));
            var rebuilt = root.Find("Head/Eye");
            Assert.Equal(50, rebuilt.GetComponent<Camera>().fieldOfView);
            var rebuiltPortal = rebuilt.GetComponent<XdeScreenProjector>().mPortal;
            Assert.Same(root.Find("Screen"), rebuiltPortal.transform);
            Assert.Equal((2f, 1.5f), (rebuiltPortal.w, rebuiltPortal.h));
            Assert.Equal(new Vector3(0, 1, 2), rebuiltPortal.transform.localPosition);
            // The rebuilt window's single signal is the rebuilt eye's own component, so the
            // window-to-signal link survives the round trip.
            Assert.Same(rebuilt.GetComponent<XdeCameraSignal>(), root.Find("Head").GetComponent<XdeZMQOpenGlWindow>().signals.Single());
        }

        [Fact]
        public void LoadedVrxClusterIsSavedWithTheSceneAsAnXvm()
        {
            var vrx = Path.Combine(Project, "cave.vrx");
            File.WriteAllText(vrx, Vrx);
            EditorHost.NextFilePath = vrx;
            // Loading the .vrx builds the scene and fills the network replicas that Save VR File
            // writes.
            Assert.True(EditorHost.ExecuteMenuItem("XDE/Load VR File"));

            var xvm = Path.Combine(Project, "cave.xvm");
            EditorHost.NextFilePath = xvm;
            Assert.True(EditorHost.ExecuteMenuItem("XDE/Save VR File"));
            var doc = new System.Xml.XmlDocument();
            doc.Load(xvm);
            var replica = (System.Xml.XmlElement)doc.SelectSingleNode("/XdeVirtualRealityFile/Network/Replica");
            Assert.Equal(("wall", "127.0.0.1"), (replica.GetAttribute("id"), replica.GetAttribute("address")));
            // The node tree keeps the .vrx parent chain Stage, HeadNode, Cam, and the camera's
            // viewport becomes an OpenGL window under Cam.
            Assert.NotNull(doc.SelectSingleNode("/XdeVirtualRealityFile/Components/Node[@Name='Stage']/Node[@Name='HeadNode']/Node[@Name='Cam']/Window[@OpenGL='True']"));
        }

        [Fact]
        public void VrxFileGeneratesTheStereoRigOfEachReplica()
        {
            var file = Path.Combine(Project, "cave.vrx");
            File.WriteAllText(file, Vrx);
            var holo = new GameObject("XDE HOLO SCENE").AddComponent<XdeZMQHoloScene>();
            holo.vrPath = file;
            // GenerateScene reads vrPath directly, with no menu or dialog.
            holo.GenerateScene();

            var root = holo.transform;
            // The file's PositionLocal 0,0,1.7 becomes Unity's (0, 1.7, 0): the file's third axis
            // maps to Unity's y.
            Assert.Equal(new Vector3(0, 1.7f, 0), root.Find("Stage/HeadNode").localPosition);
            // The tracker ART.Tracker3 gives body id 3.
            Assert.Equal(3, root.Find("Stage/HeadNode").GetComponent<RalmeTor.Core.Device.ArtTransform>().bodyId);
            var cam = root.Find("Stage/HeadNode/Cam");
            var culler = cam.GetComponent<XdeNetwork.XdeNetworkCuller>();
            // Cam is shown by viewport VP, which only the client wall lists, so the culler keeps
            // it exclusive to that replica.
            Assert.Equal(("wall", XdeNetwork.XdeNetworkCuller.Mode.Exclusive), (culler.filter, culler.rule));
            var window = cam.GetComponent<XdeZMQOpenGlWindow>();
            Assert.Equal((1920, 1080), (window.width, window.height));
            // A stereo camera yields a left and a right signal named after it, with types 0 and 1.
            Assert.Equal(new[] { "Cam_left", "Cam_right" }, window.signals.Select(s => s.name));
            Assert.Equal(new[] { 0, 1 }, window.signals.Select(s => s.type));
            var left = window.signals[0].transform;
            // The left eye sits at minus half the InterEyeDistance: 0.064 / 2 = 0.032 along x.
            Assert.Equal(new Vector3(-0.032f, 0, 0), left.localPosition);
            Assert.Equal(60, left.GetComponent<Camera>().fieldOfView);
            Assert.Same(root.Find("Stage/Wall").GetComponent<XdeScreenPortal>(), left.GetComponent<XdeScreenProjector>().mPortal);
            Assert.Equal((3f, 2f), (left.GetComponent<XdeScreenProjector>().mPortal.w, left.GetComponent<XdeScreenProjector>().mPortal.h));
        }

        // A screen and a camera at the top of the file's display tree go under the holo scene, which loading again rebuilds.
        [Fact]
        public void LoadingAVrxAgainKeepsOneRigUnderTheHoloScene()
        {
            var file = Path.Combine(Project, "cave.vrx");
            // The Replace calls set Parent to None for Wall and Cam, moving them to the top of the
            // display tree.
            File.WriteAllText(file, Vrx.Replace(@"""Wall"" Parent=""Stage""", @"""Wall"" Parent=""None""").Replace(@"""Cam"" Parent=""HeadNode""", @"""Cam"" Parent=""None"""));
            for (int i = 0; i < 2; i++)
            {
                EditorHost.NextFilePath = file;
                Assert.True(EditorHost.ExecuteMenuItem("XDE/Load VR File"));
            }
            var root = GameObject.Find("XDE HOLO SCENE").transform;
            // After two loads the root holds Stage, Wall and Cam once each. One portal and two
            // cameras show the second load replaced the first rig.
            Assert.Equal(new[] { "Stage", "Wall", "Cam" }, root.Cast<Transform>().Select(t => t.name));
            Assert.Single(Object.FindObjectsByType<XdeScreenPortal>(FindObjectsSortMode.None));
            Assert.Equal(2, Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).Length);
        }

        [Fact]
        public void OnAReplicaTheHoloSceneHidesTheMainCameraAndTheScreenGui()
        {
            var desc = XdeNetwork.ClientSettings.getClientSettings().desc;
            // isPrimary is on shared client settings, so the finally block sets it back to true.
            desc.isPrimary = false;
            try
            {
                Program.Tests.RalmeTorTests.SimulationTests.NewScene(5833);
                var main = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                var hud = new GameObject("HUD").AddComponent<Canvas>();
                var panel = new GameObject("Panel").AddComponent<Canvas>();
                panel.renderMode = RenderMode.WorldSpace;
                new GameObject("XDE HOLO SCENE").AddComponent<XdeZMQHoloScene>();

                // Awake injects the scene: the replica's holo scene hides what only the primary shows.
                UnityEngine.Host.PlayLoop.EnterPlayMode();
                // The main camera and the screen-space canvas are disabled, while the world-space
                // canvas stays enabled.
                Assert.Equal((false, false, true), (main.enabled, hud.enabled, panel.enabled));
            }
            finally
            {
                desc.isPrimary = true;
            }
        }
    }
}
