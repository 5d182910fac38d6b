/*
 * Checks whether every submesh of a mesh uses line topology, stopping at the first submesh that
 * does not.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;

namespace Interact.Simulation
{
    public static class CableUtils
    {
        public static bool IsLinesTopology(Mesh p_mesh)
        {
            // Starts true, so a mesh with zero submeshes counts as lines.
            bool out_isLines = true;
            for (int subMeshIndex = 0; subMeshIndex < p_mesh.subMeshCount; subMeshIndex++)
            {
                if (p_mesh.GetTopology(subMeshIndex) != MeshTopology.Lines)
                {
                    out_isLines = false;
                    break;
                }
            }
            return out_isLines;
        }
    }
}
