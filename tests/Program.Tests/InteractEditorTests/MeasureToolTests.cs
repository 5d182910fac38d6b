// The scene-view measure tools of InteractEditor.CustomTools (from the overlay or the Tools overlay), driven by clicks in the scene view. The scene view of
// the stand-in looks along +z; a mouse position (x, y) casts its ray at world (x, y). The ruler's test runs from the host (Start/EditorJobTests).
using System.Linq;
using RalmeTor.Core;
using UnityEditor.EditorTools;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    public class MeasureToolTests : World
    {
        public MeasureToolTests() => Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab");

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

        // The measure tools' toolbar overlay (shown by default): its Protractor toggle turns the protractor on.
        [Fact]
        public void ProtractorMeasuresTheRightAngleBetweenTwoEdgesOfAFace()
        {
            Part(PrimitiveType.Cube);
            // the view brought close, so that an edge lies farther from the corners on screen than the snapping threshold
            SceneViewInput.Open().LookAt(Vector3.zero, Quaternion.identity, 0.1f);
            Assert.Null(SceneViewInput.Overlay("INTERACT/Toolbar", "Protractor", out _, out var toggles));
            Assert.Contains("Protractor: on", toggles);
            Click(0.499f, 0.1f); // the right edge of the face towards the view
            Click(0.1f, 0.499f); // its top edge

            Assert.Contains("90.0°", SceneViewInput.Repaint());
        }

        // a cable of 5 nodes along x (at height y), 1 apart, drawn by its mesh renderer
        static XdeCircularBeam Cable(float y = 0)
        {
            var cable = new GameObject("Cable", typeof(MeshFilter), typeof(XdeCircularBeam));
            cable.AddComponent<XdeBeamMeshRenderer>();
            var beam = cable.GetComponent<XdeCircularBeam>();
            beam.configurationType = xde_types.core.beam_configuration.Straight;
            beam.UpdateNodes(Enumerable.Range(0, 5).Select(i => new xde.unity.math.Displacement(new Vector3(i, y, 0), Quaternion.identity)).ToArray());
            return beam;
        }

        [Fact]
        public void PickNodeGivesTheClickedCableAndNodeAndListsTheAttachOnIt()
        {
            var beam = Cable();
            var attach = new GameObject("Grip").AddComponent<XdeCircularBeamAttach>();
            XdeCircularBeam picked = null;
            int node = -1;
            InteractEditor.CustomTools.PickNode.Activate(attach, null, c => picked = c, n => node = n);

            SceneViewInput.Send(new Event { type = EventType.MouseMove, mousePosition = new Vector2(2.9f, 0.05f) });
            SceneViewInput.Send(new Event { type = EventType.MouseDown, mousePosition = new Vector2(2.9f, 0.05f) });
            Assert.Same(beam, picked);
            Assert.Equal(3, node);
            Assert.Same(attach, beam.attachPoints.Single());
        }

        // The attach point's inspector picks another cable; an edit undone afterwards leaves the attach on that cable only.
        [Fact]
        public void AnUndoAfterTheInspectorPickedAnotherCableLeavesTheAttachOnThatCableOnly()
        {
            var first = Cable();
            var second = Cable(2);
            var attach = new GameObject("Grip").AddComponent<XdeCircularBeamAttach>();
            first.attachPoints = new[] { attach };
            EditorHost.DrawInspector(attach);
            EditorHost.PressButton("Pick cable node");
            EditorHost.DrawInspector(attach);
            SceneViewInput.Send(new Event { type = EventType.MouseMove, mousePosition = new Vector2(2.9f, 2.05f) });
            SceneViewInput.Send(new Event { type = EventType.MouseDown, mousePosition = new Vector2(2.9f, 2.05f) });
            Assert.Same(attach, second.attachPoints.Single());

            EditorHost.SetSerializedField(first.transform, "m_LocalPosition", "0,0,1");
            UnityEditor.Undo.PerformUndo();
            Assert.Empty(first.attachPoints);
            Assert.Same(attach, second.attachPoints.Single());
        }

        [Fact]
        public void InspectCableToolPicksTheCableNodeNearestTheMouse()
        {
            UnityEditor.Selection.activeGameObject = Cable().gameObject;
            ToolManager.SetActiveTool<InteractEditor.CustomTools.InspectToolEditor>();

            SceneViewInput.Send(new Event { type = EventType.MouseMove, mousePosition = new Vector2(2.9f, 0.5f) });
            Assert.Equal(3, Resources.FindObjectsOfTypeAll<InteractEditor.CustomTools.InspectToolEditor>().Single().selectedNodeIndex); // the tool the scene view runs
        }

        [Fact]
        public void CaliperPinsTheCylinderClickedOnItsSide()
        {
            Part(PrimitiveType.Cylinder);
            UnityEditor.EditorWindow.GetWindow<UnityEditor.SceneView>().LookAt(Vector3.zero, Quaternion.identity, 0.1f);
            Assert.Null(SceneViewInput.ChooseTool("Caliper"));
            Click(0f, 0f); // the middle of its side, facing the view

            Assert.Contains("ø 1000.00 mm", SceneViewInput.Repaint());
        }
    }
}
