using Interact.Immersion.Interaction;
using Interact.Immersion.Modes;
using Interact.Immersion.Tools;
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using static Program.Tests.P006.DesktopDragTests;

namespace Program.Tests.P006
{
    // J4: the measure button, pressed on two points the controller's laser hits, leaves a measure in mm with its X, Y and Z parts on the manager's ruler;
    // leaving the measure mode deletes the measures; a tracking measure shows the distance of its anchors in whole mm.
    public class MeasureTests : World
    {
        // A wall whose face is at z = 1.5 and a box in front of it whose face is at z = 0.7 (x 0.5 to 1.5).
        static void Walls()
        {
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
            wall.position = new Vector3(0, 0, 2);
            wall.localScale = new Vector3(10, 10, 1);
            GameObject.CreatePrimitive(PrimitiveType.Cube).transform.position = new Vector3(1, 0, 1.2f);
        }

        // The manager's ruler (a placeholder gizmo), and a controller carrying the measurement interactor and its laser, pointing along +z;
        // its measure button is the right trigger (the shipped XR controller actions, enabled by an input action manager as on the rig).
        static MeasurementInteractor Controller(int port)
        {
            var manager = Manager(port).GetComponent<InteractPhysicsManager>();
            var ruler = manager.gameObject.AddComponent<Ruler>();
            Set(ruler, "m_transformGizmoPrefab", new GameObject("Gizmo"));
            Set(manager, "m_ruler", ruler);
            var hand = new GameObject("Right controller");
            hand.SetActive(false);
            var laser = new GameObject("Laser").AddComponent<LaserPointer>();
            laser.transform.SetParent(hand.transform, false);
            Set(laser, "m_laser", laser.gameObject.AddComponent<LineRenderer>());
            var hitPoint = new GameObject("Hit point");
            hitPoint.AddComponent<MeshRenderer>();
            Set(laser, "m_hitPoint", hitPoint);
            var interactor = hand.AddComponent<MeasurementInteractor>();
            Set(interactor, "m_laserPointer", laser);
            const string actions = "Assets/INTERACT/00_CORE/Content/Input/XRControllers.inputactions";
            Host("select", "Right controller", "menu", "Component/Scripts/UnityEngine.XR.Interaction.Toolkit.Inputs/InputActionManager",
                "set", "Right controller/InputActionManager.m_ActionAssets.Array.size", "1", "set", "Right controller/InputActionManager.m_ActionAssets.Array.data[0]", actions,
                "set", "Right controller/MeasurementInteractor.m_measureInput.m_InputSourceMode", "InputActionReference",
                "set", "Right controller/MeasurementInteractor.m_measureInput.m_InputActionReferencePerformed", actions + "/Right/Trigger Pressed");
            HostXr.Connect("Headset");
            return interactor;
        }

        // Aims from this point, then presses and releases the measure button (the host's `xr right trigger 1|0`).
        static void MeasureFrom(MeasurementInteractor controller, Vector3 position)
        {
            controller.transform.position = position;
            PlayLoop.Frame();
            HostXr.SetControl("right", "trigger", "1");
            PlayLoop.Frame();
            HostXr.SetControl("right", "trigger", "0");
            PlayLoop.Frame();
        }

        static string Text(string path) => GameObject.Find("Measure_0").transform.Find(path).GetComponent<TextMesh>().text;

        [Fact]
        public void TwoPressesOnHitPointsLeaveAMeasureInMillimetresWithItsAxes()
        {
            using var server = PhysicsServer.Server.Start(6060, "xsm");
            Walls();
            var controller = Controller(6060);
            PlayLoop.EnterPlayMode();
            controller.gameObject.SetActive(true);

            MeasureFrom(controller, Vector3.zero);
            MeasureFrom(controller, new Vector3(1, 0.25f, 0));
            Assert.Single(Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None), l => l.name == "Measure_0");
            Assert.Equal("1305 mm", Text("Value/AbsoluteValue"));
            Assert.Equal("X = 1000 mm", Text("Value/DecomposedValue/X"));
            Assert.Equal("Y = 250 mm", Text("Value/DecomposedValue/Y"));
            Assert.Equal("Z = -800 mm", Text("Value/DecomposedValue/Z"));
            Assert.True(Vector3.Distance(new Vector3(1, 0.25f, 0.7f), GameObject.Find("Measure_0").GetComponent<LineRenderer>().GetPosition(1)) < 1e-5f);
        }

        [Fact]
        public void APressOnNothingOrASecondPointUnderAMillimetreTakesNoMeasure()
        {
            using var server = PhysicsServer.Server.Start(6061, "xsm");
            Walls();
            var controller = Controller(6061);
            PlayLoop.EnterPlayMode();
            controller.gameObject.SetActive(true);

            MeasureFrom(controller, new Vector3(20, 0, 0)); // past the wall: no first point
            Assert.Null(GameObject.Find("Measure_0"));
            MeasureFrom(controller, Vector3.zero);
            MeasureFrom(controller, new Vector3(0.0005f, 0, 0));
            MeasureFrom(controller, new Vector3(20, 0, 0));
            // only the live preview of the first point, which follows the laser
            var preview = Assert.Single(Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None), l => l.name == "Measure_0");
            Assert.Equal(new Vector3(20, 0, 10), preview.GetPosition(1));
        }

        [Fact]
        public void LeavingTheMeasureModeDeletesItsMeasures()
        {
            using var server = PhysicsServer.Server.Start(6066, "xsm");
            Walls();
            var controller = Controller(6066);
            var modeObject = new GameObject("Measure");
            modeObject.SetActive(false);
            var mode = modeObject.AddComponent<MeasureMode>();
            PlayLoop.EnterPlayMode();
            mode.EnableMode();
            controller.gameObject.SetActive(true);
            MeasureFrom(controller, Vector3.zero);
            MeasureFrom(controller, new Vector3(1, 0.25f, 0));
            Assert.NotNull(GameObject.Find("Measure_0"));

            controller.gameObject.SetActive(false);
            mode.DisableMode();
            PlayLoop.Frame();
            Assert.Null(GameObject.Find("Measure_0"));
        }

        [Fact]
        public void ATrackingMeasureShowsItsAnchorsDistanceInWholeMillimetresAndTellsWhenItChanges()
        {
            var start = new GameObject("Start");
            var end = new GameObject("End");
            end.transform.position = new Vector3(0.2347f, 0, 0);
            var measure = new GameObject("Gap").AddComponent<TrackingMeasure>();
            measure.m_name = "Gap";
            measure.m_onLengthChanged = new UnityEngine.Events.UnityEvent();
            int changes = 0;
            measure.m_onLengthChanged.AddListener(() => changes++);
            measure.StartAnchor = start;
            measure.EndAnchor = end;
            measure.StartObject = start;
            measure.EndObject = end;
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            Assert.Equal("Gap: 234 mm", measure.m_textMesh.text);
            Assert.Equal(0, changes);

            end.transform.position = new Vector3(0.5f, 0.1f, 0);
            PlayLoop.Frame();
            Assert.Equal(1, changes);
            Assert.Equal("Gap: 509 mm", measure.m_textMesh.text);
            var line = measure.GetComponent<LineRenderer>();
            Assert.Equal(end.transform.position, line.GetPosition(1));
        }
    }
}
