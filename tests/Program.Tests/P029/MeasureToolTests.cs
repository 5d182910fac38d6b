// G1: the scene-view protractor of 029, driven by clicks in the scene view. The scene view of
// the stand-in looks along +z; a mouse position (x, y) casts its ray at world (x, y).
using System.Collections;
using System.Linq;
using System.Reflection;
using Interact.Geometry;
using Interact.Simulation;
using ProtractorTool = InteractEditor.CustomTools.ProtractorTool;
using UnityEditor.EditorTools;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.P029
{
    public class MeasureToolTests : World
    {
        public MeasureToolTests()
        {
            var manager = new GameObject("INTERACT").AddComponent<InteractPhysicsManager>();
            typeof(InteractPhysicsManager).GetField("m_shapeDetectionManager", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(manager, manager.GetComponent<ShapeDetectionManager>());
        }

        static GameObject Part(PrimitiveType type)
        {
            var part = GameObject.CreatePrimitive(type);
            Object.DestroyImmediate(part.GetComponent<Collider>());
            part.AddComponent<MeshCollider>().sharedMesh = part.GetComponent<MeshFilter>().sharedMesh;
            return part;
        }

        static void Click(float x, float y)
        {
            SceneViewInput.Send(new Event { type = EventType.MouseMove, mousePosition = new Vector2(x, y) });
            SceneViewInput.Send(new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) });
            SceneViewInput.Send(new Event { type = EventType.MouseUp, mousePosition = new Vector2(x, y) });
        }

        // the tool the scene view runs (the stand-in's ToolManager keeps it internal)
        static object ActiveTool() =>
            typeof(ToolManager).GetProperty("activeTool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        [Fact]
        public void ProtractorMeasuresTheRightAngleBetweenTwoEdgesOfAFace()
        {
            Part(PrimitiveType.Cube);
            // the view brought close, so that an edge lies farther from the corners on screen than the snapping threshold
            UnityEditor.EditorWindow.GetWindow<UnityEditor.SceneView>().LookAt(Vector3.zero, Quaternion.identity, 0.1f);
            ToolManager.SetActiveTool<ProtractorTool>();
            Click(0.499f, 0.1f); // the right edge of the face towards the view
            Click(0.1f, 0.499f); // its top edge

            var measures = (IList)Field(Field(ActiveTool(), "m_protractor"), "m_measures");
            object measure = Assert.Single(measures.Cast<object>());
            Assert.Equal(90f, Vector3.Angle((Vector3)measure.GetType().GetField("firstDir").GetValue(measure), (Vector3)measure.GetType().GetField("secondDir").GetValue(measure)), 2);
        }
    }
}
