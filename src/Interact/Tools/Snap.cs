/*
 * Turns a raycast hit on a mesh into a snap target: a mesh vertex, a circle, a point on an edge, a
 * point on a plane, the raw hit point, or null. GetSnapPoint first looks up the nearest mesh
 * vertex and the detected shape under the hit, then tests candidates by screen-space distance
 * against the shared threshold, in an order set by the shape type and the requested SnapType
 * flags. When a first snap point is given, edge snaps may instead land at that point's foot on the
 * edge. The static threshold is clamped to non-negative values and restored to its default at
 * startup.
 */
using System;
using System.Linq;
using Interact.Geometry;
using Interact.Simulation;
using UnityEngine;

namespace Interact.Tools
{
    public static class Snap
    {
        /// <summary>
        /// Default snap radius, compared with distances between camera WorldToScreenPoint results,
        /// so it is in screen units rather than world units.
        /// </summary>
        private const float k_DefaultThreshold = 12.0f;
        /// <summary>
        /// Added to the base threshold for vertex snaps, so with defaults a mesh vertex wins within
        /// 20 screen units while edge endpoints need 12.
        /// </summary>
        private const float k_VertexExtraThreshold = 8.0f;
        /// <summary>
        /// Fraction of half the face's smaller on-screen extent used as the plane edge band; see
        /// GetFaceThreshold.
        /// </summary>
        private const float k_MaxFaceThresholdRatio = 0.6f;

        /// <summary>
        /// Shared by every caller, so setting Threshold changes all later snaps.
        /// </summary>
        private static float s_threshold = k_DefaultThreshold;
        public static float Threshold
        {
            get => s_threshold;
            // Negative values clamp to zero, so a zero threshold only accepts screen distances of
            // exactly zero.
            set => s_threshold = Mathf.Max(0.0f, value);
        }

        /// <summary>
        /// Runs before the first scene loads, so the threshold returns to its default each time
        /// play mode starts, even when static fields would otherwise keep their last value.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            s_threshold = k_DefaultThreshold;
        }

