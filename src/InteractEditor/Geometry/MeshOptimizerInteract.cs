using System.Collections.Generic;
using UnityEngine;

namespace InteractEditor.Geometry
{
    /// <summary>
    /// Mesh clean-up before geometric analysis.
    /// </summary>
    internal static class MeshOptimizerInteract
    {
        /// <summary>
        /// Returns a new mesh (the caller destroys it) where vertices at the same position are one
        /// vertex, so that triangles split for normals or UVs share their edges again. Triangles
        /// that collapse to a line are dropped. Open borders (edges used by one triangle only) are
        /// then closed by fans of triangles: with fillHole and followBorderToFillHole, every border
        /// loop; otherwise, with fillHole or evaluateMissingFace, only three-edge loops (a single
        /// missing face).
        /// </summary>
        public static Mesh RemoveRedundantVertices(Mesh p_mesh, bool evaluateMissingFace = true, bool fillHole = true, bool followBorderToFillHole = true)
        {
            Vector3[] l_vertices = p_mesh.vertices;
            int[] l_triangles = p_mesh.triangles;

            var l_indexByPosition = new Dictionary<Vector3, int>();
            var l_positions = new List<Vector3>();
            var l_remap = new int[l_vertices.Length];
            for (int i = 0; i < l_vertices.Length; i++)
            {
                if (!l_indexByPosition.TryGetValue(l_vertices[i], out int l_index))
                {
                    l_index = l_positions.Count;
                    l_indexByPosition.Add(l_vertices[i], l_index);
                    l_positions.Add(l_vertices[i]);
                }
                l_remap[i] = l_index;
            }

            var l_newTriangles = new List<int>(l_triangles.Length);
            for (int i = 0; i + 2 < l_triangles.Length; i += 3)
            {
                int l_a = l_remap[l_triangles[i]];
                int l_b = l_remap[l_triangles[i + 1]];
                int l_c = l_remap[l_triangles[i + 2]];
                if (l_a != l_b && l_b != l_c && l_c != l_a)
                {
                    l_newTriangles.Add(l_a);
                    l_newTriangles.Add(l_b);
                    l_newTriangles.Add(l_c);
                }
            }

            if (fillHole || evaluateMissingFace)
            {
                FillBorders(l_newTriangles, fillHole && followBorderToFillHole ? int.MaxValue : 3);
            }

            var l_mesh = new Mesh
            {
                name = p_mesh.name,
                indexFormat = l_positions.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
                vertices = l_positions.ToArray(),
                triangles = l_newTriangles.ToArray(),
            };
            l_mesh.RecalculateBounds();
            return l_mesh;
        }

        /// <summary>
        /// Border edges keep the direction they have in their triangle; a hole is closed with the
        /// reverse winding, so the new faces point the same way as their neighbours.
        /// </summary>
        private static void FillBorders(List<int> p_triangles, int p_maxLoopLength)
        {
            var l_edgeUse = new Dictionary<(int, int), int>();
            for (int i = 0; i < p_triangles.Count; i += 3)
            {
                for (int j = 0; j < 3; j++)
                {
                    int l_from = p_triangles[i + j];
                    int l_to = p_triangles[i + (j + 1) % 3];
                    var l_key = l_from < l_to ? (l_from, l_to) : (l_to, l_from);
                    l_edgeUse[l_key] = l_edgeUse.TryGetValue(l_key, out int l_count) ? l_count + 1 : 1;
                }
            }

            // next vertex along the border, walking the border edges backwards
            var l_next = new Dictionary<int, int>();
            for (int i = 0; i < p_triangles.Count; i += 3)
            {
                for (int j = 0; j < 3; j++)
                {
                    int l_from = p_triangles[i + j];
                    int l_to = p_triangles[i + (j + 1) % 3];
                    var l_key = l_from < l_to ? (l_from, l_to) : (l_to, l_from);
                    if (l_edgeUse[l_key] == 1)
                        l_next[l_to] = l_from;
                }
            }

            var l_visited = new HashSet<int>();
            foreach (int l_start in new List<int>(l_next.Keys))
            {
                if (l_visited.Contains(l_start))
                    continue;

                var l_loop = new List<int>();
                int l_current = l_start;
                while (l_next.ContainsKey(l_current) && !l_visited.Contains(l_current) && l_loop.Count <= p_maxLoopLength)
                {
                    l_visited.Add(l_current);
                    l_loop.Add(l_current);
                    l_current = l_next[l_current];
                }

                // closed loops only
                if (l_current != l_start || l_loop.Count < 3 || l_loop.Count > p_maxLoopLength)
                    continue;

                for (int i = 1; i + 1 < l_loop.Count; i++)
                {
                    p_triangles.Add(l_loop[0]);
                    p_triangles.Add(l_loop[i]);
                    p_triangles.Add(l_loop[i + 1]);
                }
            }
        }
    }
}
