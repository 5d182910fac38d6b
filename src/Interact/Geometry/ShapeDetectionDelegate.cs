/*
 * Sends a Unity mesh to the native JointAxis manager and builds managed face and shape data from
 * the result. Compute uploads the mesh through ExportMesh, runs compute_FAG, then copies each
 * face's shapes (outline points, type, center, axis and radius) into Face and Shape objects. The
 * GetClosestShape overloads ask the same manager which face and shape lie nearest a point on a
 * given triangle, so they read state that Compute has filled.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Interact.Geometry
{
    static class ShapeDetectionDelegate
    {
        /// <summary>
        /// Returns one Face per native face in native order, so a list index is the face id used by
        /// GetShape and GetClosestShape.
        /// </summary>
        public static List<Face> Compute(Mesh p_mesh, System.IntPtr p_manager, int p_minCirclePrimitives, float p_proximityThreshold)
        {
            ExportMesh(p_mesh, p_manager);

            // These calls run in this order because compute_FAG uses the mesh and parameters
            // already set, and every getter below reads its result.
            XdeGeometry.JointAxis.set_params(p_manager, p_minCirclePrimitives);
            // The thread count is fixed at 8 here.
            XdeGeometry.JointAxis.set_number_of_threads(p_manager, 8);
            XdeGeometry.JointAxis.compute_FAG(p_manager);

            var retval = new List<Face>();

            int faceCount = XdeGeometry.JointAxis.get_FAG_face_count(p_manager);
            for (int faceId = 0; faceId < faceCount; faceId++)
            {
                retval.Add(new Face());
                var face = retval[faceId];

                int shapeCount = XdeGeometry.JointAxis.get_FAG_face_shape_count(p_manager, faceId);
                face.m_shapes = new Shape[shapeCount];
                for (int shapeId = 0; shapeId < shapeCount; shapeId++)
                {
                    face.m_shapes[shapeId] = new Shape();
                    var shape = face.m_shapes[shapeId];

                    int lineCount = XdeGeometry.JointAxis.get_FAG_face_shape_line_length(p_manager, faceId, shapeId);
                    shape.m_lines = new Vector3[lineCount];
                    // Pins the array so the native call can write the points straight into it
                    // without the garbage collector moving it; the handle is freed as soon as the
                    // call returns.
                    GCHandle lineHandle = GCHandle.Alloc(shape.m_lines, GCHandleType.Pinned);
                    XdeGeometry.JointAxis.get_FAG_face_shape_line(p_manager, faceId, shapeId, lineHandle.AddrOfPinnedObject());
                    lineHandle.Free();

                    XdeGeometry.JointAxis.Vector3 center = new XdeGeometry.JointAxis.Vector3();
                    XdeGeometry.JointAxis.Vector3 axis = new XdeGeometry.JointAxis.Vector3();
                    float radius = 0.0f;
                    int type = 0;
                    XdeGeometry.JointAxis.get_FAG_face_shape_params(p_manager, faceId, shapeId, ref type, ref center, ref axis, ref radius);
                    shape.m_center = new Vector3(center.x, center.y, center.z);
                    shape.m_axis = new Vector3(axis.x, axis.y, axis.z);
                    // The raw integer is cast without a range check.
                    shape.m_type = (Shape.Type)type;
                    shape.m_radius = radius;
                }
            }

            return retval;
        }

        /// <summary>
        /// Merges every triangle submesh into one index list and every line submesh into another,
        /// then passes both to the native manager. Submeshes of any other topology, such as quads
        /// or points, are left out of the upload.
        /// </summary>
        static void ExportMesh(Mesh p_mesh, System.IntPtr p_manager)
        {
            Vector3[] vertices = p_mesh.vertices;
            List<int> triangles = new List<int>();
            List<int> lines = new List<int>();

            // Indices are appended in submesh order, so the upload's triangles are every triangle
            // submesh's triangles taken in turn.
            for (int subMeshIndex = 0; subMeshIndex < p_mesh.subMeshCount; subMeshIndex++)
            {
                MeshTopology topology = p_mesh.GetTopology(subMeshIndex);
                if (topology == MeshTopology.Triangles)
                {
                    triangles.AddRange(p_mesh.GetTriangles(subMeshIndex));
                }
                else if (topology == MeshTopology.Lines)
                {
                    lines.AddRange(p_mesh.GetIndices(subMeshIndex));
                }
                else
                {
                    continue;
                }
            }

            var trianglesArray = triangles.ToArray();
            var linesArray = lines.ToArray();

            // The arrays stay pinned only while set_mesh runs and are freed after it returns.
            GCHandle verticesHandle = GCHandle.Alloc(vertices, GCHandleType.Pinned);
            GCHandle trianglesHandle = GCHandle.Alloc(trianglesArray, GCHandleType.Pinned);
            GCHandle linesHandle = GCHandle.Alloc(linesArray, GCHandleType.Pinned);

            // Counts are primitives, not indices: 12 triangle indices give 4 triangles and 6 line
            // indices give 3 segments. Vertices are sent in the mesh's local space.
            XdeGeometry.JointAxis.set_mesh(p_manager,
                                           p_mesh.GetInstanceID(),
                                           p_mesh.name,
                                           vertices.Length,
                                           verticesHandle.AddrOfPinnedObject(),
                                           trianglesArray.Length / 3,
                                           trianglesHandle.AddrOfPinnedObject(),
                                           linesArray.Length / 2,
                                           linesHandle.AddrOfPinnedObject());

            verticesHandle.Free();
            trianglesHandle.Free();
            linesHandle.Free();
        }

        /// <summary>
        /// Out-of-range ids throw, including the -1 that GetClosestShape leaves when it finds
        /// nothing.
        /// </summary>
        public static Shape GetShape(List<Face> p_faces, int p_faceId, int p_shapeId)
        {
            return p_faces[p_faceId].m_shapes[p_shapeId];
        }

        public static void GetClosestShape(RaycastHit p_hit, ref int p_faceId, ref int p_shapeId, System.IntPtr p_manager)
        {
            // Resetting the outputs first means an early return or a throw leaves both at -1.
            p_faceId = -1;
            p_shapeId = -1;

            if (p_manager == System.IntPtr.Zero)
            {
                throw new System.ArgumentNullException(nameof(p_manager));
            }

            // Unity gives -1 when the hit collider is not a mesh collider; this overload then
            // returns quietly, while the other overload throws.
            if (p_hit.triangleIndex < 0)
            {
                return;
            }

            // The uploaded vertices are in mesh-local space, so the world hit point is converted
            // into the hit object's local space before the query.
            Vector3 localPoint = p_hit.transform.InverseTransformPoint(p_hit.point);
            int faceId = XdeGeometry.JointAxis.get_FAG_triangle_face_id(p_manager, p_hit.triangleIndex);

            XdeGeometry.JointAxis.get_FAG_face_closest_shape(p_manager, faceId, localPoint.x, localPoint.y, localPoint.z, s_proximityThreshold, ref p_faceId, ref p_shapeId);
        }

        public static void GetClosestShape(Transform p_transform, Vector3 p_point, int p_triangleIndex, ref int p_faceId, ref int p_shapeId, System.IntPtr p_manager)
        {
            p_faceId = -1;
            p_shapeId = -1;

            if (p_manager == System.IntPtr.Zero)
            {
                throw new System.ArgumentNullException(nameof(p_manager));
            }

            if (p_triangleIndex < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(p_triangleIndex));
            }

            Vector3 localPoint = p_transform.InverseTransformPoint(p_point);
            int faceId = XdeGeometry.JointAxis.get_FAG_triangle_face_id(p_manager, p_triangleIndex);

            XdeGeometry.JointAxis.get_FAG_face_closest_shape(p_manager, faceId, localPoint.x, localPoint.y, localPoint.z, s_proximityThreshold, ref p_faceId, ref p_shapeId);
        }

        /// <summary>
        /// Distance limit for closest-shape queries, in the mesh's local units.
        /// </summary>
        private static readonly float s_proximityThreshold = 0.01f;
    }
}
