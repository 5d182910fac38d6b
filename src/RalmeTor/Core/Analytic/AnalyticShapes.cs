/*
 * Builds meshes for simple shapes from the dimensions set in the inspector. Each shape overrides
 * Build to append vertices and triangle indices to two shared lists. Boxes use AddBox, and round
 * shapes pass an Arc or a hand-made profile to Revolve. ComputeMesh then turns the lists into a
 * new Mesh and assigns it. Hollow shapes call the helpers more than once on the same lists; each
 * helper numbers its new vertices from the current list count, so the pieces never collide.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Analytic
{
    /// <summary>
    /// A shape given by its dimensions: ComputeMesh builds its mesh and gives it to the object's
    /// mesh filter (and mesh collider, if any). Round shapes are made by revolving a profile about
    /// the local y axis.
    /// </summary>
    public abstract class AnalyticShape : MonoBehaviour
    {
        [Min(3), Tooltip("Number of segments around round shapes")]
        public int segments = 24;

        protected abstract void Build(List<Vector3> vertices, List<int> triangles);

        public void ComputeMesh()
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            Build(vertices, triangles);
            var mesh = new Mesh { name = GetType().Name };
            // Vertices are assigned before triangles because Unity rejects triangle indices that
            // point past the current vertex array.
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            // Normals are derived from triangle winding, so the order chosen in AddQuad and
            // Revolve decides which side of each face is lit.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            // A missing MeshFilter is added here, but a collider is only updated when an
            // XdeMeshCollider is already present; none is ever created.
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
                filter = gameObject.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;
            XdeMeshCollider collider = GetComponent<XdeMeshCollider>();
            if (collider != null)
                collider.mesh = mesh;
        }

        /// <summary>
        /// A quad facing the normal n.
        /// </summary>
        protected static void AddQuad(List<Vector3> v, List<int> t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 n)
        {
            int i = v.Count;
            v.Add(p0); v.Add(p1); v.Add(p2); v.Add(p3);
            // The four points must go round the quad's edge in order. If cross(p1 - p0, p2 - p0)
            // already points along n, the triangles keep that order. Otherwise each triangle is
            // listed backwards, which flips its cross product, so both triangles end up facing the
            // side of n.
            if (Vector3.Dot(Vector3.Cross(p1 - p0, p2 - p0), n) >= 0)
                t.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            else
                t.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
        }

        /// <summary>
        /// A box of the given size; inward makes its faces look inside (the hole of a hollow box).
        /// </summary>
        protected static void AddBox(List<Vector3> v, List<int> t, Vector3 size, bool inward)
        {
            // Each face gets its own four vertices, 24 in all with 36 indices. RecalculateNormals
            // therefore never averages normals across the box's edges, and every face stays flat.
            Vector3 h = size * 0.5f;
            Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
            for (int a = 0; a < 3; a++)
            {
                Vector3 n = axes[a], u = axes[(a + 1) % 3], w = axes[(a + 2) % 3];
                float hn = Vector3.Dot(h, n), hu = Vector3.Dot(h, u), hw = Vector3.Dot(h, w);
                for (int side = -1; side <= 1; side += 2)
                {
                    // Cycling the axes gives each face normal n the two axes u and w that span the
                    // face. Example: size (2, 4, 6) gives h = (1, 2, 3); for a = 0 and side = 1
                    // the face sits at x = 1 and spans y from -2 to 2 and z from -3 to 3.
                    Vector3 c = side * hn * n;
                    // Flipping the wanted normal when inward is set turns every face toward the
                    // centre, as the inner box of HollowBox needs.
                    AddQuad(v, t, c - hu * u - hw * w, c + hu * u - hw * w, c + hu * u + hw * w, c - hu * u + hw * w, (inward ? -side : side) * n);
                }
            }
        }

        /// <summary>
        /// Revolves a profile (x: distance to the axis, y: height) about the y axis. The solid must
        /// lie on the left of the profile's direction for the faces to look outside.
        /// </summary>
        protected void Revolve(List<Vector3> v, List<int> t, IList<Vector2> profile, bool closed)
        {
            // Each profile point becomes a ring of n vertices with no repeated seam vertex; the
            // modulo on s1 wraps the ring instead.
            int n = Mathf.Max(3, segments);
            int start = v.Count;
            foreach (Vector2 p in profile)
                for (int s = 0; s < n; s++)
                {
                    float phi = 2 * Mathf.PI * s / n;
                    // A profile point with x = 0 yields n copies of one point on the axis. A band
                    // ending there closes a cap as a fan, in which half of the triangles collapse
                    // to zero area.
                    v.Add(new Vector3(p.x * Mathf.Cos(phi), p.y, p.x * Mathf.Sin(phi)));
                }
            // An open profile makes one band fewer than it has points. A closed one adds the band
            // from the last point back to the first, which the modulo in b provides.
            int count = closed ? profile.Count : profile.Count - 1;
            for (int i = 0; i < count; i++)
            {
                // a and b are the first vertices of the rings for profile points i and i + 1.
                // Example: segments 24 and the four-point open cylinder profile give 96 vertices,
                // 3 bands and 144 triangles.
                int a = start + i * n, b = start + ((i + 1) % profile.Count) * n;
                for (int s = 0; s < n; s++)
                {
                    int s1 = (s + 1) % n;
                    t.AddRange(new[] { a + s, b + s, a + s1, a + s1, b + s, b + s1 });
                }
            }
        }

        /// <summary>
        /// Points of a circle arc of centre c and radius r from angle a0 to a1 (radians).
        /// </summary>
        protected List<Vector2> Arc(Vector2 c, float r, float a0, float a1)
        {
            // For a half circle with segments 24 this gives 12 steps of 15 degrees, the same angle
            // as the ring segments, and 13 points with both ends included.
            int n = Mathf.Max(3, segments / 2);
            var points = new List<Vector2>(n + 1);
            for (int i = 0; i <= n; i++)
            {
                float a = Mathf.Lerp(a0, a1, (float)i / n);
                points.Add(c + r * new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
            }
            return points;
        }
    }

    [AddComponentMenu("XDE/Analytic/Box")]
    public class Box : AnalyticShape
    {
        public Vector3 size = Vector3.one;

        protected override void Build(List<Vector3> v, List<int> t) => AddBox(v, t, size, false);
    }

    [AddComponentMenu("XDE/Analytic/Hollow Box")]
    public class HollowBox : AnalyticShape
    {
        public Vector3 size = Vector3.one;
        [Min(0)] public float thickness = 0.05f;

        protected override void Build(List<Vector3> v, List<int> t)
        {
            AddBox(v, t, size, false);
            // The inner box is the outer one shrunk by thickness on every side and turned inward:
            // size 1 and thickness 0.05 give an inner cube of 0.9.
            AddBox(v, t, size - 2 * thickness * Vector3.one, true);
        }
    }

    [AddComponentMenu("XDE/Analytic/Sphere")]
    public class Sphere : AnalyticShape
    {
        [Min(0)] public float radius = 0.5f;

        /// <summary>
        /// The arc runs from the bottom pole through (radius, 0) to the top pole, with x =
        /// radius·cos a never negative.
        /// </summary>
        protected override void Build(List<Vector3> v, List<int> t) => Revolve(v, t, Arc(Vector2.zero, radius, -Mathf.PI / 2, Mathf.PI / 2), false);
    }

    [AddComponentMenu("XDE/Analytic/Hollow Sphere")]
    public class HollowSphere : AnalyticShape
    {
        [Min(0)] public float radius = 0.5f;
        [Min(0)] public float thickness = 0.05f;

        protected override void Build(List<Vector3> v, List<int> t)
        {
            var profile = Arc(Vector2.zero, radius, -Mathf.PI / 2, Mathf.PI / 2);
            // The outer arc runs bottom to top and the inner arc runs top to bottom, because Lerp
            // follows a0 > a1 backwards. The closed profile therefore goes once round the shell's
            // cross-section, and the closing band joins the two bottom poles along the axis.
            profile.AddRange(Arc(Vector2.zero, radius - thickness, Mathf.PI / 2, -Mathf.PI / 2));
            Revolve(v, t, profile, true);
        }
    }

    [AddComponentMenu("XDE/Analytic/Cylinder")]
    public class Cylinder : AnalyticShape
    {
        [Min(0)] public float radius = 0.5f;
        [Min(0)] public float height = 1f;

        protected override void Build(List<Vector3> v, List<int> t)
        {
            float h = height / 2;
            Revolve(v, t, new[] { new Vector2(0, -h), new Vector2(radius, -h), new Vector2(radius, h), new Vector2(0, h) }, false);
        }
    }

    [AddComponentMenu("XDE/Analytic/Hollow Cylinder")]
    public class HollowCylinder : AnalyticShape
    {
        [Min(0)] public float radius = 0.5f;
        [Min(0)] public float height = 1f;
        [Min(0)] public float thickness = 0.05f;

        protected override void Build(List<Vector3> v, List<int> t)
        {
            float h = height / 2, r = radius - thickness;
            // The profile is a rectangle from r to radius; closing it adds the band from (r, h)
            // back to (r, -h), which forms the inner wall.
            Revolve(v, t, new[] { new Vector2(r, -h), new Vector2(radius, -h), new Vector2(radius, h), new Vector2(r, h) }, true);
        }
    }

    [AddComponentMenu("XDE/Analytic/Cone")]
    public class Cone : AnalyticShape
    {
        [Min(0)] public float radius = 0.5f;
        [Min(0)] public float height = 1f;

        protected override void Build(List<Vector3> v, List<int> t)
        {
            float h = height / 2;
            Revolve(v, t, new[] { new Vector2(0, -h), new Vector2(radius, -h), new Vector2(0, h) }, false);
        }
    }

    [AddComponentMenu("XDE/Analytic/Hollow Cone")]
    public class HollowCone : AnalyticShape
    {
        [Min(0)] public float radius = 0.5f;
        [Min(0)] public float height = 1f;
        [Min(0)] public float thickness = 0.05f;

        protected override void Build(List<Vector3> v, List<int> t)
        {
            float h = height / 2;
            // the inner cone is the outer one moved down by the thickness along the axis slope
            float drop = radius > 0 ? thickness * height / radius : 0;
            Revolve(v, t, new[] { new Vector2(radius - thickness, -h), new Vector2(radius, -h), new Vector2(0, h), new Vector2(0, h - drop) }, true);
        }
    }

    [AddComponentMenu("XDE/Analytic/Torus")]
    public class Torus : AnalyticShape
    {
        [Min(0), Tooltip("Distance from the centre to the tube axis")] public float majorRadius = 0.5f;
        [Min(0), Tooltip("Radius of the tube")] public float minorRadius = 0.1f;

        protected override void Build(List<Vector3> v, List<int> t)
        {
            var profile = Arc(new Vector2(majorRadius, 0), minorRadius, -Mathf.PI / 2, 3 * Mathf.PI / 2);
            // The last arc point repeats the first, so it is removed; the closed Revolve then
            // joins the tube's rings without a doubled ring.
            profile.RemoveAt(profile.Count - 1);
            Revolve(v, t, profile, true);
        }
    }

    [AddComponentMenu("XDE/Analytic/Hollow Torus")]
    public class HollowTorus : AnalyticShape
    {
        [Min(0), Tooltip("Distance from the centre to the tube axis")] public float majorRadius = 0.5f;
        [Min(0), Tooltip("Radius of the tube")] public float minorRadius = 0.1f;
        [Min(0)] public float thickness = 0.02f;

        protected override void Build(List<Vector3> v, List<int> t)
        {
            Vector2 c = new Vector2(majorRadius, 0);
            var outer = Arc(c, minorRadius, -Mathf.PI / 2, 3 * Mathf.PI / 2);
            outer.RemoveAt(outer.Count - 1);
            Revolve(v, t, outer, true);
            // The inner tube runs the opposite way round, so its faces point into the cavity
            // between the two tubes.
            var inner = Arc(c, minorRadius - thickness, 3 * Mathf.PI / 2, -Mathf.PI / 2);
            inner.RemoveAt(inner.Count - 1);
            Revolve(v, t, inner, true);
        }
    }

    /// <summary>
    /// The sphere collider of the analytic tools: an XdeSphere whose mesh Build makes again from
    /// the radius.
    /// </summary>
    [AddComponentMenu("XDE/Analytic/Xde Sphere Collider")]
    public class XdeSphereCollider : XdeSphere
    {
        public void Build()
        {
            // Replaces the mesh with what BuildMesh returns for the current radius, so it must be
            // called again after radius changes.
            mesh = BuildMesh(radius);
        }
    }
}
