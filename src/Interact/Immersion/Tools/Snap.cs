/*
 * Picks a snapping target for a raycast hit on a mesh: a circle center, a point on an edge, or a
 * mesh vertex. GetSnapPoint asks the shape detection manager for the detected shape under the hit
 * and finds the barycentric-nearest vertex. It then branches on the shape type, using Threshold as
 * a pixel radius to decide whether the hit is near an edge or one of its endpoints. When a
 * previous snap is given, SnapPerpendicularly may replace the result with the point on the edge
 * nearest to that snap. Threshold is a static value shared by all callers.
 */
using System.Linq;
using UnityEngine;
using Interact.Geometry;

namespace Interact.Immersion.Tools
{
    public static class Snap
    {
        // GENERAL

        private const float k_DefaultThreshold = 30f;
        /// <summary>
        /// Negative values are clamped to 0. The value is compared with distances between
        /// Camera.WorldToScreenPoint results, so it is measured in pixels.
        /// </summary>
        public static float Threshold { get => s_threshold; set => s_threshold = Mathf.Max(0, value); }
        private static float s_threshold = k_DefaultThreshold;

        /// <summary>
        /// Runs at subsystem registration, so the threshold returns to 30 at each play start even
        /// when static state is kept between sessions.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            s_threshold = k_DefaultThreshold;
        }

        /// <summary>
        /// Only some cases fill every field. Circle snaps set origin, axis and radius;
        /// perpendicular snaps set m_origin to the point itself; the default result uses the hit
        /// origin.
        /// </summary>
        public class SnapPoint
        {
            public int m_shapeId;
            public Vector3 m_point;
            public Vector3 m_origin;
            public Vector3 m_axis;
            public float m_radius;
            public SnapType m_snapType;
            public Shape m_shape;
        }

        /// <summary>
        /// ALL is -1, so every bit is set and HasFlag returns true for each single type.
        /// </summary>
        [System.Flags]
        public enum SnapType
        {
            EDGE = 1 << 0,
            CIRCLE = 1 << 1,
            VERTEX = 1 << 2,
            ALL = -1,
        }

        // SNAP POINT GETTER

