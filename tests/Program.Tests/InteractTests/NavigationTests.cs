using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using DesktopNavigation = Interact.DesktopNavigation.DesktopNavigation;

namespace Program.Tests.InteractTests
{
    // The desktop player's camera rig orbits, pans, zooms and focuses from the mouse actions (Unity scheme).
    public class NavigationTests : World
    {
        static (DesktopNavigation, Transform) Rig()
        {
            var rig = new GameObject("Player").transform;
            rig.position = new Vector3(0, 0, -10);
            new GameObject("Camera").AddComponent<Camera>().transform.SetParent(rig, false);
            var navigation = rig.gameObject.AddComponent<DesktopNavigation>();
            new GameObject("Part");
            EditorHost.SetSerializedField(navigation, "m_rootCamera", "Player");
            EditorHost.SetSerializedField(navigation, "m_initialTarget", "Part");
            PlayLoop.EnterPlayMode();
            return (navigation, rig);
        }

        static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");

        [Fact]
        public void MouseDragsOrbitAroundTheTargetPanAndScrollZooms()
        {
            var (navigation, rig) = Rig();
            Assert.Equal(Vector3.zero, navigation.TargetPosition);

            // the host's keyboard and mouse: Alt + left drag orbits, a middle drag pans, the wheel zooms
            InputState.SetMousePosition(new Vector3(100, 100));
            PlayLoop.Frame();
            InputState.SetKey(KeyCode.LeftAlt, true);
            InputState.SetMouseButton(0, true);
            InputState.SetMousePosition(new Vector3(550, 100));
            PlayLoop.Frame();
            InputState.SetMouseButton(0, false);
            InputState.SetKey(KeyCode.LeftAlt, false);
            AssertNear(new Vector3(-10, 0, 0), rig.position);
            AssertNear(Vector3.right, rig.forward);

            InputState.SetMouseButton(2, true);
            InputState.SetMousePosition(new Vector3(550, 200));
            PlayLoop.Frame();
            InputState.SetMouseButton(2, false);
            AssertNear(new Vector3(-10, -1, 0), rig.position);
            AssertNear(new Vector3(0, -1, 0), navigation.TargetPosition);

            InputState.Scroll(new Vector2(0, 100));
            PlayLoop.Frame();
            AssertNear(new Vector3(-9, -1, 0), rig.position);
            Assert.Equal(9, navigation.TargetDistance, 3);
        }

        [Fact]
        public void FocusMovesTheCameraOverFramesOntoTheBoundsCentre()
        {
            var (navigation, rig) = Rig();
            navigation.FocusOn(new Bounds(new Vector3(0, 0, 5), Vector3.one), 0.1f);
            var start = rig.position;
            PlayLoop.Frame();
            Assert.NotEqual(start, rig.position);
            for (int i = 0; i < 10; i++)
                PlayLoop.Frame();

            AssertNear(new Vector3(0, 0, 5), navigation.TargetPosition);
            Assert.True(rig.position.z < 5 && rig.position.z > -10, rig.position.ToString());
            Assert.Equal(5 - rig.position.z, navigation.TargetDistance, 3);
        }
    

        // A CAD preset masks the controls to its own scheme (CATIA orbits with middle + right buttons where Unity
        // pans with the middle button); switched in the inspector while playing, the old preset's handlers go, so one
        // drag orbits once. Every preset takes this path, by its scheme's name.
        [Fact]
        public void ACadPresetBindsItsOwnOrbitAndPanGesturesAndReplacesThePrevious()
        {
            var (navigation, rig) = Rig();
            EditorHost.SetSerializedField(navigation, "m_navigation", "CATIA");
            InputState.SetMousePosition(new Vector3(100, 100));
            PlayLoop.Frame();
            InputState.SetMouseButton(2, true);
            InputState.SetMouseButton(1, true);
            InputState.SetMousePosition(new Vector3(550, 100));
            PlayLoop.Frame();
            InputState.SetMouseButton(1, false);
            InputState.SetMouseButton(2, false);
            AssertNear(Vector3.right, rig.forward); // once (the middle button's pan moves it along as well)

            var orbited = rig.position;
            InputState.SetMouseButton(2, true); // the middle button alone pans
            InputState.SetMousePosition(new Vector3(550, 200));
            PlayLoop.Frame();
            InputState.SetMouseButton(2, false);
            AssertNear(orbited + Vector3.down, rig.position);
            AssertNear(Vector3.right, rig.forward);
        }
    }
}
