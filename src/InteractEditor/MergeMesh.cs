/*
 * Counts mesh filters under a selection, and runs a mesh merge by configuring a MergeParts
 * instance before calling ProcessMerge.
 */
using UnityEngine;

namespace InteractEditor
{
    public static class MergeMesh
    {

        public enum MergeType
        {
            SIMPLE_MERGE = 0,
            BY_COLOR,
            BY_NAME,
        }

        public static int CountMeshes(GameObject[] p_selection)
        {
            int meshes = 0;
            if (p_selection != null && p_selection.Length > 0)
            {
                foreach (var go in p_selection)
                {
                    // GetComponentsInChildren also counts the object's own MeshFilter. A null or
                    // empty selection gives 0.
                    meshes += go.GetComponentsInChildren<MeshFilter>().Length;
                }
            }

            return meshes;
        }

        public static void Merge(GameObject[] p_selection, MergeType p_mergeType, string p_pattern)
        {
            MergeParts mergeMeshParts = new MergeParts();

            mergeMeshParts.SetSelection(p_selection);

            // The enum is passed as its int value, 0 to 2, and a null pattern skips the pattern
            // setter.
            mergeMeshParts.SetMergeType((int)p_mergeType);

            if (null != p_pattern)
            {
                mergeMeshParts.SetMergingPaternName(p_pattern);
            }
            mergeMeshParts.ProcessMerge();
        }
    }
}
