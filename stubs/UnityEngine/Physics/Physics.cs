// Stand-in for the Unity engine: Physics queries (rays, lines, overlaps) worked out against the scene's Box/Sphere/Capsule/Mesh colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static readonly string[] s_Names = new string[32];
        static LayerMask()
        {
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
        }
        /// Stand-in only: gives a name to a user layer (the project's tag manager).
        public static void SetLayerName(int layer, string name) { s_Names[layer] = name; }
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? string.Empty : string.Empty;
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
        public override string ToString() => m_Mask.ToString();
    }

    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal, m_Barycentric;
        internal float m_Distance;
        internal int m_Triangle;
        internal Collider m_Collider;
        internal Vector2 m_UV;

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Vector3 barycentricCoordinate { get => m_Barycentric; set => m_Barycentric = value; }
        public int triangleIndex => m_Triangle;
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector2 textureCoord => m_UV;
    }

    public struct PhysicsScene : IEquatable<PhysicsScene>
    {
        int m_Handle;
        internal PhysicsScene(int handle) { m_Handle = handle; }
        public bool IsValid() => m_Handle != 0;
        public bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Physics.Raycast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public int Raycast(Vector3 origin, Vector3 direction, RaycastHit[] raycastHits, float maxDistance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Physics.RaycastNonAlloc(origin, direction, raycastHits, maxDistance, layerMask, queryTriggerInteraction);
        public bool Equals(PhysicsScene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is PhysicsScene p && Equals(p);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(PhysicsScene a, PhysicsScene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(PhysicsScene a, PhysicsScene b) => a.m_Handle != b.m_Handle;
    }

    public static class PhysicsSceneExtensions
    {
        /// Every scene shares the one query scene of the stand-in (the colliders of all loaded scenes).
        public static PhysicsScene GetPhysicsScene(this SceneManagement.Scene scene) => Physics.defaultPhysicsScene;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static PhysicsScene defaultPhysicsScene => new PhysicsScene(1);

        /// <summary>
        /// Does nothing: every query here reads the transforms as it runs, so a moved object counts
        /// at once, while Unity with auto-sync off sees the move only after this call or a
        /// simulation step.
        /// </summary>
        public static void SyncTransforms() { }

        // ---- Raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsQueries.Raycast(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction, null, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsQueries.Raycast(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsQueries.Raycast(ray, maxDistance, layerMask, queryTriggerInteraction, null, out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsQueries.Raycast(ray, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsQueries.RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsQueries.RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        /// <summary>
        /// The hits come nearest first, so when results is too short the farthest are the ones
        /// dropped; Unity fills the array in no set order.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(PhysicsQueries.RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction), results);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(new Ray(origin, direction), results, maxDistance, layerMask, queryTriggerInteraction);

        static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Linecast(start, end, out _, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return PhysicsQueries.Raycast(new Ray(start, d), d.magnitude, layerMask, queryTriggerInteraction, null, out hitInfo);
        }

        // ---- overlaps ----
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsQueries.OverlapSphere(position, radius, layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(PhysicsQueries.OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
    }

    internal static class PhysicsQueries
    {
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction qti)
        {
            bool triggers = qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
            foreach (GameObject go in SceneManagement.SceneManager.AllSceneObjects(false))
            {
                if ((layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.m_Components)
                    if (c is Collider col && col.enabled && (triggers || !col.isTrigger)) yield return col;
            }
        }

        internal static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction qti, Collider ignore, out RaycastHit best)
        {
            best = default;
            bool any = false;
            foreach (Collider c in Candidates(layerMask, qti))
            {
                if (c == ignore) continue;
                if (RaycastCollider(c, ray, maxDistance, Physics.queriesHitBackfaces, out RaycastHit h) && (!any || h.m_Distance < best.m_Distance))
                {
                    best = h;
                    any = true;
                }
            }
            return any;
        }

        internal static List<RaycastHit> RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, qti))
                if (RaycastCollider(c, ray, maxDistance, Physics.queriesHitBackfaces, out RaycastHit h)) hits.Add(h);
            // Sorted nearest first, while Unity's RaycastAll gives its hits in no set order.
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        /// <summary>
        /// Shapes are matched through ClosestPoint, so a mesh collider counts as overlapping
        /// whenever the sphere reaches its bounding box, rather than its triangles as in Unity.
        /// </summary>
        internal static List<Collider> OverlapSphere(Vector3 p, float r, int layerMask, QueryTriggerInteraction qti)
            => Candidates(layerMask, qti).Where(c => (ClosestPoint(c, p) - p).sqrMagnitude <= r * r).ToList();

        static RaycastHit Hit(Collider c, Vector3 point, Vector3 normal, float distance) =>
            new RaycastHit { m_Collider = c, m_Point = point, m_Normal = normal.normalized, m_Distance = distance, m_Triangle = -1 };

        internal static bool RaycastCollider(Collider c, Ray ray, float maxDistance, bool backfaces, out RaycastHit hit)
        {
            hit = default;
            Transform t = c.transform;
            switch (c)
            {
                case BoxCollider box:
                {
                    Matrix4x4 w2l = t.worldToLocalMatrix, l2w = t.localToWorldMatrix;
                    Vector3 lo = w2l.MultiplyPoint3x4(ray.origin), ld = w2l.MultiplyVector(ray.direction);
                    var b = new Bounds(box.center, box.size);
                    if (b.Contains(lo)) return false;
                    if (!b.IntersectRay(new Ray(lo, ld), out float _)) return false;
                    float tl = SlabEntry(b, lo, ld.normalized, out Vector3 ln);
                    Vector3 wp = l2w.MultiplyPoint3x4(lo + ld.normalized * tl);
                    float dist = Vector3.Dot(wp - ray.origin, ray.direction);
                    if (dist < 0f || dist > maxDistance) return false;
                    hit = Hit(c, wp, Matrix4x4.Transpose(w2l).MultiplyVector(ln), dist);
                    return true;
                }
                case SphereCollider sphere:
                {
                    Vector3 s = t.lossyScale;
                    float r = sphere.radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                    Vector3 center = t.TransformPoint(sphere.center);
                    if (!RaySphere(ray, center, r, out float d) || d > maxDistance) return false;
                    Vector3 p = ray.GetPoint(d);
                    hit = Hit(c, p, p - center, d);
                    return true;
                }
                case CapsuleCollider cap:
                {
                    CapsuleWorld(t, cap.center, cap.radius, cap.height, cap.direction, out Vector3 a, out Vector3 b, out float r);
                    if (!RayCapsule(ray, a, b, r, out float d) || d > maxDistance) return false;
                    Vector3 p = ray.GetPoint(d);
                    hit = Hit(c, p, p - ClosestOnSegment(a, b, p), d);
                    return true;
                }
                case CharacterController cc:
                {
                    // The capsule here turns with the transform's rotation and runs along its
                    // local Y axis; Unity keeps a CharacterController's capsule upright.
                    CapsuleWorld(t, cc.center, cc.radius, cc.height, 1, out Vector3 a, out Vector3 b, out float r);
                    if (!RayCapsule(ray, a, b, r, out float d) || d > maxDistance) return false;
                    Vector3 p = ray.GetPoint(d);
                    hit = Hit(c, p, p - ClosestOnSegment(a, b, p), d);
                    return true;
                }
                case MeshCollider mc:
                    // A convex MeshCollider is tested against the mesh's own triangles with back
                    // faces off, not against the convex hull Unity builds, so rays through the
                    // hollows of a concave mesh marked convex can miss.
                    return mc.sharedMesh != null && RayMesh(c, mc.sharedMesh, ray, maxDistance, backfaces && !mc.convex, out hit);
            }
            return false;
        }

        static float SlabEntry(Bounds b, Vector3 o, Vector3 d, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity;
            normal = Vector3.up;
            Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1E-12f) continue;
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                float tn = Math.Min(t1, t2);
                if (tn > tmin)
                {
                    tmin = tn;
                    normal = Vector3.zero;
                    normal[i] = d[i] > 0f ? -1f : 1f;
                }
            }
            return Math.Max(0f, tmin);
        }

        static bool RaySphere(Ray ray, Vector3 center, float r, out float d)
        {
            Vector3 oc = ray.origin - center;
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
            d = 0f;
            if (c <= 0f) return false; // starts inside: Unity reports no hit
            float disc = b * b - c;
            if (disc < 0f) return false;
            d = -b - MathF.Sqrt(disc);
            return d >= 0f;
        }

        static void CapsuleWorld(Transform t, Vector3 center, float radius, float height, int dir, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = t.lossyScale;
            Vector3 axis = Vector3.zero;
            axis[dir] = 1f;
            float axisScale = Math.Abs(s[dir]);
            float radScale = 0f;
            for (int i = 0; i < 3; i++) if (i != dir) radScale = Math.Max(radScale, Math.Abs(s[i]));
            r = radius * radScale;
            float half = Math.Max(0f, height * axisScale * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            Vector3 wAxis = (t.rotation * axis).normalized;
            a = c - wAxis * half;
            b = c + wAxis * half;
        }

        static bool RayCapsule(Ray ray, Vector3 pa, Vector3 pb, float r, out float d)
        {
            d = 0f;
            if ((ClosestOnSegment(pa, pb, ray.origin) - ray.origin).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 ba = pb - pa, oa = ray.origin - pa, rd = ray.direction;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, rd), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(rd, oa), oaoa = Vector3.Dot(oa, oa);
            float A = baba - bard * bard, B = baba * rdoa - baoa * bard, C = baba * oaoa - baoa * baoa - r * r * baba;
            if (A > 1E-9f)
            {
                float h = B * B - A * C;
                if (h >= 0f)
                {
                    float tt = (-B - MathF.Sqrt(h)) / A;
                    float y = baoa + tt * bard;
                    if (tt >= 0f && y > 0f && y < baba) best = tt;
                }
            }
            if (RaySphere(ray, pa, r, out float t1)) best = Math.Min(best, t1);
            if (RaySphere(ray, pb, r, out float t2)) best = Math.Min(best, t2);
            if (float.IsInfinity(best)) return false;
            d = best;
            return true;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            if (l < 1E-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        // The mesh placed by the collider's transform (or, with no collider, by the matrix given: the editor's ray-mesh test).
        internal static bool RayMesh(Collider c, Mesh mesh, Ray ray, float maxDistance, bool backfaces, out RaycastHit hit, Matrix4x4 matrix = default)
        {
            hit = default;
            Matrix4x4 l2w = c != null ? c.transform.localToWorldMatrix : matrix;
            Vector3[] v = mesh.RawVertices;
            var wv = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) wv[i] = l2w.MultiplyPoint3x4(v[i]);
            bool mirrored = l2w.determinant < 0f;
            float best = maxDistance;
            bool any = false;
            int triBase = 0;
            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                if (mesh.GetTopology(s) != MeshTopology.Triangles) continue;
                int[] idx = mesh.RawIndices(s);
                int bv = mesh.RawBaseVertex(s);
                for (int i = 0; i + 2 < idx.Length; i += 3)
                {
                    Vector3 a = wv[idx[i] + bv], b = wv[idx[i + 1] + bv], cc = wv[idx[i + 2] + bv];
                    if (mirrored) (b, cc) = (cc, b);
                    if (!RayTriangle(ray, a, b, cc, backfaces, out float d, out float u, out float w) || d > best) continue;
                    best = d;
                    any = true;
                    Vector3 n = Vector3.Cross(b - a, cc - a);
                    if (Vector3.Dot(n, ray.direction) > 0f) n = -n;
                    hit = Hit(c, ray.GetPoint(d), n, d);
                    hit.m_Triangle = triBase + i / 3;
                    hit.m_Barycentric = mirrored ? new Vector3(1f - u - w, w, u) : new Vector3(1f - u - w, u, w);
                    Vector2[] uv = mesh.uv;
                    if (uv.Length == v.Length)
                        hit.m_UV = uv[idx[i] + bv] * hit.m_Barycentric.x + uv[idx[i + 1] + bv] * hit.m_Barycentric.y + uv[idx[i + 2] + bv] * hit.m_Barycentric.z;
                }
                triBase += idx.Length / 3;
            }
            return any;
        }

        // Möller–Trumbore; front faces are those whose cross(b-a, c-a) points against the ray.
        static bool RayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, bool backfaces, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1E-12f) return false;
            if (!backfaces && Vector3.Dot(Vector3.Cross(e1, e2), ray.direction) > 0f) return false;
            float inv = 1f / det;
            Vector3 s = ray.origin - a;
            u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            v = Vector3.Dot(ray.direction, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        internal static Vector3 ClosestPoint(Collider c, Vector3 p)
        {
            Transform t = c.transform;
            switch (c)
            {
                case BoxCollider box:
                {
                    Vector3 l = t.InverseTransformPoint(p);
                    var b = new Bounds(box.center, box.size);
                    return t.TransformPoint(b.ClosestPoint(l));
                }
                case SphereCollider sphere:
                {
                    Vector3 s = t.lossyScale;
                    float r = sphere.radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                    Vector3 center = t.TransformPoint(sphere.center);
                    Vector3 d = p - center;
                    return d.magnitude <= r ? p : center + d.normalized * r;
                }
                case CapsuleCollider cap:
                {
                    CapsuleWorld(t, cap.center, cap.radius, cap.height, cap.direction, out Vector3 a, out Vector3 b, out float r);
                    Vector3 q = ClosestOnSegment(a, b, p);
                    Vector3 d = p - q;
                    return d.magnitude <= r ? p : q + d.normalized * r;
                }
                default:
                    // A MeshCollider, convex or not, and a CharacterController get the nearest
                    // point on the world box from bounds, so a point inside that box but outside
                    // the shape comes back unchanged; Unity uses the hull for a convex
                    // MeshCollider.
                    return c.bounds.ClosestPoint(p);
            }
        }
    }
}
