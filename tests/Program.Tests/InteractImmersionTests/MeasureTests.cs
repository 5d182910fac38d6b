using Interact.Immersion.Modes;
using Interact.Immersion.Tools;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using Xunit;

namespace Program.Tests.InteractImmersionTests
{
    // On the shipped rig (its measure between two laser hits: XrJobTests): a press on nothing or under a millimetre from the first
    // point measures nothing; leaving the measure mode deletes the measures; a tracking measure shows the distance of its anchors in whole mm.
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

        // The shipped PhysicsManager (its ruler) and rig in its measure mode (its starting mode): the right controller's laser
        // points along +z and its trigger measures.
        static void Rig() => Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab",
            "set", "Modes/ModeController.m_startingMode", "Measure", "xr", "connect", "Quest");

        // Aims from this point, then presses and releases the measure button (the host's `xr right pose X,Y,Z 0,0,0`, `xr right trigger 1|0`).
        static void MeasureFrom(Vector3 position)
        {
            HostXr.SetPose("right", position, Quaternion.identity);
            PlayLoop.Frame();
            HostXr.SetControl("right", "trigger", "1");
            PlayLoop.Frame();
            HostXr.SetControl("right", "trigger", "0");
            PlayLoop.Frame();
        }

        [Fact]
        public void APressOnNothingOrASecondPointUnderAMillimetreTakesNoMeasure()
        {
            Walls();
            Rig();
            PlayLoop.EnterPlayMode();

            MeasureFrom(new Vector3(20, 0, 0)); // past the wall: no first point
            Assert.Null(GameObject.Find("Measure_0"));
            MeasureFrom(Vector3.zero);
            MeasureFrom(new Vector3(0.0005f, 0, 0));
            MeasureFrom(new Vector3(20, 0, 0));
            // only the live preview of the first point, which follows the laser
            var preview = Assert.Single(Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None), l => l.name == "Measure_0");
            Assert.Equal(new Vector3(20, 0, 10), preview.GetPosition(1));
        }

        [Fact]
        public void LeavingTheMeasureModeDeletesItsMeasures()
        {
            Walls();
            Rig();
            PlayLoop.EnterPlayMode();
            MeasureFrom(Vector3.zero);
            MeasureFrom(new Vector3(1, 0.25f, 0));
            Assert.NotNull(GameObject.Find("Measure_0"));

            // the laser grab mode's menu button, pressed by the right hand's pointer
            Object.FindAnyObjectByType<VRLaserGrabMode>(FindObjectsInactive.Include).Button.m_onHandedClick.Invoke(InteractorHandedness.Right);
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
