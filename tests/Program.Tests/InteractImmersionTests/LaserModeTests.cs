using Interact.Immersion;
using Interact.Immersion.Modes;
using Interact.Immersion.Tools;
using Interact.Immersion.VRMenu;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using Xunit;
using static Program.Tests.InteractImmersionTests.DesktopDragTests;

namespace Program.Tests.InteractImmersionTests
{
    // In the laser grab mode, the grab button of the active hand picks the grab behaviour of what the laser hits; a rotatable turns about world up with the controller's roll, a snappable lands on the laser hit.
    public class LaserModeTests : World
    {
        // bound as the XR Interaction Toolkit's default actions bind them: the grab to the grips, push and pull to the face buttons
        InputAction m_left = new InputAction("Grab left", InputActionType.Button, "<XRController>{LeftHand}/gripPressed");
        InputAction m_right = new InputAction("Grab right", InputActionType.Button, "<XRController>{RightHand}/gripPressed");

        // The host's controllers (`xr right grip 1`): a grab or release shows on the next frame.
        static void Press(string hand, string control, float value) => HostXr.SetControl(hand, control, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        static void Grab(string hand, float value)
        {
            Press(hand, "grip", value);
            PlayLoop.Frame();
        }

        static InputActionReference Reference(InputAction action)
        {
            var reference = ScriptableObject.CreateInstance<InputActionReference>();
            reference.Set(action);
            action.Enable();
            return reference;
        }

        // A laser grab mode on the right controller (its tracker copies the hand's pose) aimed at a grabbable 3 m ahead.
        VRLaserGrabMode Mode<T>(out Transform hand, out T rotatable, System.Action<GameObject> addModes = null) where T : AGrabbable
        {
            HostXr.Connect("Headset");
            var target = GameObject.CreatePrimitive(PrimitiveType.Cube);
            target.transform.position = new Vector3(0, 0, 3);
            target.SetActive(false);
            rotatable = target.AddComponent<T>();
            Set(rotatable, "m_targetToMove", target.transform);
            target.SetActive(true);

            hand = new GameObject("Right hand").transform;
            var controller = new GameObject("Controller");
            var tracker = controller.AddComponent<TransformControllerTracker>();
            Set(tracker, "m_rightTracker", hand);
            tracker.Handedness = InteractorHandedness.Right;
            var laserObject = new GameObject("Laser");
            laserObject.transform.SetParent(controller.transform, false);
            laserObject.SetActive(false);
            var laser = laserObject.AddComponent<LaserPointer>();
            Set(laser, "m_laser", laserObject.AddComponent<LineRenderer>());
            var hitPoint = new GameObject("Hit point");
            hitPoint.AddComponent<MeshRenderer>();
            Set(laser, "m_hitPoint", hitPoint);
            Set(laser, "m_hitPointClouds", false);
            laserObject.SetActive(true);

            var modeObject = new GameObject("Laser grab");
            modeObject.SetActive(false);
            var mode = modeObject.AddComponent<VRLaserGrabMode>();
            Set(mode, "m_menuController", modeObject.AddComponent<MenuController>());
            Set(mode, "m_laserPointer", laser);
            Set(mode, "m_activeController", tracker);
            Set(mode, "m_grabLeftInput", Reference(m_left));
            Set(mode, "m_grabRightInput", Reference(m_right));
            addModes?.Invoke(modeObject);
            modeObject.SetActive(true);
            return mode;
        }

        [Fact]
        public void GrabbingARotatableTurnsItWithTheControllerRollUntilRelease()
        {
            var mode = Mode(out var hand, out LaserRotatable rotatable);
            PlayLoop.EnterPlayMode();
            mode.EnableMode();
            mode.ResumeMode(InteractorHandedness.Right);
            PlayLoop.Frame();

            Grab("right", 1);
            Assert.True(rotatable.IsGrabbed);
            hand.rotation = Quaternion.Euler(0, 0, 20);
            PlayLoop.Frame();
            PlayLoop.Frame();
            // The roll's quaternion z (sin 10°) times 229.18 gives the turn about up.
            float expected = 229.18312f * Mathf.Sin(10 * Mathf.Deg2Rad);
            Assert.True(Quaternion.Angle(Quaternion.AngleAxis(expected, Vector3.up), rotatable.transform.rotation) < 0.01f);

            Grab("right", 0);
            Assert.False(rotatable.IsGrabbed);
        }

        [Fact]
        public void TheInactiveHandsButtonAndAPausedModeGrabNothing()
        {
            var mode = Mode(out _, out LaserRotatable rotatable);
            PlayLoop.EnterPlayMode();
            mode.EnableMode();
            mode.ResumeMode(InteractorHandedness.Right);
            PlayLoop.Frame();

            Grab("left", 1);
            Assert.False(rotatable.IsGrabbed);
            Grab("left", 0);

            mode.PauseMode();
            Grab("right", 1);
            Assert.False(rotatable.IsGrabbed);
        }

        // A snappable grabbed by the laser lets the laser through and lands, by the point the laser first hit, on what
        // the laser now hits, raised by its snap offset; released, it takes the laser again.
        [Fact]
        public void AGrabbedSnappableLandsOnTheLaserHitRaisedByItsOffset()
        {
            var mode = Mode(out var hand, out LaserSnappable snappable);
            Set(snappable, "m_ySnapOffset", 0.5f);
            var floor = GameObject.CreatePrimitive(PrimitiveType.Plane);
            floor.transform.position = new Vector3(0, -1, 0);
            PlayLoop.EnterPlayMode();
            mode.EnableMode();
            mode.ResumeMode(InteractorHandedness.Right);
            PlayLoop.Frame();

            Grab("right", 1);
            Assert.True(snappable.IsGrabbed);
            Assert.False(snappable.GetComponent<Collider>().enabled);
            hand.rotation = Quaternion.Euler(45, 0, 0);
            PlayLoop.Frame();
            PlayLoop.Frame();
            Assert.True(Vector3.Distance(new Vector3(0, -0.5f, 1.5f), snappable.transform.position) < 0.01f);

            Grab("right", 0);
            Assert.True(snappable.GetComponent<Collider>().enabled);
        }
    

        // The manipulate mode grabs a laser-manipulable where the laser hits it; the push button moves it away along
        // the ray at the pull speed, the pull button brings it back, and release hands the laser back its 10 m reach.
        [Fact]
        public void AManipulatedObjectIsPushedThenPulledAlongTheLaser()
        {
            InputAction push = new InputAction("Push right", InputActionType.Button, "<XRController>{RightHand}/primaryButton"),
                pull = new InputAction("Pull right", InputActionType.Button, "<XRController>{RightHand}/secondaryButton");
            ManipulateMode manipulate = null;
            var mode = Mode(out _, out LaserManipulable manipulable, modeObject =>
            {
                var manipulator = new GameObject("LaserManipulator").AddComponent<RalmeTor.Core.XdePositionBasedManipulator>();
                manipulator.device = new GameObject("Device").AddComponent<RalmeTor.Core.XdeTransform>();
                manipulate = modeObject.AddComponent<ManipulateMode>();
                Set(manipulate, "m_manipulator", manipulator);
                Set(manipulate, "m_dragLine", modeObject.AddComponent<LineRenderer>());
                Set(manipulate, "m_pushRightInput", Reference(push));
                Set(manipulate, "m_pullRightInput", Reference(pull));
                Set(manipulate, "m_pushLeftInput", Reference(new InputAction("Push left", InputActionType.Button)));
                Set(manipulate, "m_pullLeftInput", Reference(new InputAction("Pull left", InputActionType.Button)));
            });
            var laser = Object.FindAnyObjectByType<LaserPointer>(); // the mode's
            PlayLoop.EnterPlayMode();
            mode.EnableMode();
            mode.ResumeMode(InteractorHandedness.Right);
            PlayLoop.Frame();

            Grab("right", 1);
            PlayLoop.Frame();
            Assert.True(manipulate.IsGrabbing && manipulable.IsGrabbed);
            Assert.Equal(2.5f, laser.MaxLength, 3); // the cube's near face

            Press("right", "primaryButton", 1);
            for (int i = 0; i < 25; i++)
                PlayLoop.Frame();
            Press("right", "primaryButton", 0);
            Assert.Equal(3.5f, laser.MaxLength, 3); // 2 m/s for 0.5 s
            Assert.True(Vector3.Distance(new Vector3(0, 0, 4), manipulable.transform.position) < 1e-3f, manipulable.transform.position.ToString());

            Press("right", "secondaryButton", 1);
            for (int i = 0; i < 50; i++)
                PlayLoop.Frame();
            Assert.True(Vector3.Distance(new Vector3(0, 0, 2), manipulable.transform.position) < 1e-3f, manipulable.transform.position.ToString());

            Grab("right", 0);
            Assert.False(manipulable.IsGrabbed);
            Assert.Equal(10f, laser.MaxLength);
        }

        // From the host on the shipped rig, whose starting laser grab mode holds the manipulate mode: a manipulable turned
        // 30° away from the right controller and grabbed keeps its turn, and the pull button held past the controller stops
        // the laser at zero, the grabbed point at the controller, the cube's centre 0.577 m ahead of it.
        [Fact]
        public void AManipulatedObjectKeepsItsTurnAndIsPulledNoFurtherThanTheController()
        {
            string output = Host("--project", Project, "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "menu", "GameObject/3D Object/Cube",
                "set", "Cube/Transform.m_LocalPosition", "0,1,3", "set", "Cube/Transform.m_LocalRotation", "0,30,0", "select", "Cube",
                "menu", "Component/Scripts/Interact.Immersion/LaserManipulable", "set", "Cube/LaserManipulable.m_targetToMove", "Cube",
                "place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab", "xr", "connect", "Quest", "xr", "right", "pose", "0,1,0", "0,0,0",
                "play", "2", "xr", "right", "grip", "1", "play", "2", "xr", "right", "secondaryButton", "1", "play", "100", "inspect", "Cube", "Transform");
            Assert.Contains("| Rotation: (-0.00, 30.00, 0.00)", output);
            Assert.Contains("| Position: (-0.00, 1.00, 0.58)", output); // unstopped, 2 m/s for 2 s takes it behind the controller
        }
    }
}
