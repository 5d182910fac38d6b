// Stands in for the native medial-axis extraction of XdeGeometry: the centre lines of the tubes of
// a mesh, as cables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace XdeGeometry
{
    public static class MedialAxes
    {
        public static IntPtr CreateManager() => GCHandle.ToIntPtr(GCHandle.Alloc(new object()));

        public static void DestroyManager(IntPtr p_manager)
        {
            if (p_manager != IntPtr.Zero)
                GCHandle.FromIntPtr(p_manager).Free();
        }

        /// <summary>
        /// One cable per connected part of the mesh. A part's centre line runs from one end of the
        /// tube (the vertex farthest along the surface from any other) to the other: vertices are
        /// sliced by their distance along the surface from that end, each slice gives a node at its
        /// centre, and the radius is the mean distance of the vertices to their node. Uses no Unity
        /// object, so it may run on a worker thread. Null when the mesh has no triangle.
        /// </summary>
        public static List<BeamDescription> ComputeThreadSafe(Vector3[] p_vertices, int[] p_triangles, bool p_verbose)
        {
            if (p_vertices == null || p_triangles == null || p_triangles.Length < 3)
                return null;

            // one index per position
            var l_index = new Dictionary<Vector3, int>();
            var l_points = new List<Vector3>();
            var l_map = new int[p_vertices.Length];
            for (int i = 0; i < p_vertices.Length; i++)
            {
                if (!l_index.TryGetValue(p_vertices[i], out int l_id)) { l_id = l_points.Count; l_index[p_vertices[i]] = l_id; l_points.Add(p_vertices[i]); }
                l_map[i] = l_id;
            }

            var l_neighbours = new List<int>[l_points.Count];
            for (int i = 0; i < l_neighbours.Length; i++) l_neighbours[i] = new List<int>();
            for (int t = 0; t + 2 < p_triangles.Length; t += 3)
            {
                for (int j = 0; j < 3; j++)
                {
                    int a = l_map[p_triangles[t + j]], b = l_map[p_triangles[t + (j + 1) % 3]];
                    if (a != b && !l_neighbours[a].Contains(b)) { l_neighbours[a].Add(b); l_neighbours[b].Add(a); }
                }
            }

            var l_result = new List<BeamDescription>();
            var l_done = new bool[l_points.Count];
            for (int l_seed = 0; l_seed < l_points.Count; l_seed++)
            {
                if (l_done[l_seed] || l_neighbours[l_seed].Count == 0) continue;

                float[] l_fromSeed = Distances(l_points, l_neighbours, l_seed);
                int[] l_part = Enumerable.Range(0, l_points.Count).Where(i => !float.IsInfinity(l_fromSeed[i])).ToArray();
                foreach (int i in l_part) l_done[i] = true;
                if (l_part.Length < 3) continue;

                int l_end = l_part.OrderByDescending(i => l_fromSeed[i]).First();
                float[] l_fromEnd = Distances(l_points, l_neighbours, l_end);
                float l_length = l_part.Max(i => l_fromEnd[i]);
                float l_edge = l_part.Average(i => l_neighbours[i].Average(n => (l_points[n] - l_points[i]).magnitude));
                int l_sliceCount = Mathf.Max(2, Mathf.RoundToInt(l_length / Mathf.Max(l_edge, 1e-6f)));

                var l_sums = new Vector3[l_sliceCount];
                var l_counts = new int[l_sliceCount];
                var l_slice = new Dictionary<int, int>();
                foreach (int i in l_part)
                {
                    int s = Mathf.Min(l_sliceCount - 1, (int)(l_fromEnd[i] / l_length * l_sliceCount));
                    l_sums[s] += l_points[i];
                    l_counts[s]++;
                    l_slice[i] = s;
                }

                var l_nodes = new List<Vector3>();
                var l_nodeOfSlice = new int[l_sliceCount];
                for (int s = 0; s < l_sliceCount; s++)
                {
                    l_nodeOfSlice[s] = l_counts[s] > 0 ? l_nodes.Count : -1;
                    if (l_counts[s] > 0) l_nodes.Add(l_sums[s] / l_counts[s]);
                }
                if (l_nodes.Count < 2) continue;

                double l_radius = l_part.Average(i => (double)(l_points[i] - l_nodes[l_nodeOfSlice[l_slice[i]]]).magnitude);
                l_result.Add(new BeamDescription { positions = l_nodes.ToArray(), radius = l_radius });
            }
            return l_result;
        }

        /// <summary>
        /// Shortest distances along the mesh edges from p_source; infinity outside its part.
        /// </summary>
        private static float[] Distances(List<Vector3> p_points, List<int>[] p_neighbours, int p_source)
        {
            var l_distance = Enumerable.Repeat(float.PositiveInfinity, p_points.Count).ToArray();
            var l_queue = new PriorityQueue<int, float>();
            l_distance[p_source] = 0;
            l_queue.Enqueue(p_source, 0);
            while (l_queue.TryDequeue(out int l_current, out float l_d))
            {
                if (l_d > l_distance[l_current]) continue;
                foreach (int n in p_neighbours[l_current])
                {
                    float l_candidate = l_d + (p_points[n] - p_points[l_current]).magnitude;
                    if (l_candidate < l_distance[n]) { l_distance[n] = l_candidate; l_queue.Enqueue(n, l_candidate); }
                }
            }
            return l_distance;
        }
    }
}
