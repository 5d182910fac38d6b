/*
 * Estimates how tightly a beam polyline bends at one point from its two neighbours, and picks a
 * cable colour by whether that bend radius is at or below a minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static RalmeTor.Core.XdeBeamMeshRenderer;

namespace Interact.Simulation
{
    public static class BendingRadius
    {
        /// based on figure 3 in this paper https://hal.science/hal-01209031/document
        public static float CalculateOsculatingCircleRadius(List<BeamPoint> p_points,
                                                            int p_i,
                                                            out Vector3 p_normalDirection)
        {
            // 1 on each side
            int numberPointsToTheLeft = 1;
            // Indices are clamped so both neighbours exist: with 10 points, index 0 is treated as
            // 1 and index 9 as 8, which needs at least three points.
            int numberPointsToTheRight = 1;
            // boundary cases
            if (p_i - numberPointsToTheLeft < 0) p_i = numberPointsToTheLeft;
            else if (p_i + numberPointsToTheRight >= p_points.Count) p_i = p_points.Count - 1 - numberPointsToTheRight;

            // I am chanding the thesis notations: v_i = T_i (tangent), T'_i = N_i (normal)
            Vector3 tangentVector = 0.5f * (p_points[p_i + numberPointsToTheRight].pos - p_points[p_i - numberPointsToTheLeft].pos);
            float normTangentSquared = tangentVector.magnitude * tangentVector.magnitude;
            Vector3 normalVector = (p_points[p_i + numberPointsToTheRight].pos - (2 * p_points[p_i].pos) + p_points[p_i - numberPointsToTheLeft].pos) / normTangentSquared;
            // The normalized tangent has length 1, so the curvature is the length of the normal's
            // part across the tangent. Example: points (0,0,0), (1,1,0), (2,0,0) give tangent
            // (1,0,0), normal (0,-2,0), curvature 2 and radius 0.5.
            float curveCurvature = Vector3.Cross(tangentVector.normalized, normalVector).magnitude / Mathf.Pow(tangentVector.normalized.magnitude, 3);
            p_normalDirection = normalVector.normalized;
            return 1 / curveCurvature;
        }

        public static Color32 ConvertOsculatingRadiusToColor(float p_radiusOfOsculatingSphere,
                                                             float p_minimalRadius,
                                                             Color32 p_flattenCableColor,
                                                             Color32 p_foldedCableColor)
        {
            // A radius exactly equal to the minimum already counts as folded.
            if (p_radiusOfOsculatingSphere <= p_minimalRadius)
            {
                return p_foldedCableColor;
            }
            return p_flattenCableColor;
        }
    }
}
