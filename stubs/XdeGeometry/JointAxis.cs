// Stands in for the native shape detection of XdeGeometry (JointAxis): faces of a mesh and the
// shapes on them (circles, straight edges, planes, cylinders), in mesh-local coordinates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace XdeGeometry
{
    public static class JointAxis
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Vector3
        {
            public float x;
            public float y;
            public float z;
        }

        // Shape kinds, numbered as Interact.Geometry.Shape.Type reads them.
        private const int CIRCLE = 0, AXIS = 1, PLANE = 2, CYLINDER = 3;

        private const float PLANAR_COS = 0.99985f;   // 1 degree between normals of one planar face
        private const float SMOOTH_COS = 0.76604f;   // 40 degrees between strips of one curved face
        private const float CIRCLE_TOLERANCE = 0.02f; // radius spread of a circle, relative
        private const float LINE_COS = 0.99985f;      // 1 degree of turn along a straight edge

        private class Shape
        {
            public int type;
            public UnityEngine.Vector3 center, axis;
            public float radius;
            public UnityEngine.Vector3[] lines;
        }

        private class Manager
        {
            public int minCirclePrimitives = 5;
            public UnityEngine.Vector3[] vertices = new UnityEngine.Vector3[0];
            public int[] triangles = new int[0];
            public int[] triangleFace = new int[0];
            public List<List<Shape>> faces = new List<List<Shape>>();
        }

        public static IntPtr create_manager() => GCHandle.ToIntPtr(GCHandle.Alloc(new Manager()));

        public static void delete_manager(IntPtr p_manager)
        {
            if (p_manager != IntPtr.Zero)
                GCHandle.FromIntPtr(p_manager).Free();
        }

        private static Manager Get(IntPtr p_manager) => (Manager)GCHandle.FromIntPtr(p_manager).Target;

        public static void set_params(IntPtr p_manager, int p_minCirclePrimitives) => Get(p_manager).minCirclePrimitives = p_minCirclePrimitives;

        public static void set_number_of_threads(IntPtr p_manager, int p_threads)
        {
        }

        public static void set_mesh(IntPtr p_manager, int p_id, string p_name, int p_vertexCount, IntPtr p_vertices,
                                    int p_triangleCount, IntPtr p_triangles, int p_lineCount, IntPtr p_lines)
        {
            Manager l_manager = Get(p_manager);
            var l_floats = new float[p_vertexCount * 3];
            if (l_floats.Length > 0) Marshal.Copy(p_vertices, l_floats, 0, l_floats.Length);
            l_manager.vertices = new UnityEngine.Vector3[p_vertexCount];
            for (int i = 0; i < p_vertexCount; i++)
                l_manager.vertices[i] = new UnityEngine.Vector3(l_floats[3 * i], l_floats[3 * i + 1], l_floats[3 * i + 2]);
            l_manager.triangles = new int[p_triangleCount * 3];
            if (l_manager.triangles.Length > 0) Marshal.Copy(p_triangles, l_manager.triangles, 0, l_manager.triangles.Length);
            l_manager.faces.Clear();
            l_manager.triangleFace = Enumerable.Repeat(-1, p_triangleCount).ToArray();
        }

        /// <summary>
        /// Splits the mesh into faces (planar regions; narrow strips that turn smoothly into one
        /// another form one curved face) and finds the shapes of each face from its border loops.
        /// </summary>
        public static void compute_FAG(IntPtr p_manager)
        {
            Manager l_m = Get(p_manager);
            int l_triangleCount = l_m.triangles.Length / 3;

            // one index per position (to 1e-5, so a seam's rounding-split vertices weld), so split vertices share their edges
            var l_index = new Dictionary<(int, int, int), int>();
            var l_points = new List<UnityEngine.Vector3>();
            var l_tri = new int[l_m.triangles.Length];
            for (int i = 0; i < l_tri.Length; i++)
            {
                UnityEngine.Vector3 l_p = l_m.vertices[l_m.triangles[i]];
                var l_key = ((int)Math.Round(l_p.x * 1e5), (int)Math.Round(l_p.y * 1e5), (int)Math.Round(l_p.z * 1e5));
                if (!l_index.TryGetValue(l_key, out int l_id)) { l_id = l_points.Count; l_index[l_key] = l_id; l_points.Add(l_p); }
                l_tri[i] = l_id;
            }

            var l_normals = new UnityEngine.Vector3[l_triangleCount];
            var l_edges = new Dictionary<(int, int), List<int>>();
            for (int t = 0; t < l_triangleCount; t++)
            {
                UnityEngine.Vector3 a = l_points[l_tri[3 * t]], b = l_points[l_tri[3 * t + 1]], c = l_points[l_tri[3 * t + 2]];
                l_normals[t] = UnityEngine.Vector3.Cross(b - a, c - a).normalized;
                for (int j = 0; j < 3; j++)
                {
                    var l_key = Key(l_tri[3 * t + j], l_tri[3 * t + (j + 1) % 3]);
                    if (!l_edges.TryGetValue(l_key, out var l_list)) l_edges[l_key] = l_list = new List<int>();
                    l_list.Add(t);
                }
            }

            IEnumerable<int> Neighbours(int t)
            {
                for (int j = 0; j < 3; j++)
                {
                    var l_list = l_edges[Key(l_tri[3 * t + j], l_tri[3 * t + (j + 1) % 3])];
                    if (l_list.Count == 2) yield return l_list[0] == t ? l_list[1] : l_list[0];
                }
            }

            // planar regions
            var l_region = Grow(l_triangleCount, t => l_normals[t].sqrMagnitude > 0.5f, Neighbours,
                                (t, n, seed) => UnityEngine.Vector3.Dot(l_normals[seed], l_normals[n]) >= PLANAR_COS);
            // a region is a strip when it is narrow: its area is under a quarter of its squared
            // extent (bounding box diagonal)
            var l_area = new Dictionary<int, float>();
            var l_min = new Dictionary<int, UnityEngine.Vector3>();
            var l_max = new Dictionary<int, UnityEngine.Vector3>();
            for (int t = 0; t < l_triangleCount; t++)
            {
                int r = l_region[t];
                if (r < 0) continue;
                UnityEngine.Vector3 a = l_points[l_tri[3 * t]], b = l_points[l_tri[3 * t + 1]], c = l_points[l_tri[3 * t + 2]];
                l_area[r] = (l_area.TryGetValue(r, out float l_sum) ? l_sum : 0) + UnityEngine.Vector3.Cross(b - a, c - a).magnitude / 2;
                UnityEngine.Vector3 l_lo = l_min.TryGetValue(r, out var l_v) ? l_v : a, l_hi = l_max.TryGetValue(r, out var l_w) ? l_w : a;
                foreach (var p in new[] { a, b, c }) { l_lo = UnityEngine.Vector3.Min(l_lo, p); l_hi = UnityEngine.Vector3.Max(l_hi, p); }
                l_min[r] = l_lo;
                l_max[r] = l_hi;
            }
            var l_strip = l_area.Keys.ToDictionary(r => r, r => l_area[r] < 0.25f * (l_max[r] - l_min[r]).sqrMagnitude);

            // strips that turn smoothly into one another make a curved face
            bool IsStrip(int t) => l_region[t] >= 0 && l_strip[l_region[t]];
            var l_face = Grow(l_triangleCount, t => l_region[t] >= 0, Neighbours, (t, n, seed) =>
                l_region[t] == l_region[n]
                || (IsStrip(t) && IsStrip(n) && UnityEngine.Vector3.Dot(l_normals[t], l_normals[n]) >= SMOOTH_COS));
            l_m.triangleFace = l_face;

            int l_faceCount = l_face.Length == 0 ? 0 : l_face.Max() + 1;
            l_m.faces = new List<List<Shape>>();
            for (int f = 0; f < l_faceCount; f++)
            {
                int[] l_faceTriangles = Enumerable.Range(0, l_triangleCount).Where(t => l_face[t] == f).ToArray();
                bool l_planar = l_faceTriangles.All(t => l_region[t] == l_region[l_faceTriangles[0]]);
                l_m.faces.Add(FindShapes(l_m, l_points, l_tri, l_faceTriangles, l_face, l_edges, l_planar, l_normals[l_faceTriangles[0]]));
            }
        }

        private static (int, int) Key(int a, int b) => a < b ? (a, b) : (b, a);

        /// <summary>
        /// Flood fill: each region starts at the lowest free triangle and takes the neighbours the
        /// rule accepts. -1 for triangles the filter leaves out.
        /// </summary>
        private static int[] Grow(int p_count, Func<int, bool> p_filter, Func<int, IEnumerable<int>> p_neighbours, Func<int, int, int, bool> p_join)
        {
            var l_result = Enumerable.Repeat(-1, p_count).ToArray();
            int l_next = 0;
            for (int l_seed = 0; l_seed < p_count; l_seed++)
            {
                if (l_result[l_seed] >= 0 || !p_filter(l_seed)) continue;
                var l_stack = new Stack<int>();
                l_result[l_seed] = l_next;
                l_stack.Push(l_seed);
                while (l_stack.Count > 0)
                {
                    int t = l_stack.Pop();
                    foreach (int n in p_neighbours(t))
                    {
                        if (l_result[n] >= 0 || !p_filter(n) || !p_join(t, n, l_seed)) continue;
                        l_result[n] = l_next;
                        l_stack.Push(n);
                    }
                }
                l_next++;
            }
            return l_result;
        }

        /// <summary>
        /// Border loops of the face (edges whose other side is another face or nothing), each a
        /// circle or a run of straight edges, then the face itself: a plane (its outer loop) or a
        /// cylinder (between two circles of the same radius).
        /// </summary>
        private static List<Shape> FindShapes(Manager p_m, List<UnityEngine.Vector3> p_points, int[] p_tri, int[] p_faceTriangles,
                                              int[] p_face, Dictionary<(int, int), List<int>> p_edges, bool p_planar, UnityEngine.Vector3 p_normal)
        {
            int l_faceId = p_face[p_faceTriangles[0]];
            var l_next = new Dictionary<int, int>();
            foreach (int t in p_faceTriangles)
            {
                for (int j = 0; j < 3; j++)
                {
                    int a = p_tri[3 * t + j], b = p_tri[3 * t + (j + 1) % 3];
                    var l_list = p_edges[Key(a, b)];
                    if (l_list.Count != 2 || p_face[l_list[0] == t ? l_list[1] : l_list[0]] != l_faceId)
                        l_next[a] = b;
                }
            }

            var l_loops = new List<List<UnityEngine.Vector3>>();
            var l_used = new HashSet<int>();
            foreach (int l_start in l_next.Keys)
            {
                if (l_used.Contains(l_start)) continue;
                var l_loop = new List<UnityEngine.Vector3>();
                int l_current = l_start;
                while (l_next.ContainsKey(l_current) && l_used.Add(l_current))
                {
                    l_loop.Add(p_points[l_current]);
                    l_current = l_next[l_current];
                }
                if (l_loop.Count >= 3) l_loops.Add(l_loop);
            }

            var l_shapes = new List<Shape>();
            var l_circles = new List<Shape>();
            foreach (var l_loop in l_loops)
            {
                Shape l_circle = FitCircle(l_loop, p_m.minCirclePrimitives);
                if (l_circle != null) { l_shapes.Add(l_circle); l_circles.Add(l_circle); }
                else l_shapes.AddRange(StraightRuns(l_loop));
            }

            if (p_planar && l_loops.Count > 0)
            {
                var l_outer = l_loops.OrderByDescending(l => Area(l, p_normal)).First();
                l_shapes.Add(new Shape
                {
                    type = PLANE,
                    center = Mean(l_outer),
                    axis = p_normal,
                    lines = l_outer.Append(l_outer[0]).ToArray(),
                });
            }
            else if (!p_planar && l_circles.Count >= 2)
            {
                Shape a = l_circles[0], b = l_circles[1];
                if (Math.Abs(a.radius - b.radius) <= CIRCLE_TOLERANCE * a.radius && (b.center - a.center).sqrMagnitude > 0)
                {
                    l_shapes.Add(new Shape
                    {
                        type = CYLINDER,
                        center = (a.center + b.center) / 2,
                        axis = (b.center - a.center).normalized,
                        radius = (a.radius + b.radius) / 2,
                        lines = new[] { a.center, b.center },
                    });
                }
            }
            return l_shapes;
        }

        private static Shape FitCircle(List<UnityEngine.Vector3> p_loop, int p_minPrimitives)
        {
            if (p_loop.Count < Math.Max(p_minPrimitives, 3)) return null;
            UnityEngine.Vector3 l_center = Mean(p_loop);
            UnityEngine.Vector3 l_axis = NewellNormal(p_loop);
            float l_radius = p_loop.Average(p => (p - l_center).magnitude);
            if (l_radius <= 0 || l_axis == UnityEngine.Vector3.zero) return null;
            foreach (var p in p_loop)
            {
                if (Math.Abs((p - l_center).magnitude - l_radius) > CIRCLE_TOLERANCE * l_radius) return null;
                if (Math.Abs(UnityEngine.Vector3.Dot(p - l_center, l_axis)) > CIRCLE_TOLERANCE * l_radius) return null;
            }
            return new Shape { type = CIRCLE, center = l_center, axis = l_axis, radius = l_radius, lines = p_loop.Append(p_loop[0]).ToArray() };
        }

        /// <summary>
        /// The loop cut where it turns, each straight run a segment.
        /// </summary>
        private static IEnumerable<Shape> StraightRuns(List<UnityEngine.Vector3> p_loop)
        {
            int n = p_loop.Count;
            var l_corners = new List<int>();
            for (int i = 0; i < n; i++)
            {
                UnityEngine.Vector3 l_in = (p_loop[i] - p_loop[(i + n - 1) % n]).normalized;
                UnityEngine.Vector3 l_out = (p_loop[(i + 1) % n] - p_loop[i]).normalized;
                if (UnityEngine.Vector3.Dot(l_in, l_out) < LINE_COS) l_corners.Add(i);
            }
            if (l_corners.Count == 0) l_corners.Add(0);
            for (int k = 0; k < l_corners.Count; k++)
            {
                UnityEngine.Vector3 l_start = p_loop[l_corners[k]];
                UnityEngine.Vector3 l_end = p_loop[l_corners[(k + 1) % l_corners.Count]];
                if ((l_end - l_start).sqrMagnitude <= 0) continue;
                yield return new Shape { type = AXIS, center = (l_start + l_end) / 2, axis = (l_end - l_start).normalized, lines = new[] { l_start, l_end } };
            }
        }

        private static UnityEngine.Vector3 Mean(List<UnityEngine.Vector3> p_points)
        {
            UnityEngine.Vector3 l_sum = UnityEngine.Vector3.zero;
            foreach (var p in p_points) l_sum += p;
            return l_sum / p_points.Count;
        }

        private static UnityEngine.Vector3 NewellNormal(List<UnityEngine.Vector3> p_loop)
        {
            UnityEngine.Vector3 l_n = UnityEngine.Vector3.zero;
            for (int i = 0; i < p_loop.Count; i++)
            {
                UnityEngine.Vector3 a = p_loop[i], b = p_loop[(i + 1) % p_loop.Count];
                l_n += new UnityEngine.Vector3((a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y));
            }
            return l_n.normalized;
        }

        private static float Area(List<UnityEngine.Vector3> p_loop, UnityEngine.Vector3 p_normal)
        {
            UnityEngine.Vector3 l_n = UnityEngine.Vector3.zero;
            for (int i = 0; i < p_loop.Count; i++)
                l_n += UnityEngine.Vector3.Cross(p_loop[i], p_loop[(i + 1) % p_loop.Count]);
            return Math.Abs(UnityEngine.Vector3.Dot(l_n, p_normal)) / 2;
        }

        public static int get_FAG_face_count(IntPtr p_manager) => Get(p_manager).faces.Count;

        public static int get_FAG_face_shape_count(IntPtr p_manager, int p_faceId) => Get(p_manager).faces[p_faceId].Count;

        public static int get_FAG_face_shape_line_length(IntPtr p_manager, int p_faceId, int p_shapeId) => Get(p_manager).faces[p_faceId][p_shapeId].lines.Length;

        /// <summary>
        /// Copies the shape's polyline into p_destination, room for line-length Vector3 values.
        /// </summary>
        public static void get_FAG_face_shape_line(IntPtr p_manager, int p_faceId, int p_shapeId, IntPtr p_destination)
        {
            UnityEngine.Vector3[] l_lines = Get(p_manager).faces[p_faceId][p_shapeId].lines;
            var l_floats = new float[l_lines.Length * 3];
            for (int i = 0; i < l_lines.Length; i++)
            {
                l_floats[3 * i] = l_lines[i].x;
                l_floats[3 * i + 1] = l_lines[i].y;
                l_floats[3 * i + 2] = l_lines[i].z;
            }
            if (l_floats.Length > 0) Marshal.Copy(l_floats, 0, p_destination, l_floats.Length);
        }

        public static void get_FAG_face_shape_params(IntPtr p_manager, int p_faceId, int p_shapeId, ref int p_type, ref Vector3 p_center, ref Vector3 p_axis, ref float p_radius)
        {
            Shape l_shape = Get(p_manager).faces[p_faceId][p_shapeId];
            p_type = l_shape.type;
            p_center = new Vector3 { x = l_shape.center.x, y = l_shape.center.y, z = l_shape.center.z };
            p_axis = new Vector3 { x = l_shape.axis.x, y = l_shape.axis.y, z = l_shape.axis.z };
            p_radius = l_shape.radius;
        }

        /// <summary>
        /// -1 for a triangle outside the mesh or too small to have a normal.
        /// </summary>
        public static int get_FAG_triangle_face_id(IntPtr p_manager, int p_triangleIndex)
        {
            int[] l_faces = Get(p_manager).triangleFace;
            return p_triangleIndex >= 0 && p_triangleIndex < l_faces.Length ? l_faces[p_triangleIndex] : -1;
        }

        /// <summary>
        /// On face p_faceId: the circle or straight edge closest to the point when it is within
        /// p_threshold of it, otherwise the face itself (plane or cylinder), otherwise the closest
        /// edge. Both ids stay -1 when the face has no shape.
        /// </summary>
        public static void get_FAG_face_closest_shape(IntPtr p_manager, int p_faceId, float p_x, float p_y, float p_z, float p_threshold, ref int p_outFaceId, ref int p_outShapeId)
        {
            Manager l_m = Get(p_manager);
            if (p_faceId < 0 || p_faceId >= l_m.faces.Count) return;
            var l_point = new UnityEngine.Vector3(p_x, p_y, p_z);
            List<Shape> l_shapes = l_m.faces[p_faceId];

            int l_closestEdge = -1, l_surface = -1;
            float l_closestDistance = float.PositiveInfinity;
            for (int i = 0; i < l_shapes.Count; i++)
            {
                Shape s = l_shapes[i];
                if (s.type == PLANE || s.type == CYLINDER) { l_surface = i; continue; }
                float d = s.type == CIRCLE ? DistanceToCircle(l_point, s) : DistanceToSegment(l_point, s.lines[0], s.lines[1]);
                if (d < l_closestDistance) { l_closestDistance = d; l_closestEdge = i; }
            }

            int l_result = l_closestEdge >= 0 && (l_closestDistance <= p_threshold || l_surface < 0) ? l_closestEdge : l_surface;
            if (l_result < 0) return;
            p_outFaceId = p_faceId;
            p_outShapeId = l_result;
        }

        private static float DistanceToCircle(UnityEngine.Vector3 p_point, Shape p_circle)
        {
            UnityEngine.Vector3 l_offset = p_point - p_circle.center;
            float l_height = UnityEngine.Vector3.Dot(l_offset, p_circle.axis);
            float l_inPlane = (l_offset - l_height * p_circle.axis).magnitude;
            return (float)Math.Sqrt(l_height * l_height + (l_inPlane - p_circle.radius) * (l_inPlane - p_circle.radius));
        }

        private static float DistanceToSegment(UnityEngine.Vector3 p_point, UnityEngine.Vector3 p_start, UnityEngine.Vector3 p_end)
        {
            UnityEngine.Vector3 l_segment = p_end - p_start;
            float l_t = l_segment.sqrMagnitude > 0 ? UnityEngine.Mathf.Clamp01(UnityEngine.Vector3.Dot(p_point - p_start, l_segment) / l_segment.sqrMagnitude) : 0;
            return (p_point - (p_start + l_t * l_segment)).magnitude;
        }
    }
}
