using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

namespace InteractEditor.Geometry
{
    /// <summary>
    /// Provides methods for analyzing 3D meshes to determine whether they are manifold (i.e., solid and free of holes).
    /// </summary>
    internal static class MeshAnalyzer
    {
        /// <summary>
        /// Counts the number of manifold meshes within a given GameObject and its children.
        /// </summary>
        /// <param name="p_gameObject">The GameObject to analyze.</param>
        /// <param name="p_mergeIdenticalVertices">Whether to merge identical vertices before checking for manifoldness.</param>
        /// <param name="p_verbose">Whether to print verbose debugging information.</param>
        /// <returns>The number of manifold meshes found.</returns>
        public static int GetNbMeshesManifold(GameObject p_gameObject, bool p_mergeIdenticalVertices = true, bool p_verbose = false)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Find all MeshFilter components attached to this object and its children
            MeshFilter[] meshFilters = p_gameObject.GetComponentsInChildren<MeshFilter>();

            int count = 0;
            // MeshFilters with no shared mesh are skipped and not counted.
            foreach (MeshFilter meshFilter in meshFilters)
            {
                if (meshFilter.sharedMesh == null)
                    continue;
                if (IsMeshManifold(meshFilter.sharedMesh, p_mergeIdenticalVertices))
                    count++;
            }

            stopwatch.Stop();
            if (p_verbose)
            {
                UnityEngine.Debug.Log($"Time passed: {stopwatch.ElapsedMilliseconds} milliseconds");
                UnityEngine.Debug.Log($"{p_gameObject.name} has {count} manifold meshes.");
            }

            return count;
        }

        /// <summary>
        /// Evaluates whether the input <see cref="Mesh"/> is manifold (solid and free of holes).
        /// </summary>
        /// <param name="p_mesh">The mesh to evaluate</param>
        /// <param name="p_mergeIdenticalVertices">Whether you want to merge identical vertices before checking (default is <c>true</c>)</param> 
        /// <returns>True if the mesh is manifold and false otherwise</returns>
        /// <remarks>
        /// Each edge of each triangle is stored as a vertex pair ordered with the lowest index first, and the number of
        /// triangles using that edge is counted. The mesh is manifold only if every edge is shared by exactly two triangles:
        /// an edge used once lies on a hole, and an edge used more than twice is shared by too many faces.
        /// </remarks>
        public static bool IsMeshManifold(Mesh p_mesh, bool p_mergeIdenticalVertices = true)
        {
            // Unused vertices can corrupt the analysis if not cleared
            Mesh workingMesh = p_mesh;
            bool createdMesh = false;
            // A merged copy is needed because vertices split for normals or UVs give different
            // indices to the same position, so shared edges would look like open borders.
            if (p_mergeIdenticalVertices)
            {
                workingMesh = MeshOptimizerInteract.RemoveRedundantVertices(p_mesh, evaluateMissingFace: false, fillHole: false, followBorderToFillHole: false);
                createdMesh = true;
            }

            // Use a struct as key to match connections between vertex pairs.

            try
            {
                // Reads triangles across all submeshes; the index count is assumed to be a
                // multiple of three.
                List<int> triangles = new List<int>(workingMesh.triangles);

                // This means that each triangle has three vertex pairs
                // Given using the EdgeKey approach, it means we have at least roughly triangle ~ 3 * vertex as upper bound
                Dictionary<EdgeKey, int> edgeMap = new Dictionary<EdgeKey, int>(triangles.Count * 3);

                for (int i = 0; i < triangles.Count; i += 3)
                {
                    for (int j = 0; j < 3; ++j)
                    {
                        int vertIdx = triangles[i + j];
                        // (j + 1) % 3 wraps the third vertex back to the first, closing the
                        // triangle; for triangle 4,7,9 the edges are 4-7, 7-9 and 9-4.
                        int nextVertIdx = triangles[i + (j + 1) % 3];
                        EdgeKey key = new EdgeKey(vertIdx, nextVertIdx);
                        if (edgeMap.ContainsKey(key))
                            edgeMap[key]++;
                        else
                            edgeMap[key] = 1;
                    }
                    
                }

                // The loop does not stop at the first bad edge; every edge is visited. An empty
                // mesh has no edges and counts as manifold.
                bool isManifold = true;
                foreach (KeyValuePair<EdgeKey, int> vertexPair in edgeMap)
                {
                    // Every edge must appear exactly twice.
                    // If the edge appears only once, the mesh has an open border in this location
                    // If the edge appears more than twice, it means that more than two triangles share it:
                    // the mesh is not a 2-Manifold in this location
                    if (vertexPair.Value != 2)
                        isManifold = false;
                }

                return isManifold;
            }
            finally
            {
                // Only the merged copy is destroyed, never the caller's mesh; finally ensures this
                // even if reading triangles throws.
                if (createdMesh)
                {
                    UnityEngine.Object.DestroyImmediate(workingMesh);
                }
            }
        }

        /// <summary>
        /// Edge identity independent of winding: (3,8) and (8,3) produce the same key, so the two
        /// triangles sharing an edge in opposite order count together.
        /// </summary>
        private readonly struct EdgeKey : IEquatable<EdgeKey>
        {
            private readonly int m_v1;
            private readonly int m_v2;

            public EdgeKey(int vertex1, int vertex2)
            {
                // Order indices deterministically
                if (vertex1 < vertex2)
                {
                    m_v1 = vertex1;
                    m_v2 = vertex2;
                }
                else
                {
                    m_v1 = vertex2;
                    m_v2 = vertex1;
                }
            }

            public override int GetHashCode()
            {
                // Folds high bits into low ones before the asymmetric multipliers; any hash that
                // keeps Equals consistent works, since keys are already ordered.
                int h1 = m_v1 ^ (m_v1 >> 17);
                int h2 = m_v2 ^ (m_v2 >> 17);

                return (h1 * 11173) ^ (h2 * 17);
            }

            public override bool Equals(object obj)
            {
                if (obj is EdgeKey key)
                    return Equals(key);

                return false;
            }

            public bool Equals(EdgeKey other)
            {
                return (m_v1 == other.m_v1 && m_v2 == other.m_v2);
            }
        }
    }
}
