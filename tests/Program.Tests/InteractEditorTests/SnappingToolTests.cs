using InteractEditor.CustomTools;
using UnityEditor.EditorTools;
using UnityEditor.Host;
using UnityEngine;
using Xunit;
using Editor = UnityEditor;

namespace Program.Tests.InteractEditorTests
{
    // The Snapping tool moves the selection so that its clicked face meets a clicked face of another object. The scene
    // view of the stand-in looks along +z; a mouse position (x, y) casts its ray at world (x, y).
    public class SnappingToolTests : World
    {
        static GameObject Part(string name, Vector3 position)
        {
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = name;
            part.transform.position = position;
            Object.DestroyImmediate(part.GetComponent<BoxCollider>());
            part.AddComponent<MeshCollider>().sharedMesh = part.GetComponent<MeshFilter>().sharedMesh;
            return part;
        }

        static void Mouse(EventType type, float x, float y) =>
            SceneViewInput.Send(new Event { type = type, mousePosition = new Vector2(x, y) });

        public SnappingToolTests()
        {
            XdeEditor.Network.ServerSettings.GetServerSettings(); // the hierarchy hook makes (and selects) them on a new project's first change
            Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab");
        }

        [Fact]
        public void TwoClicksSnapTheSelectedCubesFrontFaceOntoTheOtherCubesFrontFace()
        {
            var fixture = Part("Fixture", Vector3.zero);
            var part = Part("Part", new Vector3(3, 0, 0));
            Editor.Selection.activeGameObject = part;
            Assert.Null(SceneViewInput.ChooseTool("Snapping"));

            Mouse(EventType.MouseMove, 3, 0); // the selection's face towards the view (z = -0.5)
            Mouse(EventType.MouseUp, 3, 0);
            Mouse(EventType.MouseMove, 0, 0.2f); // the fixture's face towards the view
            Mouse(EventType.MouseUp, 0, 0.2f);

            // turned about to face the fixture, and moved so the two faces' centres meet at (0, 0, -0.5)
            Assert.True(Vector3.Distance(new Vector3(0, 0, -1), part.transform.position) < 1e-4f, part.transform.position.ToString("F4"));
            Assert.True(Vector3.Distance(Vector3.back, part.transform.forward) < 1e-4f, part.transform.forward.ToString("F4"));
            Assert.Equal(Vector3.zero, fixture.transform.position);
            Assert.Contains("Snapped Object", EditorHost.UndoSteps);
            Assert.NotEqual(typeof(SnappingToolEditor), ToolManager.activeToolType);
        }

        [Fact]
        public void TheInvertKeyKeepsTheFaceTurnedTheSameWaySoThePartLandsInsideTheFixture()
        {
            var part = Part("Part", new Vector3(3, 0, 0));
            Part("Fixture", Vector3.zero);
            Editor.Selection.activeGameObject = part;
            Assert.Null(SceneViewInput.ChooseTool("Snapping"));

            Mouse(EventType.MouseMove, 3, 0);
            Mouse(EventType.MouseUp, 3, 0);
            SceneViewInput.Send(new Event { type = EventType.KeyDown, keyCode = KeyCode.I, mousePosition = new Vector2(3, 0) });
            Mouse(EventType.MouseMove, 0, 0.2f);
            Mouse(EventType.MouseUp, 0, 0.2f);

            Assert.True(Vector3.Distance(Vector3.zero, part.transform.position) < 1e-4f, part.transform.position.ToString("F4"));
            Assert.True(Vector3.Distance(Vector3.forward, part.transform.forward) < 1e-4f, part.transform.forward.ToString("F4"));
        }

        [Fact]
        public void AReleaseThatEndsADragPicksNoFaceAndNothingMoves()
        {
            var part = Part("Part", new Vector3(3, 0, 0));
            Part("Fixture", Vector3.zero);
            Editor.Selection.activeGameObject = part;
            Assert.Null(SceneViewInput.ChooseTool("Snapping"));

            Mouse(EventType.MouseMove, 3, 0);
            Mouse(EventType.MouseDrag, 3, 0.1f); // orbiting the view
            Mouse(EventType.MouseUp, 3, 0.1f);
            Mouse(EventType.MouseMove, 0, 0.2f);
            Mouse(EventType.MouseUp, 0, 0.2f);

            Assert.Equal(new Vector3(3, 0, 0), part.transform.position);
            Assert.Equal(typeof(SnappingToolEditor), ToolManager.activeToolType);
            ToolManager.RestorePreviousTool();
        }
    }
}
