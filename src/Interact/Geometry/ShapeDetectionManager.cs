using System;
using System.Collections.Generic;
using UnityEngine;

namespace Interact.Geometry
{
    /// <summary>
    /// Shape detection of the scene's meshes, computed once per mesh. Each mesh keeps its own
    /// native manager, since the native side answers queries on the mesh it was last given.
    /// </summary>
    public class ShapeDetectionManager : MonoBehaviour
    {
        private class MeshShapes
        {
            public IntPtr m_manager;
            public List<Face> m_faces;
        }

        private readonly Dictionary<Mesh, MeshShapes> m_meshes = new Dictionary<Mesh, MeshShapes>();

        public bool IsComputedForMesh(Mesh p_mesh)
        {
            return p_mesh != null && m_meshes.ContainsKey(p_mesh);
        }

        /// <summary>
        /// Does nothing for a mesh already computed, whatever the parameters.
        /// </summary>
        public void ComputeForMesh(Mesh p_mesh, int p_minCirclePrimitives, float p_proximityThreshold)
        {
            if (p_mesh == null || IsComputedForMesh(p_mesh))
                return;

            IntPtr l_manager = XdeGeometry.JointAxis.create_manager();
            m_meshes[p_mesh] = new MeshShapes
            {
                m_manager = l_manager,
                m_faces = ShapeDetectionDelegate.Compute(p_mesh, l_manager, p_minCirclePrimitives, p_proximityThreshold),
            };
        }

        /// <summary>
        /// Empty for a mesh not computed yet.
        /// </summary>
        public List<Face> GetFaces(Mesh p_mesh)
        {
            return p_mesh != null && m_meshes.TryGetValue(p_mesh, out MeshShapes l_shapes) ? l_shapes.m_faces : new List<Face>();
        }

        public Shape GetShape(int p_faceId, int p_shapeId, Mesh p_mesh)
        {
            if (p_mesh == null || !m_meshes.TryGetValue(p_mesh, out MeshShapes l_shapes))
                return null;
            return ShapeDetectionDelegate.GetShape(l_shapes.m_faces, p_faceId, p_shapeId);
        }

        /// <summary>
        /// Face and shape ids of the shape closest to the hit, on the mesh of the hit object's
        /// MeshFilter; both stay -1 when that mesh was not computed or nothing is close.
        /// </summary>
        public void GetClosestShape(RaycastHit p_hit, ref int p_faceId, ref int p_shapeId)
        {
            p_faceId = -1;
            p_shapeId = -1;
            if (TryGetManager(p_hit.transform, out IntPtr l_manager))
                ShapeDetectionDelegate.GetClosestShape(p_hit, ref p_faceId, ref p_shapeId, l_manager);
        }

        public void GetClosestShape(Transform p_transform, Vector3 p_point, int p_triangleIndex, ref int p_faceId, ref int p_shapeId)
        {
            p_faceId = -1;
            p_shapeId = -1;
            if (p_triangleIndex >= 0 && TryGetManager(p_transform, out IntPtr l_manager))
                ShapeDetectionDelegate.GetClosestShape(p_transform, p_point, p_triangleIndex, ref p_faceId, ref p_shapeId, l_manager);
        }

        /// <summary>
        /// The shape's outline, center and axis (the plane normal for a plane) in world space.
        /// </summary>
        public static void GetShapePartsInWorld(Transform p_transform, Shape p_shape, out Vector3 p_center, out Vector3[] p_corners, out Vector3 p_normal)
        {
            p_center = p_transform.TransformPoint(p_shape.m_center);
            p_normal = p_transform.TransformDirection(p_shape.m_axis).normalized;
            p_corners = new Vector3[p_shape.m_lines?.Length ?? 0];
            for (int i = 0; i < p_corners.Length; i++)
                p_corners[i] = p_transform.TransformPoint(p_shape.m_lines[i]);
        }

        private bool TryGetManager(Transform p_transform, out IntPtr p_manager)
        {
            p_manager = IntPtr.Zero;
            MeshFilter l_meshFilter = p_transform != null ? p_transform.GetComponent<MeshFilter>() : null;
            if (l_meshFilter == null || l_meshFilter.sharedMesh == null
                || !m_meshes.TryGetValue(l_meshFilter.sharedMesh, out MeshShapes l_shapes))
                return false;

            p_manager = l_shapes.m_manager;
            return true;
        }

        private void OnDestroy()
        {
            foreach (MeshShapes l_shapes in m_meshes.Values)
                XdeGeometry.JointAxis.delete_manager(l_shapes.m_manager);
            m_meshes.Clear();
        }
    }
}