        /// <summary>
        /// Snaps the hit point to the closest shape in screen space distance, with p_firstSnap to allow to snap perpendicular to the first point.
        /// The hit is snapped depending on (in order):
        /// 1. the circle shape (its vertex or the circle itself)
        /// 2. the vertex of the mesh
        /// 3. the perpendicular condition of 1st point (if applicable)
        /// 4. the edge of the axis or plane shape
        /// 5. the plane shape
        /// 6. the default point on the surface
        /// </summary>
        public static SnapPoint GetSnapPoint(
                                            UniversalRaycastHit p_hit,
                                            SnapPoint p_firstSnap,
                                            Camera p_camera,
                                            SnapType p_snapType = SnapType.DEFAULT)
        {
            // Fallback result: the raw hit point and ray origin tagged as VERTEX, with no shape
            // and a shape id of zero; returned whenever no rule below applies.
            var out_pointInfo = new SnapPoint
            {
                m_snapType = SnapType.VERTEX,
                m_point = p_hit.point,
                m_origin = p_hit.origin
            };

            // World position of the hit triangle's corner with the largest barycentric weight, or
            // positiveInfinity when the mesh or the hit cannot supply one.
            Vector3 penVertex = GetClosestVertex(p_hit);

            // Gives a null shape and id -1 when the hit has no readable MeshFilter mesh or no
            // triangle index, which leads to the fallback result.
            GetClosestShape(p_hit, out Shape closestShape, out int closestShapeId);

            // Circle:
            if (closestShape != null && closestShape.m_type == Shape.Type.CIRCLE)
            {
                // Circle data is stored in the hit object's local space; the radius is measured
                // after transforming, so object scale is included.
                Vector3 worldCenter = p_hit.transform.TransformPoint(closestShape.m_center);
                Vector3 worldStart = p_hit.transform.TransformPoint(closestShape.m_lines[0]);
                float worldRadius = Vector3.Distance(worldCenter, worldStart);
                Vector3 worldAxis = p_hit.transform.TransformDirection(closestShape.m_axis);

                Vector3 screenHit = p_camera.WorldToScreenPoint(p_hit.point);

                // Projects the hit onto the circle's plane and pushes it out to the radius; when
                // the hit projects onto the centre there is no direction, so the circle's start
                // point is used.
                Vector3 centerToHit = Maths3D.ProjectPointOnPlane(worldAxis, worldCenter, p_hit.point) - worldCenter;
                Vector3 closestPointOnCircle = centerToHit.sqrMagnitude > 1e-8f
                                                   ? worldCenter + centerToHit.normalized * worldRadius
                                                   : worldStart;
                Vector3 screenCircle = p_camera.WorldToScreenPoint(closestPointOnCircle);
                float distToCircle = Vector3.Distance(screenHit, screenCircle);

                // Near the rim, a finite mesh vertex wins over the circle; the test uses the
                // distance to the rim, not to the vertex. Equals compares components exactly, so
                // it rejects the positiveInfinity sentinel.
                if (p_snapType.HasFlag(SnapType.VERTEX) && distToCircle <= s_threshold
                    && !penVertex.Equals(Vector3.positiveInfinity))
                {
                    out_pointInfo = new SnapPoint
                    {
                        m_snapType = SnapType.VERTEX,
                        m_shapeId = closestShapeId,
                        m_point = penVertex,
                        m_shape = closestShape,
                    };
                }
                else if (p_snapType.HasFlag(SnapType.CIRCLE))
                {
                    // For a circle snap the point is the centre and the origin is the rim start,
                    // so callers receive centre, axis and radius rather than a rim point; if
                    // CIRCLE is not requested, the fallback stays.
                    out_pointInfo = new SnapPoint
                    {
                        m_snapType = SnapType.CIRCLE,
                        m_shapeId = closestShapeId,
                        m_point = worldCenter,
                        m_origin = worldStart,
                        m_axis = worldAxis,
                        m_radius = worldRadius,
                        m_shape = closestShape,
                    };
                }
            }
            else
            {
                // Screen positions of the hit and of the nearest vertex are computed once here for
                // the segment and plane tests below.
                Vector3 screenEyeHit = p_camera.WorldToScreenPoint(p_hit.point);
                Vector3 screenVertex = penVertex != Vector3.positiveInfinity
                                        ? p_camera.WorldToScreenPoint(penVertex)
                                        : Vector3.positiveInfinity;
                float distToVertex = penVertex != Vector3.positiveInfinity
                                        ? Vector3.Distance(screenEyeHit, screenVertex)
                                        : Mathf.Infinity;

                // Shapes that are neither segments nor planes, and hits with no shape, fall
                // through to the fallback result.
                if (closestShape != null)
                {
                    if (closestShape.m_type == Shape.Type.Segment)
                    {
                        // With neither EDGE nor VERTEX requested, a segment hit also falls through
                        // to the fallback.
                        if (p_snapType.HasFlag(SnapType.EDGE) || p_snapType.HasFlag(SnapType.VERTEX))
                        {
                            Vector3 worldStart = p_hit.transform.TransformPoint(closestShape.m_lines[0]);
                            Vector3 worldEnd = p_hit.transform.TransformPoint(closestShape.m_lines[1]);
                            // Segments use a fixed vertex radius of base threshold plus the extra,
                            // for example 12 + 8 = 20 with defaults.
                            float shapeThreshold = k_VertexExtraThreshold + s_threshold;

                            Vector3 screenStart = p_camera.WorldToScreenPoint(worldStart);
                            Vector3 screenEnd = p_camera.WorldToScreenPoint(worldEnd);
                            float distToStart = Vector3.Distance(screenStart, screenEyeHit);
                            float distToEnd = Vector3.Distance(screenEnd, screenEyeHit);
                            // Vertex snapping is tried first, so a vertex inside the enlarged
                            // radius beats any edge position.
                            if (p_snapType.HasFlag(SnapType.VERTEX)
                                && distToVertex <= shapeThreshold
                                && penVertex != Vector3.positiveInfinity)
                            {
                                return new SnapPoint
                                {
                                    m_snapType = SnapType.VERTEX,
                                    m_shapeId = closestShapeId,
                                    m_point = penVertex,
                                    m_shape = closestShape,
                                };
                            }
                            // A VERTEX-only request that missed the vertex returns null here
                            // rather than the fallback, so callers must handle a null result.
                            if (!p_snapType.HasFlag(SnapType.EDGE))
                            {
                                return null;
                            }

                            // With a first point, a perpendicular snap takes priority over
                            // endpoint snapping and plain projection whenever its angle test
                            // passes.
                            if (p_firstSnap != null)
                            {
                                SnapPoint out_secondSnapOnFirst = SnapPerpendicularly(p_hit, p_firstSnap, closestShapeId, closestShape);
                                if (out_secondSnapOnFirst != null) return out_secondSnapOnFirst;
                            }

                            // Snap to the area around the first or last vertex => snap to the first or last vertex
                            Vector3 closestVertex;
                            // Endpoints attract within the base threshold only; otherwise the hit
                            // is projected onto the infinite line through the endpoints, so the
                            // result can lie beyond either end.
                            if (distToStart <= s_threshold) closestVertex = worldStart;
                            else if (distToEnd <= s_threshold) closestVertex = worldEnd;
                            else closestVertex = GetClosestPointOnLine(p_hit.point, worldStart, worldEnd);

                            return new SnapPoint
                            {
                                m_snapType = SnapType.EDGE,
                                m_shapeId = closestShapeId,
                                m_point = closestVertex,
                                m_shape = closestShape,
                            };
                        }
                    }
                    else if (closestShape.m_type == Shape.Type.PLANE)
                    {
                        bool needPlane = p_snapType.HasFlag(SnapType.PLANE);
                        bool isValidVertex = penVertex != Vector3.positiveInfinity;
                        // Gives the plane's centre, corners and normal in world space; the corners
                        // form the polygon used for containment, the face threshold and edge
                        // distances.
                        ShapeDetectionManager.GetShapePartsInWorld(p_hit.transform, closestShape,
                                                                   out Vector3 shapeCenter,
                                                                   out var worldCorners,
                                                                   out Vector3 worldNormal);

                        // A zero-length hit normal is replaced by world up so the polygon test
                        // still has a direction.
                        Vector3 normal = p_hit.normal.sqrMagnitude > 1e-8f ? p_hit.normal.normalized : Vector3.up;
                        // Hits outside the detected polygon keep the fallback result, even when
                        // PLANE or EDGE is requested.
                        if (!Maths3D.IsPointInPolygon(p_hit.point, worldCorners, normal))
                        {
                            return out_pointInfo;
                        }

                        // On a plane the edge band shrinks with the face's on-screen size, so
                        // edges of a small face do not cover the whole face.
                        float faceThreshold = GetFaceThreshold(worldCorners, p_camera);
                        float vertexThreshold = k_VertexExtraThreshold + faceThreshold;

                        // The vertex radius here is built on the face threshold instead of the
                        // base threshold, so it also shrinks for small faces.
                        if (p_snapType.HasFlag(SnapType.VERTEX)
                         && isValidVertex
                         && distToVertex <= vertexThreshold)
                        {
                            return new SnapPoint
                            {
                                m_snapType = SnapType.VERTEX,
                                m_shapeId = closestShapeId,
                                m_point = penVertex,
                                m_shape = closestShape,
                            };
                        }

                        // Receives the indices into m_lines of the two corners bounding the
                        // polygon edge closest to the hit.
                        int[] mostInnerLineIndices = new int[2];
                        Vector3 closestToLines = Maths3D.GetClosestPointToLines(p_hit.point,
                                                                                 worldCorners,
                                                                                 out _,
                                                                                 mostInnerLineIndices);

                        // The screen distance from the hit to the nearest point on the polygon
                        // outline decides between edge and plane snapping.
                        float distToClosedLine = Vector3.Distance(p_camera.WorldToScreenPoint(closestToLines), screenEyeHit);
                        if (distToClosedLine <= faceThreshold)
                        {
                            if (p_firstSnap != null)
                            {
                                // These corners are passed in local space; SnapPerpendicularly
                                // transforms them with the hit transform.
                                Vector3 edgeStart = closestShape.m_lines[mostInnerLineIndices[0]];
                                Vector3 edgeEnd = closestShape.m_lines[mostInnerLineIndices[1]];
                                SnapPoint out_secondSnapOnFirst = SnapPerpendicularly(p_hit,
                                                                                       p_firstSnap,
                                                                                       closestShapeId,
                                                                                       closestShape,
                                                                                       p_edgeStart: edgeStart,
                                                                                       p_edgeEnd: edgeEnd);

                                if (out_secondSnapOnFirst != null) return out_secondSnapOnFirst;
                            }

                            Vector3 worldClosestPoint = closestToLines;
                            // Without EDGE, a hit near the outline continues to the plane test
                            // instead of snapping to the edge.
                            if (p_snapType.HasFlag(SnapType.EDGE))
                            {
                                return new SnapPoint
                                {
                                    m_snapType = SnapType.EDGE,
                                    m_shapeId = closestShapeId,
                                    m_point = worldClosestPoint,
                                    m_shape = closestShape,
                                };
                            }
                        }
                        // Projects the hit onto the plane through the shape centre with the hit
                        // normal and reports that normal as the axis; without PLANE or with a zero
                        // normal, the fallback is returned.
                        if (needPlane && p_hit.normal.sqrMagnitude > 1e-8f)
                        {
                            Vector3 normalDirection = p_hit.normal.normalized;
                            Vector3 shapePlaneOrigin = shapeCenter;
                            return new SnapPoint
                            {
                                m_snapType = SnapType.PLANE,
                                m_shapeId = closestShapeId,
                                m_point = Maths3D.ProjectPointOnPlane(normalDirection, shapePlaneOrigin, p_hit.point),
                                m_origin = p_hit.origin,
                                m_axis = normalDirection,
                                m_shape = closestShape,
                            };
                        }
                    }
                }
            }

            // Reached by circle hits, shapeless hits, unsupported shape types, and segments with
            // neither EDGE nor VERTEX requested.
            return out_pointInfo;
        }

