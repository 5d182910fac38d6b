// Stands in for INTERACT's point-cloud runtime package (Interact.PointCloud colliders, ConvexDecomposition, Interact.PointCloud.URP EdlRendererFeature).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using xde.unity;

namespace Interact.PointCloud
{
    /// <summary>Makes a point cloud collide with the physics (plain marker: the collision runs in the SDK's server).</summary>
    public class OctopclTreeCollider : MonoBehaviour
    {
    }

    /// <summary>A mesh taking part in the point-cloud collision scene.</summary>
    public class OctopclMeshCollider : MonoBehaviour
    {
    }

    /// <summary>Shows the intersections of its OctopclMeshCollider (plain: nothing renders).</summary>
    public class MeshColliderRenderer : MonoBehaviour
    {
        public OctopclMeshCollider m_meshCollider;
    }

    /// <summary>Convex decomposition of a cloud (stand-in: occupied cells of a coarse grid over the cloud, one box each).</summary>
    public static class ConvexDecomposition
    {
        public const string ConvexesName = "Convexes";

        public static void Compute(GameObject p_pointCloud)
        {
            OctopclAbstractTree tree = p_pointCloud.GetComponent<OctopclAbstractTree>();
            if (tree == null || tree.Cloud == null)
            {
                Debug.LogError("Point cloud has no points: " + p_pointCloud.name);
                return;
            }
            Build(tree.transform, tree.transform, ConvexesName, Cells(tree, 4), null);
        }

        /// <summary>Local bounds of the points in each occupied cell of an n x n x n grid over the cloud.</summary>
        internal static List<Bounds> Cells(OctopclAbstractTree tree, int n)
        {
            List<Bounds> parts = new List<Bounds>();
            if (tree == null || tree.Cloud == null || tree.cloud.Count == 0)
                return parts;
            Vector3 min = tree.pc_origin, size = tree.pc_extend;
            Dictionary<Vector3Int, Bounds> cells = new Dictionary<Vector3Int, Bounds>();
            foreach (Vector3 p in tree.cloud.points)
            {
                Vector3Int key = new Vector3Int(Index(p.x - min.x, size.x, n), Index(p.y - min.y, size.y, n), Index(p.z - min.z, size.z, n));
                if (cells.TryGetValue(key, out Bounds b)) { b.Encapsulate(p); cells[key] = b; }
                else cells[key] = new Bounds(p, Vector3.zero);
            }
            parts.AddRange(cells.Values);
            return parts;
        }

        static int Index(float d, float size, int n) { return size > 0 ? Mathf.Min(n - 1, (int)(d / size * n)) : 0; }

        /// <summary>Replaces the `name` child of the parent with one box collider per part (parts in the cloud's local frame).</summary>
        internal static void Build(Transform cloud, Transform parent, string name, List<Bounds> parts, Material material)
        {
            Transform old = parent.Find(name);
            if (old != null)
                Object.DestroyImmediate(old.gameObject);
            GameObject root = new GameObject(name);
            root.transform.SetParent(parent, false);
            int i = 0;
            foreach (Bounds b in parts)
            {
                GameObject part = new GameObject(name + "_" + i++);
                part.transform.SetParent(root.transform, false);
                part.transform.position = cloud.TransformPoint(b.center);
                part.transform.rotation = cloud.rotation;
                BoxCollider box = part.AddComponent<BoxCollider>();
                box.size = Vector3.Max(b.size, Vector3.one * 0.001f);
            }
        }
    }
}

namespace Interact.PointCloud.URP
{
    /// <summary>Eye-dome lighting pass of the URP renderer (plain: nothing renders).</summary>
    public class EdlRendererFeature : ScriptableRendererFeature
    {
    }
}
