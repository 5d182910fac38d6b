/*
 * Sphere collider made from the mesh-collider base: on Awake it fills an unset mesh with a
 * generated UV sphere of the current radius. An assigned mesh is kept as it is. A later change to
 * radius does not rebuild anything. The static BuildMesh can also be called on its own to get such
 * a mesh.
 */
using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// A mesh collider whose mesh is a sphere of the given radius, built when the object wakes up
    /// unless a mesh is set.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Sphere")]
    public class XdeSphere : XdeMeshCollider
    {
        const int rings = 8, segments = 12;

        [Min(0), Tooltip("Radius (m)")]
        public float radius = 0.05f;

        void Awake()
        {
            // Only an empty mesh is replaced, so a mesh set in the editor wins over radius.
            if (mesh == null)
                mesh = BuildMesh(radius);
        }

        /// <summary>
        /// A UV sphere: poles plus rings x segments vertices, outward triangles.
        /// </summary>
        public static Mesh BuildMesh(float radius)
        {
            // Vertex 0 is the top pole. Rings r=1..7 sit at theta = pi*r/8 with 12 vertices each,
            // and the bottom pole follows, giving 1 + 7*12 + 1 = 86 vertices with bottom = 85.
            var vertices = new System.Collections.Generic.List<Vector3> { Vector3.up * radius };
            for (int r = 1; r < rings; r++)
            {
                float theta = Mathf.PI * r / rings;
                for (int s = 0; s < segments; s++)
                {
                    float phi = 2 * Mathf.PI * s / segments;
                    vertices.Add(radius * new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)));
                }
            }
            vertices.Add(Vector3.down * radius);
            int bottom = vertices.Count - 1;
            var triangles = new System.Collections.Generic.List<int>();
            for (int s = 0; s < segments; s++)
            {
                // Wraps the last segment back to the first: s=11 gives next=0, which closes the
                // seam.
                int next = (s + 1) % segments;
                triangles.AddRange(new[] { 0, 1 + next, 1 + s });
                for (int r = 0; r < rings - 2; r++)
                {
                    // a and b lie on one ring, c and d are the same two segments on the next ring
                    // down. The 6 bands between 7 rings give 12 triangles per segment here.
                    int a = 1 + r * segments + s, b = 1 + r * segments + next, c = a + segments, d = b + segments;
                    triangles.AddRange(new[] { a, b, d, a, d, c });
                }
                // The first index of the lowest ring, 1 + 6*12 = 73. In total each segment adds 1
                // + 12 + 1 = 14 triangles, so 168 triangles and 504 indices.
                int last = 1 + (rings - 2) * segments;
                triangles.AddRange(new[] { bottom, last + s, last + next });
            }
            var m = new Mesh { name = "sphere" };
            m.vertices = vertices.ToArray();
            m.triangles = triangles.ToArray();
            // Normals are derived from the triangles, so the winding order above decides which
            // side faces out.
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }
}