        /// <summary>
        /// Returns an edge snap at the first point's foot on the target edge when the direction
        /// from the hit to the first point is within 5 degrees of perpendicular to the edge,
        /// otherwise null. Segments always use their own endpoints; other shapes must pass both
        /// local edge corners, since reading Value of an empty nullable throws.
        /// </summary>
        private static SnapPoint SnapPerpendicularly(UniversalRaycastHit p_hit,
                                                      SnapPoint p_firstSnap,
                                                      int p_shapeId,
                                                      Shape p_targetShape,
                                                      Vector3? p_edgeStart = null,
                                                      Vector3? p_edgeEnd = null)
        {
            if (p_targetShape.m_type == Shape.Type.Segment)
            {
                p_edgeStart = p_targetShape.m_lines[0];
                p_edgeEnd = p_targetShape.m_lines[1];
            }

            Vector3 worldStart = p_hit.transform.TransformPoint(p_edgeStart!.Value);
            Vector3 worldEnd = p_hit.transform.TransformPoint(p_edgeEnd!.Value);
            Vector3 edgeDir = (worldEnd - worldStart).normalized;
            // perpDir lies in the surface and across the edge; being perpendicular to edgeDir, it
            // does not change the later projection onto the edge.
            Vector3 perpDir = Vector3.Cross(p_hit.normal, edgeDir).normalized;
            // Vector3.Angle returns 0 to 180 degrees, so the 85 to 95 window accepts a first point
            // on either side of the edge.
            float angle = Vector3.Angle(p_firstSnap.m_point - p_hit.point, edgeDir);

            bool hasPerpendicularInterest = Mathf.Abs(angle) >= 85f && Mathf.Abs(angle) <= 95f;
            if (!hasPerpendicularInterest)
            {
                return null;
            }

            float distFromEdge = Vector3.Distance(p_firstSnap.m_point, p_hit.point);
            // Offsetting the first point along perpDir and projecting onto the edge line gives the
            // first point's own foot. Example: edge (0,0,0)-(10,0,0), normal (0,1,0), first
            // (3,0,5), hit (3.2,0,0): angle about 92 degrees, perpDir (0,0,-1), offset point about
            // (3,0,10), result (3,0,0).
            Vector3 worldClosestPoint = GetClosestPointOnLine(p_firstSnap.m_point + -perpDir * distFromEdge,
                                                              worldStart,
                                                              worldEnd);
            // The origin is set to the snapped point itself, not to the ray origin.
            return new SnapPoint
            {
                m_snapType = SnapType.EDGE,
                m_shapeId = p_shapeId,
                m_point = worldClosestPoint,
                m_origin = worldClosestPoint,
                m_shape = p_targetShape
            };
        }
        /// <summary>
        /// Projects onto the infinite line through the two points, without clamping to the segment
        /// between them.
        /// </summary>
        private static Vector3 GetClosestPointOnLine(Vector3 p_point, Vector3 p_start, Vector3 p_end)
        {
            Vector3 line = p_end - p_start;
            return p_start + Vector3.Project(p_point - p_start, line);
        }
        /// <summary>
        /// Returns the base threshold for missing or empty corners, or when any corner is at or
        /// behind the camera plane; otherwise scales with the face's screen rectangle, never above
        /// the base threshold.
        /// </summary>
        private static float GetFaceThreshold(Vector3[] p_points, Camera p_camera)
        {
            if (p_points == null || p_points.Length == 0)
            {
                return s_threshold;
            }

            Vector2 screenMin = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 screenMax = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            foreach (Vector3 worldPoint in p_points)
            {
                Vector3 screenPoint = p_camera.WorldToScreenPoint(worldPoint);
                if (screenPoint.z <= 0.0f)
                {
                    return s_threshold;
                }
                // The implicit conversion to Vector2 drops depth, so these bounds form the face's
                // 2D screen rectangle.
                screenMin = Vector2.Min(screenMin, screenPoint);
                screenMax = Vector2.Max(screenMax, screenPoint);
            }

            float screenWidth = screenMax.x - screenMin.x;
            float screenHeight = screenMax.y - screenMin.y;
            // Example: a face spanning 40 by 100 screen units gives 20, times 0.6 is 12, equal to
            // the default; a 20 by 100 face gives 6, halving its edge band.
            float maxScreenExtent = Mathf.Min(screenWidth, screenHeight) * 0.5f;
            return Mathf.Min(s_threshold, maxScreenExtent * k_MaxFaceThresholdRatio);
        }

