// Stands in for the point-cloud SDK's cysario modules: meshing (cysario.unity OctopclMeshing), convex decomposition and registration (cysario.unity.editor).
using System;
using System.Collections.Generic;
using UnityEngine;
using xde.unity;

namespace cysario.unity
{
    /// <summary>Surface reconstruction of a cloud (plain: the settings are kept, no surface is built).</summary>
    public class OctopclMeshing : MonoBehaviour
    {
        public enum MeshingMethod { PoissonSurfaceReconstruction, OctopclMesher }

        public OctopclAbstractTree pointcloud;
        public MeshingMethod Method = MeshingMethod.OctopclMesher;
        [HideInInspector] public float _StepAngleORScale = 1f;
        [HideInInspector] public int _Depth = 8;
        [HideInInspector] public float _RelativeDensity = 0.5f;

        public bool ImportPointCloud()
        {
            if (pointcloud == null)
                pointcloud = GetComponent<OctopclAbstractTree>();
            if (pointcloud != null && pointcloud.Cloud != null)
                return true;
            Debug.LogError("octopcl: no point cloud to mesh");
            return false;
        }

        public void Compute()
        {
            Debug.LogWarning("octopcl: meshing is not done by this stand-in");
        }
    }
}

namespace cysario.unity.editor
{
    /// <summary>Splits the space a cloud occupies into convex parts. Stand-in: the cloud's box is cut into a coarse grid
    /// and each occupied cell becomes one box (a BoxCollider on a child of the `convex_name` object).</summary>
    public class OctopclConvexDecomposition : MonoBehaviour
    {
        public const string convex_name = "Convexes";

        public OctopclAbstractTree pointcloud;
        public Material material;
        public bool async;
        public int cellsPerAxis = 4;

        [NonSerialized] List<Bounds> m_parts;

        public void Init()
        {
            if (pointcloud == null)
                pointcloud = GetComponent<OctopclAbstractTree>();
            m_parts = null;
        }

        public void Run()
        {
            m_parts = Interact.PointCloud.ConvexDecomposition.Cells(pointcloud, Mathf.Max(1, cellsPerAxis));
        }

        public bool IsFinished() { return m_parts != null; }

        public float Progress() { return m_parts != null ? 100f : 0f; }

        public void ImportConvexes()
        {
            if (m_parts == null)
                return;
            Interact.PointCloud.ConvexDecomposition.Build(pointcloud.transform, transform, convex_name, m_parts, material);
        }
    }

    /// <summary>Registration from four picked point pairs (plain: not computed).</summary>
    public class OctopclFourPointsRegistration : MonoBehaviour
    {
        public OctopclAbstractTree source;
        public OctopclAbstractTree target;

        public void InitDefaultValues()
        {
            if (source == null) source = GetComponent<OctopclAbstractTree>();
        }

        public void Compute() { Debug.LogWarning("octopcl: registration is not done by this stand-in"); }
    }

    /// <summary>Global registration of one cloud on another (plain: not computed).</summary>
    public class OctopclGlobalRegistration : MonoBehaviour
    {
        public OctopclAbstractTree source;
        public OctopclAbstractTree target;

        public void InitDefaultValues()
        {
            if (source == null) source = GetComponent<OctopclAbstractTree>();
        }

        public void Compute() { Debug.LogWarning("octopcl: registration is not done by this stand-in"); }
    }
}
