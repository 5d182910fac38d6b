// Stands in for the point-cloud SDK's tree components (xde.unity OctopclAbstractTree, OctopclTree, OctopclTreeServer, OctopclTreeWan, OctopclPointCloud) and its raycast/collision scenes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace xde.unity
{
    /// <summary>Hit of a ray on a point cloud.</summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform;
    }

    /// <summary>A cloud attached to a scene object; points are in the object's local frame.</summary>
    public abstract class OctopclAbstractTree : MonoBehaviour
    {
        /// <summary>Local minimum corner of the cloud.</summary>
        public Vector3 pc_origin;
        /// <summary>Local maximum corner of the cloud.</summary>
        public Vector3 pc_top;
        /// <summary>Size of the cloud's box.</summary>
        public Vector3 pc_extend;
        public ulong pointCount;

        [NonSerialized] internal PointSet cloud;
        /// <summary>File the points held were read from.</summary>
        [NonSerialized] string m_readFrom;

        /// <summary>File the cloud is read from, when it has one.</summary>
        internal virtual string SourcePath { get { return null; } }

        /// <summary>The points, read from the source file the first time they are asked for, and again when the tree is
        /// given another file (as the inspector's Import Database does).</summary>
        internal PointSet Cloud
        {
            get
            {
                string path = ResolvePath(SourcePath);
                if ((cloud == null || path != m_readFrom) && path != null && File.Exists(path))
                    Read(path);
                return cloud;
            }
        }

        internal void Read(string path)
        {
            SetCloud(PointSet.Read(path));
            m_readFrom = path;
        }

        internal static string ResolvePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            if (Path.IsPathRooted(path))
                return path;
            return Path.GetFullPath(Path.Combine(Directory.GetParent(Application.dataPath).FullName, path));
        }

        internal void SetCloud(PointSet set)
        {
            cloud = set;
            UpdateBounds();
        }

        internal void UpdateBounds()
        {
            Bounds b = cloud != null ? cloud.LocalBounds() : new Bounds(Vector3.zero, Vector3.zero);
            pc_origin = b.min;
            pc_top = b.max;
            pc_extend = b.size;
            pointCount = cloud != null ? (ulong)cloud.Count : 0;
        }

        internal Vector3 WorldPoint(int i) { return transform.TransformPoint(cloud.points[i]); }

        internal List<Vector3> WorldPoints()
        {
            List<Vector3> w = new List<Vector3>();
            if (Cloud != null)
                for (int i = 0; i < cloud.Count; i++)
                    w.Add(WorldPoint(i));
            return w;
        }

        /// <summary>Moves the object's origin to the centre of the cloud, the points staying where they are in the world.</summary>
        public void CenterOrigin()
        {
            if (Cloud == null || cloud.Count == 0)
                return;
            Vector3 center = (pc_origin + pc_top) / 2;
            for (int i = 0; i < cloud.Count; i++)
                cloud.points[i] -= center;
            transform.position = transform.TransformPoint(center);
            UpdateBounds();
        }

        /// <summary>Moves the object up or down so the lowest point of the cloud lies on the floor (world y = 0).</summary>
        public void AlignFloor()
        {
            if (Cloud == null || cloud.Count == 0)
                return;
            float lowest = float.MaxValue;
            for (int i = 0; i < cloud.Count; i++)
                lowest = Mathf.Min(lowest, WorldPoint(i).y);
            transform.position -= new Vector3(0, lowest, 0);
        }

        /// <summary>Writes the points kept to a new database and makes a scene object showing it.</summary>
        internal OctopclTreeServer ExportTo(string nameOrPath, Func<int, bool> keep)
        {
            string path = nameOrPath;
            if (!Path.IsPathRooted(path) || Path.GetExtension(path) != ".db")
            {
                string dir = SourcePath != null ? Path.GetDirectoryName(ResolvePath(SourcePath)) : Application.dataPath;
                path = Path.Combine(dir, nameOrPath + ".db");
            }
            PointSet subset = Cloud.Subset(keep);
            subset.Write(path);
            GameObject go = new GameObject(Path.GetFileNameWithoutExtension(path));
            go.transform.position = transform.position;
            go.transform.rotation = transform.rotation;
            go.transform.localScale = transform.localScale;
            OctopclTreeServer server = go.AddComponent<OctopclTreeServer>();
            server.filePath = path;
            server.Initialize();
            server.LoadFile();
            return server;
        }
    }

    /// <summary>A cloud kept whole in memory.</summary>
    public class OctopclTree : OctopclAbstractTree
    {
        public string filePath;
        internal override string SourcePath { get { return filePath; } }
    }

    /// <summary>A cloud read from its database file (the SDK streams it from an octree server; here it is read whole).</summary>
    [RequireComponent(typeof(OctopclAppearance))]
    public class OctopclTreeServer : OctopclAbstractTree
    {
        public string filePath;
        /// <summary>Points the streaming keeps on screen (kept only).</summary>
        public int pointBudget = 5000000;
        /// <summary>Memory the streaming may use, in MB (kept only).</summary>
        public int pointBudgetMem = 1024;

        internal override string SourcePath { get { return filePath; } }

        /// <summary>Forgets the points held, so LoadFile reads the database again.</summary>
        public void Initialize()
        {
            cloud = null;
        }

        /// <summary>Reads the database; logs an error when it is missing.</summary>
        public void LoadFile()
        {
            string path = ResolvePath(filePath);
            if (path == null || !File.Exists(path))
            {
                Debug.LogError("octopcl: database not found: " + filePath);
                return;
            }
            Read(path);
        }

        /// <summary>Rewrites the database with the points held.</summary>
        internal void Save()
        {
            if (cloud != null && !string.IsNullOrEmpty(filePath))
                cloud.Write(ResolvePath(filePath));
        }
    }

    /// <summary>A cloud streamed from a remote server (plain: nothing is streamed).</summary>
    public class OctopclTreeWan : OctopclAbstractTree
    {
        public string url;
    }

    /// <summary>A small cloud made by the processing components (voxels, results).</summary>
    public class OctopclPointCloud : OctopclAbstractTree
    {
    }

    /// <summary>Ray queries on every cloud of the scene; a point is hit when the ray passes within `resolution` of it.</summary>
    public class OctopclRaycastScene : MonoBehaviour
    {
        public float resolution = 0.05f;

        [NonSerialized] List<OctopclAbstractTree> m_trees;

        public void StartServer()
        {
            m_trees = new List<OctopclAbstractTree>(FindObjectsByType<OctopclAbstractTree>(FindObjectsSortMode.None));
        }

        List<OctopclAbstractTree> Trees
        {
            get
            {
                if (m_trees == null)
                    StartServer();
                m_trees.RemoveAll(t => t == null);
                return m_trees;
            }
        }

        /// <summary>Mean distance from a point to its nearest neighbour, over a sample of the scene's clouds.</summary>
        public float estimateResolution()
        {
            double sum = 0;
            int n = 0;
            foreach (OctopclAbstractTree tree in Trees)
            {
                List<Vector3> pts = tree.WorldPoints();
                if (pts.Count < 2) continue;
                int step = Math.Max(1, pts.Count / 200);
                for (int i = 0; i < pts.Count; i += step)
                {
                    float best = float.MaxValue;
                    for (int j = 0; j < pts.Count; j++)
                        if (j != i) best = Mathf.Min(best, (pts[i] - pts[j]).sqrMagnitude);
                    sum += Mathf.Sqrt(best);
                    n++;
                }
            }
            return n > 0 ? (float)(sum / n) : resolution;
        }

        /// <summary>The nearest hit on each cloud along the ray, nearest first.</summary>
        public RaycastHit[] Raycast(int callerId, Vector3 origin, Vector3 direction, float maxDistance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (OctopclAbstractTree tree in Trees)
            {
                if (!tree.gameObject.activeInHierarchy || tree.Cloud == null) continue;
                bool found = false;
                RaycastHit best = new RaycastHit { distance = float.MaxValue };
                for (int i = 0; i < tree.cloud.Count; i++)
                {
                    Vector3 p = tree.WorldPoint(i);
                    float t = Vector3.Dot(p - origin, dir);
                    if (t < 0 || t > maxDistance || t >= best.distance) continue;
                    if ((origin + dir * t - p).magnitude > resolution) continue;
                    best = new RaycastHit { point = p, normal = -dir, distance = t, transform = tree.transform };
                    found = true;
                }
                if (found) hits.Add(best);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        /// <summary>Hits along a polyline (a sampled curve): the segments are cast in order and the hits of the first segment that hits are returned, distances counted from the start of the curve.</summary>
        public RaycastHit[] Raycast(int callerId, Vector3[] points, float maxDistance = Mathf.Infinity)
        {
            float travelled = 0;
            for (int i = 0; points != null && i + 1 < points.Length && travelled <= maxDistance; i++)
            {
                Vector3 seg = points[i + 1] - points[i];
                float len = seg.magnitude;
                if (len <= 0) continue;
                RaycastHit[] hits = Raycast(callerId, points[i], seg, Mathf.Min(len, maxDistance - travelled));
                if (hits.Length > 0)
                {
                    for (int h = 0; h < hits.Length; h++)
                        hits[h].distance += travelled;
                    return hits;
                }
                travelled += len;
            }
            return new RaycastHit[0];
        }
    }

    /// <summary>Collision checks between clouds and OctopclMeshCollider meshes (settings kept; the checks run on the SDK's server, plain here).</summary>
    public class OctopclCollisionScene : MonoBehaviour
    {
        public float resolution = 0.05f;
        public int min_point_intersected = 1;
    }
}