        /// <summary>
        /// World distance from the hit point to the shape centre, after moving the centre out of
        /// the hit object's local space.
        /// </summary>
        private static float GetDistToShape(Shape p_shape, UniversalRaycastHit p_raycastHit)
        {
            Vector3 worldCenter = p_raycastHit.transform.gameObject.transform.TransformPoint(p_shape.m_center);
            return Vector3.Distance(p_raycastHit.point, worldCenter);
        }

        /// <summary>
        /// Outputs a null shape and id -1 whenever no shape can be found for the hit.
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
            // A missing shared mesh passes this check; only a mesh whose data is not CPU-readable
            // stops here.
            if (mesh != null && !mesh.isReadable)
            {
                p_shape = null;
                p_shapeId = -1;
                return;
            }

            Shape closestShape = null;
            int closestShapeId = -1;
            int closestFaceId = -1;
            // Hits built with triangle index -1, such as cable hits from UniversalRaycast, get no
            // shape.
            if (p_hit.triangleIndex != -1)
            {
                InteractPhysicsManager.TryGetInstance(out InteractPhysicsManager interactManager);
                ShapeDetectionManager shapeDetectionManager = interactManager.ShapeDetectionManager;
                // Shape detection for the mesh is run through the physics manager before the face
                // and shape under the hit are queried.
                shapeDetectionManager.ComputeForMesh(mesh, 5, 0.001f);
                shapeDetectionManager.GetClosestShape(p_hit.transform,
                                                      p_hit.point,
                                                      p_hit.triangleIndex,
                                                      ref closestFaceId,
                                                      ref closestShapeId);
                // The shape is fetched only when both a face id and a shape id were found.
                if (closestFaceId >= 0 && closestShapeId >= 0)
                {
                    closestShape = shapeDetectionManager.GetShape(closestFaceId, closestShapeId, mesh);
                }
            }

