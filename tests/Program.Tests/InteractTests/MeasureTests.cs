using System.Linq;
using Interact.Geometry;
using Interact.Server;
using Interact.Tools;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.InteractTests
{
    // The desktop ruler measures between points snapped to a real mesh and labels the distance.
    public class MeasureTests : World
    {
        static RulerTool Ruler(out Camera camera)
        {
            Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab");
            var manager = GameObject.Find("PhysicsManager");
            manager.GetComponent<StartServers>().enabled = false;
            manager.GetComponent<XdeScene>().autoConnect = false;

            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Object.DestroyImmediate(part.GetComponent<BoxCollider>());
            part.AddComponent<MeshCollider>().sharedMesh = part.GetComponent<MeshFilter>().sharedMesh;

            camera = new GameObject("Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 0, -5);
            var tool = camera.gameObject.AddComponent<DesktopMeasureTool>();
            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            return tool.GetComponent<RulerTool>();
        }

        static UniversalRaycastHit? Click(RulerTool ruler, Camera camera, Vector3 near)
        {
            Assert.True(UniversalRaycast.Raycast(camera.ScreenPointToRay(camera.WorldToScreenPoint(near)), out UniversalRaycastHit hit));
            ruler.OnUpdatePreview(hit);
            ruler.OnMeasure(hit);
            return hit;
        }

        // The host's mouse: onto the point, then a left click; the desktop measure tool hands the tool (the protractor) the hit.
        static void ClickOn(Camera camera, Vector3 near)
        {
            InputState.SetMousePosition(camera.WorldToScreenPoint(near));
            PlayLoop.Frame();
            InputState.SetMouseButton(0, true);
            PlayLoop.Frame();
            InputState.SetMouseButton(0, false);
            PlayLoop.Frame();
        }

        static string[] Labels() =>
            Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None).Select(t => t.text).ToArray();

        [Fact]
        public void TwoClicksNearCornersMeasureTheSnappedEdgeLength()
        {
            var ruler = Ruler(out var camera);
            Click(ruler, camera, new Vector3(0.48f, 0.48f, -0.5f));
            Click(ruler, camera, new Vector3(-0.48f, 0.48f, -0.5f));
            Assert.Equal(new[] { "1000 mm" }, Labels());
        }

        [Fact]
        public void ASecondClickOnTheSameSnapMakesNoMeasureAndCancelDropsAStartedOne()
        {
            var ruler = Ruler(out var camera);
            Click(ruler, camera, new Vector3(0.48f, 0.48f, -0.5f));
            Click(ruler, camera, new Vector3(0.49f, 0.49f, -0.5f));
            Assert.Empty(Labels());

            Click(ruler, camera, new Vector3(0.48f, 0.48f, -0.5f));
            ruler.OnCancelCurrentMeasure();
            Click(ruler, camera, new Vector3(-0.48f, -0.48f, -0.5f));
            Assert.Empty(Labels());
        }

        // The protractor picks two edges meeting at a corner, then a third click sets the arc: the label gives the
        // angle at their intersection (the cube turned by 45 degrees shows two faces: a top edge and the front edge).
        // Escape (Cancel) drops a started measure.
        [Fact]
        public void TwoEdgesMeetingAtACornerGiveTheirAngle()
        {
            Ruler(out var camera);
            Object.FindAnyObjectByType<MeshCollider>().transform.rotation = Quaternion.Euler(0, 45, 0);
            ClickOn(camera, new Vector3(-0.354f, 0.49f, -0.354f));
            Assert.NotNull(GameObject.Find("Highlight"));
            InputState.SetKey(KeyCode.Escape, true);
            PlayLoop.Frame();
            InputState.SetKey(KeyCode.Escape, false);
            PlayLoop.Frame();
            Assert.Null(GameObject.Find("Highlight"));
            foreach (var near in new[] { new Vector3(-0.354f, 0.49f, -0.354f), new Vector3(0.004f, 0f, -0.703f), new Vector3(0.2f, 0.3f, -0.507f) })
                ClickOn(camera, near);
            Assert.Equal(new[] { "90\u00b0" }, Labels());
        }

        // The protractor's two edges on two parts: the top edge of the cube and the upper right edge of a cube beside
        // it, turned by 45 degrees about the view's axis, meet at 135 degrees; the third click, inside that angle near the
        // first edge, gives it (not the outer 225 degrees).
        [Fact]
        public void EdgesOfTwoPartsGiveTheAngleOnTheSideClicked()
        {
            Ruler(out var camera);
            var second = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Object.DestroyImmediate(second.GetComponent<BoxCollider>());
            second.AddComponent<MeshCollider>().sharedMesh = second.GetComponent<MeshFilter>().sharedMesh;
            second.transform.SetPositionAndRotation(new Vector3(2.5f, 0, 0), Quaternion.Euler(0, 0, 45));
            foreach (var near in new[] { new Vector3(0, 0.49f, -0.5f), new Vector3(2.847f, 0.347f, -0.5f), new Vector3(0.3f, 0.4f, -0.5f) })
                ClickOn(camera, near);
            Assert.Equal(new[] { "135\u00b0" }, Labels());
        }

        // A click on a face (no edge under it) while the protractor waits for its second edge is ignored.
        [Fact]
        public void AFaceClickWhileChoosingTheSecondEdgeIsIgnored()
        {
            Ruler(out var camera);
            Object.FindAnyObjectByType<MeshCollider>().transform.rotation = Quaternion.Euler(0, 45, 0);
            foreach (var near in new[] { new Vector3(-0.354f, 0.49f, -0.354f), new Vector3(0.2f, 0f, -0.507f),
                         new Vector3(0.004f, 0f, -0.703f), new Vector3(0.2f, 0.3f, -0.507f) })
                ClickOn(camera, near);
            Assert.Equal(new[] { "90\u00b0" }, Labels());
        }
    }
}
