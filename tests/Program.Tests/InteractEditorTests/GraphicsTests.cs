// The INTERACT/Graphics menu (InteractEditor.UI.Menu) and the work behind its licence check (InteractEditor's ObjectEditor, MergeMesh, AssignMaterial, ResetTransform; the Assign Material window's test runs from the host, Start/EditorJobTests).
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using InteractEditor;
using InteractEditor.UI.Windows;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    public class GraphicsTests : World
    {
        // the hierarchy hook makes the server settings (and selects them) on a new project's first change: made first
        public GraphicsTests() => XdeEditor.Network.ServerSettings.GetServerSettings();

        static GameObject Cube(string name, Vector3 position)
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = name;
            cube.transform.position = position;
            return cube;
        }

        [Fact]
        public void GroupPartsReparentsOnlyTheTopMostSelectedObjects()
        {
            var a = Cube("A", new Vector3(1, 0, 0));
            var b = Cube("B", Vector3.zero);
            b.transform.SetParent(a.transform);
            var c = Cube("C", Vector3.zero);
            EditorHost.Tick();
            Selection.objects = new UnityEngine.Object[] { a, b, c };

            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Graphics/Group Parts #g"));
            var group = GameObject.Find("A_Grouped");
            Assert.Equal(new Vector3(1, 0, 0), group.transform.position);
            Assert.Equal(new[] { a.transform, c.transform }, Enumerable.Range(0, group.transform.childCount).Select(group.transform.GetChild));
            Assert.Same(a.transform, b.transform.parent);
        }

        [Fact]
        public void MergeMeshesWindowMergesTheSelectedMeshesIntoOne()
        {
            var a = Cube("A", Vector3.zero);
            var b = Cube("B", new Vector3(3, 0, 0));
            EditorHost.Tick();
            Selection.objects = new UnityEngine.Object[] { a, b };
            EditorHost.PressButton("Merge");
            EditorHost.OpenWindow(typeof(MergeMeshWindow));
            var merged = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Single();
            Assert.Equal("A_Merged", merged.name);
            Assert.Equal(2 * 24, merged.GetComponentsInChildren<MeshFilter>().Single().sharedMesh.vertexCount);
        }

        [Fact]
        public void MergeByColourKeepsOneMeshPerColour()
        {
            var red = new Material(Shader.Find("Standard")) { name = "Red", color = Color.red };
            var blue = new Material(Shader.Find("Standard")) { name = "Blue", color = Color.blue };
            Cube("A", Vector3.zero).GetComponent<MeshRenderer>().sharedMaterial = red;
            Cube("B", new Vector3(2, 0, 0)).GetComponent<MeshRenderer>().sharedMaterial = red;
            Cube("C", new Vector3(4, 0, 0)).GetComponent<MeshRenderer>().sharedMaterial = blue;
            EditorHost.Tick();
            Selection.objects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
            EditorHost.PressButton("Merge by color");
            EditorHost.PressButton("Merge");
            EditorHost.OpenWindow(typeof(MergeMeshWindow));

            var merged = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Single().transform;
            Assert.Equal(2 * 24, merged.Find("Red").GetComponent<MeshFilter>().sharedMesh.vertexCount);
            Assert.Same(blue, merged.Find("Blue").GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Equal(24, merged.Find("Blue").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }

        [Fact]
        public void MergeWarnsThatPhysicalizedMeshesLoseTheirJoints()
        {
            var a = Cube("A", Vector3.zero);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(a, Interact.JointTypes.HINGE);
            EditorHost.Tick();
            Selection.objects = new UnityEngine.Object[] { a, Cube("B", Vector3.right) };
            EditorHost.PressButton("Merge");
            string printed = Output(() => EditorHost.OpenWindow(typeof(MergeMeshWindow)));
            Assert.Contains("[Dialog] Physicalized Mesh: Selection contains one or more physicalized meshes. This will break existing joints.", printed);
        }

        [Fact]
        public void ExternalCameraMenuRefusesWithoutALicence()
        {
            string printed = Output(() => EditorHost.ExecuteMenuItem("INTERACT/Graphics/Create External Camera"));
            Assert.Contains("No license found", printed);
            Assert.Null(GameObject.Find("ExternalCamera"));
        }

        [Fact]
        public void ResetTransformBakesTheScaleIntoTheMeshAndItsColliders()
        {
            var cube = Cube("Box", new Vector3(1, 0, 0));
            cube.transform.localScale = new Vector3(2, 3, 4);
            ResetTransform.ResetTransformTo(cube.transform);
            Assert.Equal(Vector3.one, cube.transform.localScale);
            var mesh = cube.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(new Vector3(2, 3, 4), mesh.bounds.size);
            Assert.Same(mesh, cube.GetComponent<MeshCollider>().sharedMesh);
            Assert.Null(cube.GetComponent<BoxCollider>());
        }

        // Two negative scale axes turn the box without mirroring it: its baked faces still face outward.
        [Fact]
        public void ResetTransformOfABoxTurnedByTwoNegativeScalesKeepsItsFacesOutward()
        {
            var cube = Cube("Box", Vector3.zero);
            cube.transform.localScale = new Vector3(-2, -3, 4);
            ResetTransform.ResetTransformTo(cube.transform);
            var mesh = cube.GetComponent<MeshFilter>().sharedMesh;
            Assert.All(Enumerable.Range(0, mesh.vertexCount), i => Assert.True(Vector3.Dot(mesh.normals[i], mesh.vertices[i]) > 0));
        }

        // The scene view of the stand-in looks along +z; a mouse position (x, y) casts its ray at world (x, y).
        [Fact]
        public void MoveOriginPutsThePivotOnTheCornerOfTheClickedTriangleAndLeavesTheMeshInPlace()
        {
            var cube = Cube("Box", Vector3.zero);
            UnityEngine.Object.DestroyImmediate(cube.GetComponent<BoxCollider>());
            cube.AddComponent<MeshCollider>().sharedMesh = cube.GetComponent<MeshFilter>().sharedMesh;
            EditorHost.Tick();
            Selection.activeGameObject = cube;
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Graphics/Move Origin"));

            SceneViewInput.Send(new Event { type = EventType.KeyDown, keyCode = KeyCode.T, modifiers = EventModifiers.Shift }); // pick triangles
            SceneViewInput.Send(new Event { type = EventType.MouseMove, mousePosition = new Vector2(0.45f, 0.45f) });
            SceneViewInput.Send(new Event { type = EventType.MouseDown, mousePosition = new Vector2(0.45f, 0.45f) });

            Assert.True(Vector3.Distance(new Vector3(0.5f, 0.5f, -0.5f), cube.transform.position) < 1e-4f, cube.transform.position.ToString("F4"));
            var bounds = cube.GetComponent<MeshFilter>().sharedMesh.bounds;
            Assert.True(Vector3.Distance(Vector3.zero, cube.transform.TransformPoint(bounds.center)) < 1e-4f);
            Assert.Contains("Move Pivot", EditorHost.UndoSteps);
        }

        // The same scene pick from a joint's "Pick Axis" inspector button (the hook ShapeDetectionInteractionTool registers at load).
        [Fact]
        public void PickAxisSetsTheHingeCentreAndAxisFromTheClickedTriangle()
        {
            var cube = Cube("Lid", Vector3.zero);
            UnityEngine.Object.DestroyImmediate(cube.GetComponent<BoxCollider>());
            cube.AddComponent<MeshCollider>().sharedMesh = cube.GetComponent<MeshFilter>().sharedMesh;
            var hinge = cube.AddComponent<RalmeTor.Core.XdeHingeJoint>();
            EditorHost.RunInitializeOnLoad(typeof(InteractEditor.CustomTools.ShapeDetectionInteractionTool).Assembly);
            EditorHost.PressButton("Pick Axis");
            EditorHost.DrawInspector(hinge);

            SceneViewInput.Send(new Event { type = EventType.KeyDown, keyCode = KeyCode.T, modifiers = EventModifiers.Shift });
            SceneViewInput.Send(new Event { type = EventType.MouseMove, mousePosition = new Vector2(0.45f, 0.45f) });
            SceneViewInput.Send(new Event { type = EventType.MouseDown, mousePosition = new Vector2(0.45f, 0.45f) });

            Assert.Same(cube.transform, hinge.configurationTransform);
            Assert.Equal(new Vector3(0.5f, 0.5f, -0.5f), hinge.center);
            Assert.Equal(1f, Mathf.Abs(hinge.axis.z), 4);
            Assert.Contains("Change joint axis", EditorHost.UndoSteps);
        }
    }
}