            p_shape = closestShape;
            p_shapeId = closestShapeId;
        }

        /// <summary>
        /// Returns positiveInfinity as a sentinel when there is no MeshFilter, no readable mesh
        /// whose first submesh is triangles, or no triangle index or barycentric coordinate.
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

            if (p_hit.triangleIndex == -1 || !p_hit.barycentricCoordinate.HasValue)
            {
                return Vector3.positiveInfinity;
            }

            int vertexIndex = GetClosestVertexIdx(p_hit.triangleIndex,
                                                   p_hit.barycentricCoordinate.Value,
                                                   mesh.triangles);
            // The chosen vertex is moved into world space so it can be compared with world hit
            // points and projected to screen.
            return p_hit.transform.TransformPoint(mesh.vertices[vertexIndex]);
        }

        private static int GetClosestVertexIdx(int p_triangleIndex,
                                                Vector3 p_barycentricCoordinate,
                                                int[] p_triangles)
        {
            Vector3 baryCentric = p_barycentricCoordinate;
            // Each triangle occupies three consecutive entries of the index array.
            int triStart = p_triangleIndex * 3;

            // Picks the corner with the largest barycentric weight, ties going to the later
            // corner. Example: (0.2, 0.5, 0.3) fails x > y, then y > z holds, so the second corner
            // is returned; (0.4, 0.4, 0.2) also returns the second.
            if (baryCentric.x > baryCentric.y)
            {
                return baryCentric.x > baryCentric.z ? p_triangles[triStart] : p_triangles[triStart + 2];
            }
            else
            {
                return baryCentric.y > baryCentric.z ? p_triangles[triStart + 1] : p_triangles[triStart + 2];
            }
        }

        /// <summary>
        /// DEFAULT leaves out PLANE, so plane snapping happens only when requested; ALL sets every
        /// bit, including unnamed ones.
        /// </summary>
        [Flags]
        public enum SnapType
        {
            EDGE = 1,
            CIRCLE = 2,
            VERTEX = 4,
            PLANE = 8,
            DEFAULT = EDGE | CIRCLE | VERTEX,
            ALL = ~0
        }



        /// <summary>
        /// Field meaning depends on m_snapType: for CIRCLE, m_point is the centre, m_origin the rim
        /// start, m_axis the axis and m_radius the radius; for PLANE, m_axis is the hit normal;
        /// unset fields keep their defaults.
        /// </summary>
        public class SnapPoint
        {
            /// <summary>
            /// Zero in the fallback result, where m_shape is null, so a zero id alone does not
            /// identify a shape.
            /// </summary>
            public int m_shapeId;
            public Vector3 m_point;
            public Vector3 m_origin;
            public Vector3 m_axis;
            public float m_radius;
            public SnapType m_snapType;
            public Shape m_shape;
        }
    }
}
