// Stands in for the point-cloud SDK's processing components (xde.unity OctopclBoxCrop/BoxRemove, DistanceCrop/Remove, Cloud2Cloud/Cloud2Mesh distances and report, VoxelizeMesh, AmbientOcclusion, Plane/Sphere/Cylinder idealization).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using xde.unity.editor;

namespace xde.unity
{
    /// <summary>An oriented box in world space, shared by the box tools.</summary>
    public abstract class OctopclBox : MonoBehaviour
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        internal bool Contains(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (world - center);
            return Mathf.Abs(local.x) <= size.x / 2 && Mathf.Abs(local.y) <= size.y / 2 && Mathf.Abs(local.z) <= size.z / 2;
        }

        internal OctopclAbstractTree Tree { get { return GetComponent<OctopclAbstractTree>(); } }
    }

    /// <summary>Copies the points inside the box to a new database and scene object.</summary>
    public class OctopclBoxCrop : OctopclBox
    {
        public bool Export(string nameOrPath)
        {
            OctopclAbstractTree tree = Tree;
            if (tree == null || tree.Cloud == null)
            {
                Debug.LogError("octopcl: no point cloud to crop on " + name);
                return false;
            }
            return tree.ExportTo(nameOrPath, i => Contains(tree.WorldPoint(i))) != null;
        }
    }

    /// <summary>Removes the points inside the box from the cloud; Vacuum writes the database without them.</summary>
    public class OctopclBoxRemove : OctopclBox
    {
        public void Remove()
        {
            OctopclAbstractTree tree = Tree;
            if (tree == null || tree.Cloud == null)
                return;
            tree.SetCloud(tree.cloud.Subset(i => !Contains(tree.WorldPoint(i))));
        }

        public void Vacuum()
        {
            OctopclTreeServer server = GetComponent<OctopclTreeServer>();
            if (server != null)
                server.Save();
        }
    }

    /// <summary>Keeps (crop) or drops (remove) the points of a cloud lying within `distance` of the reference meshes.</summary>
    public abstract class OctopclDistanceTool : MonoBehaviour
    {
        public OctopclAbstractTree pointcloud;
        public GameObject reference;
        public float distance = 0.1f;

        internal OctopclTreeServer Export(string name, bool keepNear)
        {
            if (pointcloud == null || pointcloud.Cloud == null || reference == null)
            {
                Debug.LogError("octopcl: a point cloud and a reference mesh are needed");
                return null;
            }
            List<Vector3> tris = PclMath.WorldTriangles(new[] { reference });
            return pointcloud.ExportTo(name, i => (PclMath.DistanceToTriangles(pointcloud.WorldPoint(i), tris) <= distance) == keepNear);
        }
    }

    public class OctopclDistanceCrop : OctopclDistanceTool
    {
        public void Crop(string name) { Export(name, true); }
    }

    public class OctopclDistanceRemove : OctopclDistanceTool
    {
        public void Remove(string name) { Export(name, false); }
    }

    internal static class DistanceField
    {
        /// <summary>Stores the distances on the cloud and shows them through its OctopclFields.</summary>
        public static void Show(OctopclAbstractTree tree, float[] d)
        {
            tree.cloud.distances = d;
            OctopclFields fields = tree.GetComponent<OctopclFields>() ?? tree.gameObject.AddComponent<OctopclFields>();
            float min = float.MaxValue, max = 0;
            foreach (float v in d) { min = Mathf.Min(min, v); max = Mathf.Max(max, v); }
            fields._min_distance = d.Length > 0 ? min : 0;
            fields._max_distance = d.Length > 0 ? max : 0;
            fields.field = Field.Distance;
            fields.ShowDistanceColors();
        }

        public static bool Check(OctopclAbstractTree tree, string what)
        {
            if (tree != null && tree.Cloud != null)
                return true;
            Debug.LogError("octopcl: " + what + " is not set or has no points");
            return false;
        }
    }

    /// <summary>Distance from each point of the first cloud to the nearest point of the second.</summary>
    public class OctopclCloud2CloudDistance : MonoBehaviour
    {
        public OctopclAbstractTree pointcloud1;
        public OctopclAbstractTree pointcloud2;

        public void InitDefaultValues()
        {
            if (pointcloud1 == null)
                pointcloud1 = GetComponent<OctopclAbstractTree>();
        }

        public bool ImportPointCloud1() { return DistanceField.Check(pointcloud1, "point cloud 1"); }
        public bool ImportPointCloud2() { return DistanceField.Check(pointcloud2, "point cloud 2"); }

        public void Compute()
        {
            List<Vector3> target = pointcloud2.WorldPoints();
            float[] d = new float[pointcloud1.cloud.Count];
            for (int i = 0; i < d.Length; i++)
                d[i] = PclMath.NearestDistance(pointcloud1.WorldPoint(i), target);
            DistanceField.Show(pointcloud1, d);
        }
    }

    /// <summary>Distance from each point of a cloud to the nearest triangle of the meshes.</summary>
    public class OctopclCloud2MeshDistance : MonoBehaviour
    {
        public OctopclAbstractTree pointcloud;
        public GameObject[] meshes = new GameObject[0];

        [NonSerialized] List<Vector3> m_triangles;

        public void InitDefaultValues()
        {
            if (pointcloud == null)
                pointcloud = GetComponent<OctopclAbstractTree>();
        }

        public bool ImportMeshes()
        {
            m_triangles = PclMath.WorldTriangles(meshes);
            if (m_triangles.Count == 0)
                Debug.LogError("octopcl: no mesh to measure against");
            return m_triangles.Count > 0;
        }

        public bool ImportPointCloud() { return DistanceField.Check(pointcloud, "point cloud"); }

        public void ComputeDistance()
        {
            if (m_triangles == null || m_triangles.Count == 0 || pointcloud == null || pointcloud.Cloud == null)
                return;
            float[] d = new float[pointcloud.cloud.Count];
            for (int i = 0; i < d.Length; i++)
                d[i] = PclMath.DistanceToTriangles(pointcloud.WorldPoint(i), m_triangles);
            DistanceField.Show(pointcloud, d);
        }

        /// <summary>Puts a report component beside the cloud and computes it.</summary>
        public void Report()
        {
            if (pointcloud == null || pointcloud.Cloud == null || pointcloud.cloud.distances == null)
                return;
            OctopclCloud2MeshDistanceReport report = pointcloud.GetComponent<OctopclCloud2MeshDistanceReport>()
                ?? pointcloud.gameObject.AddComponent<OctopclCloud2MeshDistanceReport>();
            report.pointcloud = pointcloud;
            report.ComputeReport();
        }
    }

    /// <summary>Statistics of the cloud-to-mesh distances, written as text or HTML.</summary>
    public class OctopclCloud2MeshDistanceReport : MonoBehaviour
    {
        public OctopclAbstractTree pointcloud;
        public float VoxelSize = 0.01f;
        public float GridSizeMeshVoxelizedInterpolate = 0.01f;
        public string txt_report_file_path = "report.txt";
        public string html_report_file_path = "report.html";
        public int histogramBins = 10;

        public int count;
        public float min, max, mean, standardDeviation;
        public int[] histogram = new int[0];

        public void InitDefaultValues()
        {
            if (pointcloud == null)
                pointcloud = GetComponent<OctopclAbstractTree>();
            if (VoxelSize <= 0) VoxelSize = 0.01f;
            if (histogramBins < 1) histogramBins = 10;
        }

        public bool ImportPointCloud()
        {
            if (DistanceField.Check(pointcloud, "point cloud") && pointcloud.cloud.distances != null)
                return true;
            Debug.LogError("octopcl: compute the distances first");
            return false;
        }

        public void ComputeReport()
        {
            float[] d = pointcloud.cloud.distances;
            count = d.Length;
            min = float.MaxValue; max = 0;
            double sum = 0, sq = 0;
            foreach (float v in d) { min = Mathf.Min(min, v); max = Mathf.Max(max, v); sum += v; sq += (double)v * v; }
            if (count == 0) { min = 0; mean = 0; standardDeviation = 0; histogram = new int[0]; return; }
            mean = (float)(sum / count);
            standardDeviation = (float)Math.Sqrt(Math.Max(0, sq / count - (double)mean * mean));
            histogram = new int[Math.Max(1, histogramBins)];
            foreach (float v in d)
            {
                int b = max > min ? (int)((v - min) / (max - min) * histogram.Length) : 0;
                histogram[Math.Min(histogram.Length - 1, b)]++;
            }
        }

        string Bin(int i)
        {
            float w = (max - min) / histogram.Length;
            return string.Format(CultureInfo.InvariantCulture, "[{0:0.####}, {1:0.####}]", min + i * w, min + (i + 1) * w);
        }

        public void ExportTxtReport(string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Cloud to mesh distance report: " + (pointcloud != null ? pointcloud.name : ""));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "points {0}\nmin {1}\nmax {2}\nmean {3}\nstandard deviation {4}", count, min, max, mean, standardDeviation));
            for (int i = 0; i < histogram.Length; i++)
                sb.AppendLine(Bin(i) + " " + histogram[i]);
            File.WriteAllText(path, sb.ToString());
        }

        public void ExportHtmlReport(string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<html><body><h1>Cloud to mesh distance report: " + (pointcloud != null ? pointcloud.name : "") + "</h1><table>");
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<tr><td>points</td><td>{0}</td></tr><tr><td>min</td><td>{1}</td></tr><tr><td>max</td><td>{2}</td></tr><tr><td>mean</td><td>{3}</td></tr><tr><td>standard deviation</td><td>{4}</td></tr>", count, min, max, mean, standardDeviation));
            sb.AppendLine("</table><table>");
            for (int i = 0; i < histogram.Length; i++)
                sb.AppendLine("<tr><td>" + Bin(i) + "</td><td>" + histogram[i] + "</td></tr>");
            sb.AppendLine("</table></body></html>");
            File.WriteAllText(path, sb.ToString());
        }
    }

    /// <summary>Turns the meshes under the object into a cloud of occupied voxel centres.</summary>
    public class OctopclVoxelizeMesh : MonoBehaviour
    {
        public GameObject mesh;
        public float voxelSize = 0.05f;

        public void InitDefaultValues()
        {
            if (mesh == null) mesh = gameObject;
            if (voxelSize <= 0) voxelSize = 0.05f;
        }

        public void Compute()
        {
            List<Vector3> tris = PclMath.WorldTriangles(new[] { mesh });
            HashSet<Vector3Int> cells = new HashSet<Vector3Int>();
            float step = voxelSize / 2;
            for (int t = 0; t + 2 < tris.Count; t += 3)
            {
                Vector3 a = tris[t], b = tris[t + 1], c = tris[t + 2];
                int n = Mathf.Max(1, (int)Math.Ceiling(Mathf.Max((b - a).magnitude, (c - a).magnitude, (c - b).magnitude) / step));
                for (int i = 0; i <= n; i++)
                    for (int j = 0; i + j <= n; j++)
                    {
                        Vector3 p = a + (b - a) * ((float)i / n) + (c - a) * ((float)j / n);
                        cells.Add(new Vector3Int(Mathf.FloorToInt(p.x / voxelSize), Mathf.FloorToInt(p.y / voxelSize), Mathf.FloorToInt(p.z / voxelSize)));
                    }
            }
            PointSet set = new PointSet();
            foreach (Vector3Int cell in cells)
                set.Add(((Vector3)cell + Vector3.one * 0.5f) * voxelSize, Color.white);
            GameObject go = new GameObject(mesh.name + "_voxels");
            go.AddComponent<OctopclPointCloud>().SetCloud(set);
        }
    }

    /// <summary>Ambient occlusion of the cloud's points (plain: its settings are kept, nothing is computed).</summary>
    public class OctopclAmbientOcclusion : MonoBehaviour
    {
        public int directions = 16;

        public void InitDefaultValues()
        {
            if (directions < 1) directions = 16;
        }

        public void Compute()
        {
            Debug.LogWarning("octopcl: ambient occlusion is not computed by this stand-in");
        }
    }

    /// <summary>Least-squares fit of a primitive to a cloud; the fitted primitive is added to the scene.</summary>
    public abstract class OctopclIdealization : MonoBehaviour
    {
        public OctopclAbstractTree pointcloud;
        /// <summary>Root mean square distance of the points to the fitted shape.</summary>
        public float rmsError;

        [NonSerialized] internal List<Vector3> m_points;

        public void InitDefaultValues()
        {
            if (pointcloud == null)
                pointcloud = GetComponent<OctopclAbstractTree>();
        }

        public bool ImportPointCloud()
        {
            if (!DistanceField.Check(pointcloud, "point cloud"))
                return false;
            m_points = pointcloud.WorldPoints();
            return m_points.Count >= 4;
        }

        internal GameObject Primitive(PrimitiveType type, string suffix, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = pointcloud.name + suffix;
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.transform.localScale = scale;
            return go;
        }
    }

    public class OctopclPlaneIdealization : OctopclIdealization
    {
        public Vector3 center;
        public Vector3 normal;

        public void Compute()
        {
            center = PclMath.Centroid(m_points);
            PclMath.PrincipalAxes(m_points, center, out Vector3[] axes, out float[] variances);
            normal = axes[2];
            float u = 0, v = 0;
            double err = 0;
            foreach (Vector3 p in m_points)
            {
                Vector3 d = p - center;
                u = Mathf.Max(u, Mathf.Abs(Vector3.Dot(d, axes[0])));
                v = Mathf.Max(v, Mathf.Abs(Vector3.Dot(d, axes[1])));
                err += Mathf.Pow(Vector3.Dot(d, normal), 2);
            }
            rmsError = (float)Math.Sqrt(err / m_points.Count);
            Primitive(PrimitiveType.Cube, "_plane", center, Quaternion.LookRotation(axes[1], normal), new Vector3(2 * u, 0.001f, 2 * v));
        }
    }

    public class OctopclSphereIdealization : OctopclIdealization
    {
        public Vector3 center;
        public float radius;

        public void Compute()
        {
            // x²+y²+z² = 2ax + 2by + 2cz + d, solved by the normal equations.
            double[,] m = new double[4, 4];
            double[] r = new double[4];
            foreach (Vector3 p in m_points)
            {
                double[] row = { 2 * p.x, 2 * p.y, 2 * p.z, 1 };
                double rhs = p.sqrMagnitude;
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++) m[i, j] += row[i] * row[j];
                    r[i] += row[i] * rhs;
                }
            }
            double[] x = PclMath.Solve(m, r);
            if (x == null) { Debug.LogError("octopcl: the points do not define a sphere"); return; }
            center = new Vector3((float)x[0], (float)x[1], (float)x[2]);
            radius = (float)Math.Sqrt(Math.Max(0, x[3] + center.sqrMagnitude));
            double err = 0;
            foreach (Vector3 p in m_points) err += Math.Pow((p - center).magnitude - radius, 2);
            rmsError = (float)Math.Sqrt(err / m_points.Count);
            Primitive(PrimitiveType.Sphere, "_sphere", center, Quaternion.identity, Vector3.one * 2 * radius);
        }
    }

    public class OctopclCylinderIdealization : OctopclIdealization
    {
        public Vector3 center;
        public Vector3 axis;
        public float radius;
        public float length;

        public void Compute()
        {
            // The axis is the direction of largest spread; the section is a circle fitted in the plane across it.
            Vector3 c = PclMath.Centroid(m_points);
            PclMath.PrincipalAxes(m_points, c, out Vector3[] axes, out float[] variances);
            axis = axes[0];
            Vector3 e1 = axes[1], e2 = axes[2];
            double[,] m = new double[3, 3];
            double[] r = new double[3];
            float tmin = float.MaxValue, tmax = float.MinValue;
            foreach (Vector3 p in m_points)
            {
                Vector3 d = p - c;
                float t = Vector3.Dot(d, axis);
                tmin = Mathf.Min(tmin, t); tmax = Mathf.Max(tmax, t);
                double u = Vector3.Dot(d, e1), v = Vector3.Dot(d, e2);
                double[] row = { 2 * u, 2 * v, 1 };
                double rhs = u * u + v * v;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++) m[i, j] += row[i] * row[j];
                    r[i] += row[i] * rhs;
                }
            }
            double[] x = PclMath.Solve(m, r);
            if (x == null) { Debug.LogError("octopcl: the points do not define a cylinder"); return; }
            radius = (float)Math.Sqrt(Math.Max(0, x[2] + x[0] * x[0] + x[1] * x[1]));
            length = tmax - tmin;
            center = c + e1 * (float)x[0] + e2 * (float)x[1] + axis * ((tmin + tmax) / 2);
            double err = 0;
            foreach (Vector3 p in m_points)
            {
                Vector3 d = p - center;
                err += Math.Pow((d - axis * Vector3.Dot(d, axis)).magnitude - radius, 2);
            }
            rmsError = (float)Math.Sqrt(err / m_points.Count);
            Primitive(PrimitiveType.Cylinder, "_cylinder", center, Quaternion.FromToRotation(Vector3.up, axis), new Vector3(2 * radius, length / 2, 2 * radius));
        }
    }
}