        public static SnapPoint GetSnapPoint(UniversalRaycastHit p_hit, SnapPoint p_firstSnap, Camera p_camera, SnapType p_snapType = SnapType.ALL)
        {
            // This is the fallback returned when nothing better applies: it is tagged VERTEX but
            // holds the raw hit point, not the closest vertex.
            SnapPoint result = new SnapPoint
            {
                m_snapType = SnapType.VERTEX,
                m_point = p_hit.point,
                m_origin = p_hit.origin
            };

            // Vector3.positiveInfinity when no vertex can be resolved; that value can end up in
            // VERTEX results below.
            Vector3 closestVertex = GetClosestVertex(p_hit);

            // Retrieve the shape from the mesh
            GetClosestShape(p_hit, out Shape closestShape, out int shapeId);

            // Circular shapes are resolved entirely inside this block and never reach the edge
            // logic.
            if (closestShape != null && closestShape.m_type == Shape.Type.CIRCULAR)
            {
                // Check if we are on the side or on the top

                Vector3 center = p_hit.transform.TransformPoint(closestShape.m_center);
                Vector3 edge0 = p_hit.transform.TransformPoint(closestShape.m_lines[0]);
                float radius = Vector3.Distance(center, edge0);
                float dist = GetDistToShape(closestShape, p_hit);
                // Rate is the hit's distance to the center as a percentage of the radius. With
                // radius 0.1 and distance 0.05 it is 50, which counts as the top and gives a
                // circle snap. At distance 0.1 it is 100, inside the 90 to 110 band, so the vertex
                // branch is taken; rates above 200 also take the vertex branch.
                float rate = dist * 100f / radius;
                Vector3 axis = p_hit.transform.TransformDirection(closestShape.m_axis);

                if ((rate >= 110 && rate <= 200) || (rate >= 0 && rate <= 90)) // We are at the top
                {
                    // If CIRCLE is not requested, a hit on the top keeps the fallback result.
                    if (p_snapType.HasFlag(SnapType.CIRCLE))
                    {
                        result = new SnapPoint
                        {
                            m_snapType = SnapType.CIRCLE,
                            m_shapeId = shapeId,
                            m_point = center,
                            m_origin = edge0,
                            m_axis = axis,
                            m_radius = radius,
                            m_shape = closestShape
                        };
                    }
                }
                else if (p_snapType.HasFlag(SnapType.VERTEX))
                {
                    result = new SnapPoint
                    {
                        m_snapType = SnapType.VERTEX,
                        m_shapeId = shapeId,
                        m_point = closestVertex,
                        m_shape = closestShape
                    };
                }

                return result;
            }

            // --- WITH POLYGON ---

            Vector3 screenPoint = p_camera.WorldToScreenPoint(p_hit.point);
            Vector3 screenVertex = p_camera.WorldToScreenPoint(closestVertex);
            float screenDistance = closestVertex != Vector3.positiveInfinity ? Vector3.Distance(screenPoint, screenVertex) : 0;

            if (closestShape != null)
            {   
                switch (closestShape.m_type)
                {
                    case Shape.Type.LINEAR:
                        {
                            // If neither EDGE nor VERTEX is requested, the switch breaks and the
                            // fallback result is returned.
                            if (p_snapType.HasFlag(SnapType.EDGE) || p_snapType.HasFlag(SnapType.VERTEX))
                            {
                                Vector3 edge0 = p_hit.transform.TransformPoint(closestShape.m_lines[0]);
                                Vector3 edge1 = p_hit.transform.TransformPoint(closestShape.m_lines[1]);

                                // A perpendicular snap relative to the previous snap, when it
                                // applies, overrides the endpoint and projection choice below.
                                if (p_firstSnap != null)
                                {
                                    SnapPoint result2 = SnapPerpendicularly(p_hit, p_firstSnap, shapeId, closestShape);
                                    if (result2 != null)
                                    {
                                        return result2;
                                    }
                                }

                                // We need to check if we are above the edge instead of a face to create a SnapPoint on the edge
                                Vector3 screenPointEdge0 = p_camera.WorldToScreenPoint(edge0);
                                Vector3 screenPointEdge1 = p_camera.WorldToScreenPoint(edge1);

                                float screenDistanceWithEdge0 = Vector3.Distance(screenPointEdge0, screenPoint);
                                float screenDistanceWithEdge1 = Vector3.Distance(screenPointEdge1, screenPoint);

                                Vector3 closestPointOnEdge;

                                // An endpoint within Threshold pixels of the hit wins over the
                                // projected point; edge0 is tested first, so edge0 is used when
                                // both endpoints are close.
                                if (screenDistanceWithEdge0 <= s_threshold)
                                {
                                    closestPointOnEdge = edge0;
                                }
                                else if (screenDistanceWithEdge1 <= s_threshold)
                                {
                                    closestPointOnEdge = edge1;
                                }
                                else
                                {
                                    // We didnt find any vertex next to the edge, we need to calculate the closest point on the edge
                                    closestPointOnEdge = GetClosestPointOnLine(p_hit.point, edge0, edge1);
                                }

                                // EDGE is preferred over VERTEX, so with ALL a linear shape yields
                                // the edge point; result2 cannot be null at the return, because
                                // one of the two flags holds here.
                                SnapPoint result2 = null;
                                if (p_snapType.HasFlag(SnapType.EDGE))
                                {
                                    result2 = new SnapPoint
                                    {
                                        m_snapType = SnapType.EDGE,
                                        m_shapeId = shapeId,
                                        m_point = closestPointOnEdge,
                                        m_shape = closestShape
                                    };
                                }
                                else if (p_snapType.HasFlag(SnapType.VERTEX))
                                {
                                    result2 = new SnapPoint
                                    {
                                        m_snapType = SnapType.VERTEX,
                                        m_shapeId = shapeId,
                                        m_point = closestVertex,
                                        m_shape = closestShape
                                    };
                                }
                                return result2;
                            }
                        }
                        break;
                    case Shape.Type.POLYGONAL:
                        {
                            // For polygons VERTEX takes precedence and returns at once, so with
                            // ALL the edge test below is skipped.
                            if (p_snapType.HasFlag(SnapType.VERTEX))
                            {
                                result = new SnapPoint
                                {
                                    m_snapType = SnapType.VERTEX,
                                    m_shapeId = shapeId,
                                    m_point = closestVertex,
                                    m_shape = closestShape
                                };
                                return result;
                            }

                            // We still need to check if the hit was on the edge rather than on the polygon face
                            ShapeDetectionManager.GetShapePartsInWorld(p_hit.transform, closestShape, out Vector3 _, out Vector3[] edges, out Vector3 _);

                            // Receives the indices into closestShape.m_lines of the two endpoints
                            // of the nearest edge, filled by GetClosestPointToLines.
                            int[] edgeIndices = new int[2];

                            Vector3 closestPointOnEdge = Maths3D.GetClosestPointToLines(p_hit.point, edges, out float __, edgeIndices);

                            // Edge snapping applies only when the nearest edge point is within
                            // Threshold pixels on screen; otherwise, or when EDGE is not
                            // requested, the fallback result is returned.
                            if (Vector3.Distance(p_camera.WorldToScreenPoint(closestPointOnEdge), screenPoint) <= s_threshold)
                            {
                                if (p_firstSnap != null)
                                {
                                    // These are the local-space m_lines entries;
                                    // SnapPerpendicularly converts them to world space itself.
                                    Vector3 edge0 = closestShape.m_lines[edgeIndices[0]];
                                    Vector3 edge1 = closestShape.m_lines[edgeIndices[1]];
                                    SnapPoint result2 = SnapPerpendicularly(p_hit, p_firstSnap, shapeId, closestShape, edge0, edge1);
                                    if (result2 != null)
                                    {
                                        return result2;
                                    }
                                }

                                Vector3 point = closestPointOnEdge;
                                if (p_snapType.HasFlag(SnapType.EDGE))
                                {
                                    return new SnapPoint
                                    {
                                        m_snapType = SnapType.EDGE,
                                        m_shapeId = shapeId,
                                        m_point = point,
                                        m_shape = closestShape
                                    };
                                }
                            }
                        }
                        break;
                }
            }

            return result;
        }

