using System;
using System.Collections.Generic;
using UnityEngine;

namespace Interact.Geometry
{
    /// <summary>
    /// Shape detection of this object's mesh (the mesh collider's, else the mesh filter's),
    /// computed on the first query.
    /// </summary>
    public class ShapeDetection : MonoBehaviour
    {
        [Tooltip("Fewest segments an outline needs to be taken for a circle")]
        [SerializeField]
        private int m_minCirclePrimitives = 5;

        [SerializeField]
        private float m_proximityThreshold = 0.001f;

        private IntPtr m_manager = IntPtr.Zero;
        private List<Face> m_faces;

        /// <summary>
        /// Face and shape ids of the shape closest to p_point on triangle p_triangleIndex; both
        /// stay -1 when there is no mesh or nothing is close.
        /// </summary>
        public void GetClosestShape(Vector3 p_point, Collider p_collider, int p_triangleIndex, ref int p_faceId, ref int p_shapeId)
        {
            p_faceId = -1;
            p_shapeId = -1;
            if (p_triangleIndex < 0 || !Compute(p_collider))
                return;

            ShapeDetectionDelegate.GetClosestShape(transform, p_point, p_triangleIndex, ref p_faceId, ref p_shapeId, m_manager);
        }

        public Shape GetShape(int p_faceId, int p_shapeId)
        {
            return m_faces == null ? null : ShapeDetectionDelegate.GetShape(m_faces, p_faceId, p_shapeId);
        }

        private bool Compute(Collider p_collider)
        {
            if (m_faces != null)
                return true;

            Mesh l_mesh = p_collider is MeshCollider l_meshCollider ? l_meshCollider.sharedMesh : null;
            if (l_mesh == null && TryGetComponent(out MeshFilter l_meshFilter))
                l_mesh = l_meshFilter.sharedMesh;
            if (l_mesh == null)
                return false;

            m_manager = XdeGeometry.JointAxis.create_manager();
            m_faces = ShapeDetectionDelegate.Compute(l_mesh, m_manager, m_minCirclePrimitives, m_proximityThreshold);
            return true;
        }

        private void OnDestroy()
        {
            if (m_manager != IntPtr.Zero)
                XdeGeometry.JointAxis.delete_manager(m_manager);
            m_manager = IntPtr.Zero;
            m_faces = null;
        }
    }
}
