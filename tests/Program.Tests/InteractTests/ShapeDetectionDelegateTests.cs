using Interact.Geometry;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractTests
{
    // Shape detection of a mesh, as the editor's pick tools compute it through the shape detection manager.
    public class ShapeDetectionDelegateTests : World
    {
        // A cube's triangles with a second submesh of points (markers an imported model may carry): the
        // triangles are still detected, six planar faces.
        [Fact]
        public void APointsSubmeshLeavesTheTrianglesDetected()
        {
            Mesh cube = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
            var mesh = new Mesh { vertices = cube.vertices, triangles = cube.triangles };
            mesh.subMeshCount = 2;
            mesh.SetIndices(new[] { 0, 1 }, MeshTopology.Points, 1);
            var manager = new GameObject("Shapes").AddComponent<ShapeDetectionManager>();

            manager.ComputeForMesh(mesh, 5, 0.01f);

            Assert.Equal(6, manager.GetFaces(mesh).Count);
        }
    }
}