        // The currently selected edge has to be perpendicular to the first snap. We want to snap the edge where the projection of the next snap falls on.
        private static SnapPoint SnapPerpendicularly(UniversalRaycastHit p_hit, SnapPoint p_firstSnap, int p_shapeId, Shape p_targetShape, Vector3? p_edgeStart = null, Vector3? p_edgeEnd = null)
        {
            // Linear shapes use their first two lines as the edge and replace any endpoints passed
            // in; for other shapes both optional endpoints must be supplied, because .Value is
            // read below.
            if (p_targetShape.m_type == Shape.Type.LINEAR)
            {
                p_edgeStart = p_targetShape.m_lines[0];
                p_edgeEnd = p_targetShape.m_lines[1];
            }

            Vector3 edgeStart = p_hit.transform.TransformPoint(p_edgeStart.Value);
            Vector3 edgeEnd = p_hit.transform.TransformPoint(p_edgeEnd.Value);
            Vector3 targetEdgeDirection = (edgeEnd - edgeStart).normalized;

            // This vector lies in the surface plane and is perpendicular to the edge.
            Vector3 projectionNormal = Vector3.Cross(p_hit.normal, targetEdgeDirection).normalized;

            // Check if the source edge is perpendicular enough to the currently selected edge (5 deg of margin)
            float angle = Vector3.Angle(p_firstSnap.m_point - p_hit.point, targetEdgeDirection);

            // The direction from the hit to the first snap must be within 5 degrees of
            // perpendicular to the edge. Example: first snap (0,0,1), hit (0,0,0), edge from
            // (-1,0,0) to (1,0,0), normal up. The angle is 90 and projectionNormal is (0,0,-1), so
            // the offset point is (0,0,2); its projection onto the edge line gives (0,0,0).
            if (Mathf.Abs(angle) >= 85 && Mathf.Abs(angle) <= 95)
            {
                // Select the projected snap point using the normal of the surface
                float projectionDistance = Vector3.Distance(p_firstSnap.m_point, p_hit.point);

                Vector3 point = GetClosestPointOnLine(p_firstSnap.m_point + (-projectionNormal) * projectionDistance, edgeStart, edgeEnd);

                return new SnapPoint
                {
                    m_snapType = SnapType.EDGE,
                    m_shapeId = p_shapeId,
                    m_point = point,
                    m_origin = point,
                    m_shape = p_targetShape
                };
            }

            // Null tells the caller to fall back to its own edge or vertex choice.
            return null;
        }

        /// <summary>
        /// Projects onto the infinite line, so the result can lie past either end: start (0,0,0),
        /// end (2,0,0) and point (3,1,0) give (3,0,0). When start equals end, Vector3.Project
        /// returns zero and the result is start.
        /// </summary>
        private static Vector3 GetClosestPointOnLine(Vector3 p_point, Vector3 p_start, Vector3 p_end)
        {
            return p_start + Vector3.Project(p_point - p_start, p_end - p_start);
        }

