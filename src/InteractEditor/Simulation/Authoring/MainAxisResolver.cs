using System.Collections.Generic;
using UnityEngine;

namespace InteractEditor.Simulation.Authoring
{
    /// <summary>
    /// Finds the main axis of a body among the axes of its cylindrical faces (world space): the line
    /// that the most faces share. Used to guess the axis of a new hinge joint.
    /// </summary>
    public static class MainAxisResolver
    {
        /// <summary>
        /// The axis of one cylindrical face.
        /// </summary>
        public class Axis
        {
            public Vector3 Center { get; set; }
            public Vector3 Direction { get; set; }
            public float Radius { get; set; }
        }

        public class Result
        {
            /// <summary>
            /// The axis standing for the best line, or null when there was no usable axis.
            /// </summary>
            public Axis BestAxis { get; set; }

            /// <summary>
            /// The axes lying on the best line, the best one included.
            /// </summary>
            public List<Axis> Coaxial { get; } = new List<Axis>();
        }

        // Two axes are parallel within one degree.
        private const float PARALLEL_COSINE = 0.9998477f;
        // A center lies on a line within 1 mm, or 1 % of the face radius for large faces.
        private const float MIN_DISTANCE_TOLERANCE = 0.001f;
        private const float RELATIVE_DISTANCE_TOLERANCE = 0.01f;

        /// <summary>
        /// Compares every axis with every other one. The best line is the one with the most faces on it;
        /// on a tie, the one whose faces have the largest total radius.
        /// </summary>
        public static Result ResolveBruteForce(List<Axis> p_axes)
        {
            var result = new Result();
            if (p_axes == null)
            {
                return result;
            }

            float bestRadius = 0f;
            foreach (Axis candidate in p_axes)
            {
                // An axis with no direction stands for no line.
                if (candidate == null || candidate.Direction.sqrMagnitude < 1e-12f)
                {
                    continue;
                }

                var coaxial = new List<Axis>();
                float totalRadius = 0f;
                foreach (Axis other in p_axes)
                {
                    if (other != null && AreCoaxial(candidate, other))
                    {
                        coaxial.Add(other);
                        totalRadius += other.Radius;
                    }
                }

                if (coaxial.Count > result.Coaxial.Count || (coaxial.Count == result.Coaxial.Count && totalRadius > bestRadius))
                {
                    result.BestAxis = candidate;
                    result.Coaxial.Clear();
                    result.Coaxial.AddRange(coaxial);
                    bestRadius = totalRadius;
                }
            }

            return result;
        }

        private static bool AreCoaxial(Axis p_line, Axis p_other)
        {
            if (p_other.Direction.sqrMagnitude < 1e-12f)
            {
                return false;
            }

            Vector3 direction = p_line.Direction.normalized;
            if (Mathf.Abs(Vector3.Dot(direction, p_other.Direction.normalized)) < PARALLEL_COSINE)
            {
                return false;
            }

            // Distance from the other center to the line.
            Vector3 offset = p_other.Center - p_line.Center;
            float distance = (offset - Vector3.Dot(offset, direction) * direction).magnitude;
            float tolerance = Mathf.Max(MIN_DISTANCE_TOLERANCE, RELATIVE_DISTANCE_TOLERANCE * Mathf.Max(p_line.Radius, p_other.Radius));
            return distance <= tolerance;
        }
    }
}
