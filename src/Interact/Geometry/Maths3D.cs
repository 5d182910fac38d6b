using UnityEngine;

namespace Interact.Geometry
{
    /// <summary>
    /// Points, lines and planes helpers of the measure and snap tools.
    /// </summary>
    public static class Maths3D
    {
        private const float EPSILON = 1e-6f;

        public static Vector3 ProjectPointOnPlane(Vector3 p_planeNormal, Vector3 p_planePoint, Vector3 p_point)
        {
            Vector3 l_normal = p_planeNormal.normalized;
            return p_point - Vector3.Dot(p_point - p_planePoint, l_normal) * l_normal;
        }

        /// <summary>
        /// Closest point to p_point on the infinite line through p_linePoint along p_lineDirection.
        /// </summary>
        public static Vector3 GetClosestPointOnLine(Vector3 p_lineDirection, Vector3 p_linePoint, Vector3 p_point)
        {
            Vector3 l_direction = p_lineDirection.normalized;
            return p_linePoint + Vector3.Dot(p_point - p_linePoint, l_direction) * l_direction;
        }

        /// <summary>
        /// Closest point to p_point on the closed polygon p_corners (the last corner joins the
        /// first). p_distance is its distance and p_lineIndices receives the corner indices of the
        /// edge it lies on.
        /// </summary>
        public static Vector3 GetClosestPointToLines(Vector3 p_point, Vector3[] p_corners, out float p_distance, int[] p_lineIndices)
        {
            Vector3 l_closest = p_corners.Length > 0 ? p_corners[0] : p_point;
            p_distance = float.PositiveInfinity;
            for (int i = 0; i < p_corners.Length; i++)
            {
                int l_next = (i + 1) % p_corners.Length;
                Vector3 l_candidate = GetClosestPointOnSegment(p_point, p_corners[i], p_corners[l_next]);
                float l_distance = Vector3.Distance(p_point, l_candidate);
                if (l_distance < p_distance)
                {
                    p_distance = l_distance;
                    l_closest = l_candidate;
                    if (p_lineIndices != null && p_lineIndices.Length >= 2)
                    {
                        p_lineIndices[0] = i;
                        p_lineIndices[1] = l_next;
                    }
                }
            }
            return l_closest;
        }

        /// <summary>
        /// Whether p_point, projected on the polygon's plane of normal p_normal, lies inside the
        /// polygon (even-odd rule).
        /// </summary>
        public static bool IsPointInPolygon(Vector3 p_point, Vector3[] p_polygon, Vector3 p_normal)
        {
            if (p_polygon == null || p_polygon.Length < 3)
                return false;

            // 2D frame of the plane
            Vector3 l_normal = p_normal.normalized;
            Vector3 l_u = GetAnyPerpendicular(l_normal);
            Vector3 l_v = Vector3.Cross(l_normal, l_u);
            Vector2 ToPlane(Vector3 p) => new Vector2(Vector3.Dot(p - p_polygon[0], l_u), Vector3.Dot(p - p_polygon[0], l_v));

            Vector2 l_p = ToPlane(p_point);
            bool l_inside = false;
            for (int i = 0, j = p_polygon.Length - 1; i < p_polygon.Length; j = i++)
            {
                Vector2 l_a = ToPlane(p_polygon[i]);
                Vector2 l_b = ToPlane(p_polygon[j]);
                if ((l_a.y > l_p.y) != (l_b.y > l_p.y)
                    && l_p.x < (l_b.x - l_a.x) * (l_p.y - l_a.y) / (l_b.y - l_a.y) + l_a.x)
                    l_inside = !l_inside;
            }
            return l_inside;
        }

        /// <summary>
        /// Same or opposite directions; a zero vector is collinear with anything.
        /// </summary>
        public static bool AreVectorsCollinear(Vector3 p_first, Vector3 p_second)
        {
            return Vector3.Cross(p_first, p_second).sqrMagnitude <= EPSILON * Mathf.Max(p_first.sqrMagnitude * p_second.sqrMagnitude, EPSILON);
        }

        /// <summary>
        /// Planes of normals p_first and p_second are parallel when the normals' directions differ
        /// by no more than p_tolerance (1 - |cos|).
        /// </summary>
        public static bool ArePlanesParallel(Vector3 p_first, Vector3 p_second, float p_tolerance)
        {
            return 1f - Mathf.Abs(Vector3.Dot(p_first.normalized, p_second.normalized)) <= p_tolerance;
        }

        /// <summary>
        /// A unit vector perpendicular to p_vector.
        /// </summary>
        public static Vector3 GetAnyPerpendicular(Vector3 p_vector)
        {
            Vector3 l_other = Mathf.Abs(p_vector.normalized.y) < 0.9f ? Vector3.up : Vector3.right;
            return Vector3.Cross(p_vector, l_other).normalized;
        }

        private static Vector3 GetClosestPointOnSegment(Vector3 p_point, Vector3 p_start, Vector3 p_end)
        {
            Vector3 l_segment = p_end - p_start;
            float l_lengthSqr = l_segment.sqrMagnitude;
            if (l_lengthSqr < EPSILON * EPSILON)
                return p_start;
            float l_t = Mathf.Clamp01(Vector3.Dot(p_point - p_start, l_segment) / l_lengthSqr);
            return p_start + l_t * l_segment;
        }
    }
}
