/*
 * At Awake, builds a two-vertex line mesh along direction, centred on the origin, and adds an
 * XdeMeshCollider whose dilation is the radius, so the collision shape is the segment inflated
 * into a capsule. The selection gizmo draws the same segment with a sphere at each end.
 * DefaultExecutionOrder(-10) runs it ahead of scripts at the default order.
 */
using UnityEngine;

namespace RalmeTor.Core
{
    [DefaultExecutionOrder(-10)]
    public class XdeCapsule : MonoBehaviour
    {
        public float radius = 0.5f;
        public float length = 1.0f;

        public Vector3 direction = Vector3.left;

        private void CreateCapsule()
        {
            MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
            if (meshFilter == null)
                meshFilter = gameObject.AddComponent<MeshFilter>();
            Mesh mesh = new Mesh();
            meshFilter.sharedMesh = mesh;

            Vector3[] vert = new Vector3[2];
            // Normalising keeps the magnitude of direction from scaling the segment.
            Vector3 dir = direction.normalized;
            // E.g. length 1 along Vector3.left gives end points (0.5, 0, 0) and (-0.5, 0, 0).
            vert[0] = -length * 0.5f * dir;
            vert[1] = -vert[0];

            mesh.vertices = vert;
            int[] ind = {0, 1};
            mesh.SetIndices(ind, MeshTopology.Lines, 0);
            // A cube whose side is length + radius, e.g. 1.5 for the defaults.
            mesh.bounds = new Bounds(Vector3.zero, (length + radius) * Vector3.one);

            XdeMeshCollider xdeMesh = gameObject.AddComponent<XdeMeshCollider>();
            // The collider gets the same mesh object that the MeshFilter shows.
            xdeMesh.dilation = radius;
            xdeMesh.mesh = mesh;
        }

        /// <summary>
        /// Adds a collider component each time Awake runs, reusing a pre-existing MeshFilter
        /// or adding one if none is present.
        /// </summary>
        private void Awake()
        {
            CreateCapsule();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Vector3 dir = direction.normalized;
            Vector3 vert0 = -length * 0.5f * dir;
            Vector3 vert1 = -vert0;

            Gizmos.DrawLine(transform.TransformPoint(vert0), transform.TransformPoint(vert1));

            Gizmos.DrawWireSphere(transform.TransformPoint(vert0), radius);
            Gizmos.DrawWireSphere(transform.TransformPoint(vert1), radius);
        }
    }
}