        /// <summary>
        /// World-space distance from the hit point to the shape's center, in the same units as the
        /// radius that GetSnapPoint derives from edge0.
        /// </summary>
        private static float GetDistToShape(Shape p_shape, UniversalRaycastHit p_raycastHit)
        {
            Vector3 center = p_raycastHit.transform.gameObject.transform.TransformPoint(p_shape.m_center);
            return Vector3.Distance(p_raycastHit.point, center);
        }

        /// <summary>
        /// Outputs null and -1 when the object has no MeshFilter, the mesh is not readable, or the
        /// hit carries no triangle index.
        /// </summary>
        private static void GetClosestShape(UniversalRaycastHit p_hit, out Shape p_shape, out int p_shapeId)
        {
            MeshFilter meshFilter = p_hit.transform.gameObject.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                p_shape = null;
                p_shapeId = -1;
                return;
            }

            Mesh mesh = meshFilter.sharedMesh;
            if (mesh != null && !mesh.isReadable)
            {
                p_shape = null;
                p_shapeId = -1;
                return;
            }

            Shape closestShape = null;
            int inputMesh = -1, closestShapeId = -1;
            if (p_hit.triangleIndex != -1)
            {
                // Shape detection runs on the shared mesh before the lookup. The shape is fetched
                // only when both the mesh index and the shape id come back non-negative.
                Simulation.InteractPhysicsManager.TryGetInstance(out Simulation.InteractPhysicsManager interactPhysicsManager);
                ShapeDetectionManager shapeDetectionManager = interactPhysicsManager.ShapeDetectionManager;
                shapeDetectionManager.ComputeForMesh(mesh, 5, 0.001f);
                shapeDetectionManager.GetClosestShape(p_hit.transform, p_hit.point, p_hit.triangleIndex, ref inputMesh, ref closestShapeId);

                if (inputMesh >= 0 && closestShapeId >= 0)
                {
                    closestShape = shapeDetectionManager.GetShape(inputMesh, closestShapeId, mesh);
                }
            }

            p_shape = closestShape;
            p_shapeId = closestShapeId;
        }

        /// <summary>
        /// Vector3.positiveInfinity means no vertex in several cases: there is no MeshFilter or
        /// mesh, the mesh is unreadable, the first submesh is not triangles, or the hit has no
        /// triangle index or barycentric coordinate.
        /// </summary>
        private static Vector3 GetClosestVertex(UniversalRaycastHit p_hit)
        {
            MeshFilter meshFilter = p_hit.transform.gameObject.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                return Vector3.positiveInfinity;
            }

            Mesh mesh = meshFilter.sharedMesh;
            if (mesh == null || !mesh.isReadable || mesh.GetTopology(0) != MeshTopology.Triangles)
            {
                return Vector3.positiveInfinity;
            }

            if (p_hit.triangleIndex == -1 || p_hit.barycentricCoordinate == null)
            {
                return Vector3.positiveInfinity;
            }

            int closestVertexIdx = GetClosestVertexIdx(p_hit.triangleIndex, p_hit.barycentricCoordinate.Value, mesh.triangles);
            // The hit's transform converts the local vertex to world space.
            return p_hit.transform.TransformPoint(mesh.vertices[closestVertexIdx]);
        }

        /// <summary>
        /// Returns the mesh index of the triangle corner with the largest barycentric weight, where
        /// x, y and z map to corners 0, 1 and 2. For example, (0.6, 0.3, 0.1) picks corner 0. Ties
        /// go to the later corner: x equal to y and above z picks corner 1, and y equal to z and
        /// above x picks corner 2.
        /// </summary>
        private static int GetClosestVertexIdx(int p_triangleIndex, Vector3 p_barycentricCoordinate, int[] p_triangles)
        {
            Vector3 coordinates = p_barycentricCoordinate;
            int triangleStart = p_triangleIndex * 3;
            if (coordinates.x > coordinates.y)
            {
                if (coordinates.x > coordinates.z)
                {
                    return p_triangles[triangleStart];
                }
                else
                {
                    return p_triangles[triangleStart + 2];
                }
            }
            else
            {
                if (coordinates.y > coordinates.z)
                {
                    return p_triangles[triangleStart + 1];
                }
                else
                {
                    return p_triangles[triangleStart + 2];
                }
            }
        }
    }
}
