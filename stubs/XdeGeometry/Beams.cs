// Stands in for the beam types and helpers of the native XdeGeometry library.
using UnityEngine;

namespace XdeGeometry
{
    /// <summary>
    /// A cable found on a mesh or built from a spline: its node positions and radius.
    /// </summary>
    public struct BeamDescription
    {
        public Vector3[] positions;
        public double radius;
    }

    /// <summary>
    /// A node frame of a beam: position and rotation.
    /// </summary>
    public struct Disp
    {
        public Vector3 pos;
        public Quaternion rot;

        public Disp(Vector3 p_pos, Quaternion p_rot)
        {
            pos = p_pos;
            rot = p_rot;
        }
    }

    public static class BeamUtils
    {
        /// <summary>
        /// One frame per node, its X axis along the beam (towards the next node; the last node
        /// keeps the last segment's direction). Each frame is the previous one turned by the
        /// smallest rotation onto the new direction, so the frames do not twist.
        /// </summary>
        public static Disp[] GenerateDisplacements(Vector3[] p_positions)
        {
            var l_result = new Disp[p_positions.Length];
            Quaternion l_rotation = Quaternion.identity;
            Vector3 l_previousDirection = Vector3.right;
            for (int i = 0; i < p_positions.Length; i++)
            {
                Vector3 l_direction = i + 1 < p_positions.Length ? p_positions[i + 1] - p_positions[i] : l_previousDirection;
                if (l_direction.sqrMagnitude > 1e-12f)
                {
                    l_direction.Normalize();
                    l_rotation = Quaternion.FromToRotation(l_previousDirection, l_direction) * l_rotation;
                    l_previousDirection = l_direction;
                }
                l_result[i] = new Disp(p_positions[i], l_rotation);
            }
            return l_result;
        }
    }
}
