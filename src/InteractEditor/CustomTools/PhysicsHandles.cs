/*
 * Draws scene-view gizmos for hinge, prismatic and helical joints using Unity Handles. Each public
 * draw method maps the joint center and axis from the configuration transform's local space into
 * world space. It sizes everything from HandleUtility.GetHandleSize so the gizmo keeps a steady
 * screen size, and the rotary gizmos share DrawAxis for the dashed axis and its arrow. Rotary
 * limit markers and every initial-value marker are drawn only outside play mode.
 * ComputeTangentialComponent supplies the in-plane zero direction that the rotary gizmos sweep
 * from.
 */
using UnityEditor;
using UnityEngine;

namespace InteractEditor.CustomTools
{
    internal static class PhysicsHandles
    {
        /// <summary>
        /// Translucent blue and red fills used for minimum and maximum limit markers; hinge minimum
        /// lines use the opaque default color instead.
        /// </summary>
        static readonly Color ColorMin = new Color(0, 0, 1, 0.2f);
        static readonly Color ColorMax = new Color(1, 0, 0, 0.2f);

        /// <summary>
        /// Draws the axis arrow and two wire rings at 1.3 and 2 handle sizes. In edit mode it adds
        /// lines for the limits, the initial angle and the zero reference, plus a filled arc for
        /// the allowed range. Angles are in degrees and are offset by the reference angle, so with
        /// max 90 and reference 30 the max line sits 60° around the axis from the zero line.
        /// </summary>
        public static void DrawHingeHandles(Transform p_configurationTransform, Vector3 p_jointCenter, Vector3 p_jointAxis, bool p_jointUseMin, float p_jointMinValue = 0f, bool p_jointUseMax = false, float p_jointMaxValue = 0f, double p_jointReferenceAngle = 0d, double p_jointInitialAngle = 0d)
        {
            Color colorDefault = new Color(0.996f, 0.631f, 0, 1);

            // Center and axis are local to the configuration transform, and TransformPoint also
            // applies its scale to the center.
            Vector3 origin = p_configurationTransform.TransformPoint(p_jointCenter);
            Vector3 dir = p_configurationTransform.TransformDirection(p_jointAxis);

            Handles.color = colorDefault;
            // World size that looks constant on screen at origin; every radius and length below is
            // a multiple of it.
            float handleScale = HandleUtility.GetHandleSize(origin);
            DrawAxis(origin, dir, handleScale);

            Handles.DrawWireDisc(origin, dir, handleScale * 1.3f);
            Handles.DrawWireDisc(origin, dir, handleScale * 2f);

            if (!Application.isPlaying)
            {
                // Normalized here because ComputeTangentialComponent projects assuming a unit
                // direction.
                dir.Normalize();
                // v0 is the zero-angle direction in the disc plane, taken from the origin position
                // with its axial part removed. When that vanishes, it falls back to world up, or
                // to world right when up also lies along the axis.
                Vector3 v0 = ComputeTangentialComponent(dir, origin);
                if (v0 == Vector3.zero)
                {
                    v0 = Vector3.up;
                    if (ComputeTangentialComponent(dir, v0) == Vector3.zero)
                        v0 = Vector3.right;
                }
                // Limit lines reach the inner wire ring at 1.3 handle sizes.
                Vector3 handleAxis = v0 * handleScale * 1.3f;

                if (p_jointUseMax)
                {
                    Handles.color = ColorMax;
                    // Rotating by (limit − reference) degrees about the axis turns the zero
                    // direction into the limit direction.
                    Handles.DrawLine(origin, Quaternion.AngleAxis((float)(p_jointMaxValue - p_jointReferenceAngle), dir) * handleAxis + origin);
                }
                if (p_jointUseMin)
                {
                    Handles.color = colorDefault;
                    Handles.DrawLine(origin, Quaternion.AngleAxis((float)(p_jointMinValue - p_jointReferenceAngle), dir) * handleAxis + origin);

                }

                Handles.color = colorDefault;
                Handles.DrawLine(origin, Quaternion.AngleAxis((float)(p_jointInitialAngle - p_jointReferenceAngle), dir) * handleAxis + origin);

                Handles.color = colorDefault;
                // Zero-reference line; AngleAxis(0) leaves handleAxis unchanged.
                Handles.DrawLine(origin, Quaternion.AngleAxis(0, dir) * handleAxis + origin);


                // Degrees of the solid sector drawn past a single limit; the fading sectors after
                // it are fractions of this.
                int STEP = 40;

                Handles.color = colorDefault;

                if (p_jointUseMin & p_jointUseMax)
                {
                    // The sector starts at the max direction and sweeps back by max − min, so it
                    // spans exactly the allowed range. With min −30, max 60 and reference 0, it
                    // starts at 60° and sweeps −90° down to −30°.
                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMaxValue - p_jointReferenceAngle), dir) * v0, -(p_jointMaxValue - p_jointMinValue), handleScale);
                }
                else
                    if (p_jointUseMin)
                {
                    // Only a lower bound: a 40° solid sector from min, followed by fading white
                    // sectors that suggest the range goes on.
                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMinValue - p_jointReferenceAngle), dir) * v0, STEP, handleScale);

                    Handles.color = new Color(1, 1, 1, 0.15f);
                    // With STEP 40, integer arithmetic places the trailing sectors at min+50 (20°
                    // wide), min+80 (10°) and min+100 (5°). This leaves a 10° gap before each one
                    // while both width and alpha shrink.
                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMinValue - p_jointReferenceAngle + (STEP + 10)), dir) * v0, STEP / 2, handleScale);

                    Handles.color = new Color(1, 1, 1, 0.1f);
                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMinValue - p_jointReferenceAngle + (STEP * 3 / 2 + 20)), dir) * v0, STEP / 4, handleScale);

                    Handles.color = new Color(1, 1, 1, 0.05f);
                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMinValue - p_jointReferenceAngle + (STEP * 7 / 4 + 30)), dir) * v0, STEP / 8, handleScale);

                }
                else if (p_jointUseMax)
                {
                    // Mirror of the min-only case. Negative sweeps run the sectors from max toward
                    // smaller angles, with trailing sectors at max−50, max−80 and max−100.
                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMaxValue - p_jointReferenceAngle), dir) * v0, -STEP, handleScale);
                    Handles.color = new Color(1, 1, 1, 0.15f);

                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMaxValue - p_jointReferenceAngle - (STEP + 10)), dir) * v0, -STEP / 2, handleScale);

                    Handles.color = new Color(1, 1, 1, 0.1f);

                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMaxValue - p_jointReferenceAngle - (STEP * 3 / 2 + 20)), dir) * v0, -STEP / 4, handleScale);

                    Handles.color = new Color(1, 1, 1, 0.05f);

                    Handles.DrawSolidArc(origin, dir, Quaternion.AngleAxis((float)(p_jointMaxValue - p_jointReferenceAngle - (STEP * 7 / 4 + 30)), dir) * v0, -STEP / 8, handleScale);
                }
            }
        }

        /// <summary>
        /// Draws a prismatic joint as marks along its normalized axis. Limits and the initial value
        /// are distances measured from the reference value, so min 0.2, max 0.8 and reference 0.5
        /// give a solid segment from −0.3 to +0.3 around the joint center.
        /// </summary>
        public static void DrawPrismaticHandles(Transform p_configurationTransform, Vector3 p_jointCenter, Vector3 p_jointAxis, bool p_jointUseMin, float p_jointMinValue = 0f, bool p_jointUseMax = false, float p_jointMaxValue = 0f, float p_jointReferenceValue = 0f, float p_jointInitialValue = 0f)
        {
            Color colorDefault = new Color(0.996f, 0.631f, 0, 1);

            Vector3 origin = p_configurationTransform.TransformPoint(p_jointCenter);
            Vector3 axis = p_configurationTransform.TransformDirection(p_jointAxis);
            axis.Normalize();

            float min = p_jointMinValue - p_jointReferenceValue;
            float max = p_jointMaxValue - p_jointReferenceValue;

            // Length unit for open-ended dotted segments; each runs 2 × this from its end point.
            float reframeByPoints = 1;

            Handles.color = colorDefault;
            // With both limits, a solid segment joins them. With one limit, a dotted segment 2
            // units long runs from it into the allowed side. With none, a dotted segment reaches 2
            // units either side of the center. The dash size of 10 is in screen space.
            if (p_jointUseMin & p_jointUseMax)
            {
                Handles.DrawLine(origin + axis * min, origin + axis * max);
            }
            else if (p_jointUseMin)
            {
                Handles.DrawDottedLine(origin + axis * min, origin + axis * (min + 2 * reframeByPoints), 10);
            }
            else if (p_jointUseMax)
            {
                Handles.DrawDottedLine(origin + axis * max, origin + axis * (max - 2 * reframeByPoints), 10);
            }
            else
            {
                Handles.DrawDottedLine(origin - 2 * reframeByPoints * axis, origin + 2 * reframeByPoints * axis, 10);
            }
            float handleScale = HandleUtility.GetHandleSize(origin);

            if (p_jointUseMin)
            {
                Handles.color = ColorMin;
                // Limit discs are drawn in and out of play mode, facing along the axis, at an
                // eighth of the handle size.
                Handles.DrawSolidDisc(origin + axis * (p_jointMinValue - p_jointReferenceValue), axis, handleScale * 0.125f);
            }

            if (p_jointUseMax)
            {
                Handles.color = ColorMax;
                Handles.DrawSolidDisc(origin + axis * (p_jointMaxValue - p_jointReferenceValue), axis, handleScale * 0.125f);
            }

            if (!Application.isPlaying)
            {
                axis.Normalize();
                Handles.color = colorDefault;
                // Initial-value disc, slightly smaller than the limit discs and shown only in edit
                // mode.
                Handles.DrawSolidDisc(origin + axis * (p_jointInitialValue - p_jointReferenceValue), axis, handleScale * 0.1f);
            }
            Handles.color = colorDefault;
            // Slider handle at the joint center along the axis, in the default color.
            Handles.Slider(origin, axis);
        }

        /// <summary>
        /// Like the hinge gizmo, but p_h scales an angle value into an offset along the axis, so
        /// the swept range climbs as a helix. Marker rotations use (value − reference). The axial
        /// shift is the raw limit times p_h for limit lines, (initial − reference) times p_h for
        /// the initial line, and reference times p_h for the zero line.
        /// </summary>
        public static void DrawHelicalHandles(Transform p_configurationTransform, Vector3 p_jointCenter, Vector3 p_jointAxis, bool p_jointUseMin, float p_jointMinValue, bool p_jointUseMax, float p_jointMaxValue, double p_h, double p_jointReferenceAngle, double p_jointInitialAngle)
        {
            Vector3 origin = p_configurationTransform.TransformPoint(p_jointCenter);
            Vector3 dir = p_configurationTransform.TransformDirection(p_jointAxis);

            // Translucent yellow is used instead of the hinge's orange for the axis and rings.
            Handles.color = new Color(1, 1, 0, 0.6f);
            float handleScale = HandleUtility.GetHandleSize(origin);
            DrawAxis(origin, dir, handleScale);

            Handles.DrawWireDisc(origin, dir, handleScale * 1.3f);
            Handles.DrawWireDisc(origin, dir, handleScale * 2f);

            if (!Application.isPlaying)
            {
                dir.Normalize();
                // Same zero-direction choice and fallbacks as the hinge gizmo.
                Vector3 v0 = ComputeTangentialComponent(dir, origin);
                if (v0 == Vector3.zero)
                {
                    v0 = Vector3.up;
                    if (ComputeTangentialComponent(dir, v0) == Vector3.zero)
                        v0 = Vector3.right;
                }
                Vector3 handleAxis = v0 * handleScale * 1.3f;

                if (p_jointUseMax)
                {
                    Handles.color = ColorMax;
                    Handles.DrawLine(origin + dir * p_jointMaxValue * (float)p_h, Quaternion.AngleAxis((float)(p_jointMaxValue - p_jointReferenceAngle), dir) * handleAxis + origin + dir * p_jointMaxValue * (float)p_h);
                }
                if (p_jointUseMin)
                {
                    Handles.color = ColorMin;

                    Handles.DrawLine(origin + dir * p_jointMinValue * (float)p_h, Quaternion.AngleAxis((float)(p_jointMinValue - p_jointReferenceAngle), dir) * handleAxis + origin + dir * p_jointMinValue * (float)p_h);
                }
                // Initial angle is drawn in translucent green and the reference line in
                // translucent yellow.
                Handles.color = new Color(0, 1, 0, 0.2f);
                Handles.DrawLine(origin + dir * (float)((p_jointInitialAngle - p_jointReferenceAngle) * p_h), Quaternion.AngleAxis((float)(p_jointInitialAngle - p_jointReferenceAngle), dir) * handleAxis + origin + dir * (float)((p_jointInitialAngle - p_jointReferenceAngle) * p_h));

                Handles.color = new Color(1, 1, 0, 0.2f);
                Handles.DrawLine(origin + dir * (float)(p_jointReferenceAngle * p_h), Quaternion.AngleAxis(0, dir) * handleAxis + origin + dir * (float)(p_jointReferenceAngle * p_h));

                // Degrees covered by the fading band past a single limit.
                int STEP = 60;


                Handles.color = new Color(1, 1, 1, 0.2f);
                if (p_jointUseMin & p_jointUseMax)
                {
                    // The range is split into 20 slices of (max − min)/20 degrees, each drawn at
                    // its own axial height so the band follows the helix. Height uses i/19, so the
                    // last slice sits at the max height, while the start angle uses i/20. With min
                    // 0, max 200 and reference 0, slice i starts at 10i degrees and sweeps 10°.
                    int STEPTEST = 20;
                    for (int i = 0; i < STEPTEST; i++)
                    {
                        float beg = p_jointMinValue + (float)i / (STEPTEST - 1) * (p_jointMaxValue - p_jointMinValue) - (float)p_jointReferenceAngle;
                        float end = p_jointMinValue + (float)i / STEPTEST * (p_jointMaxValue - p_jointMinValue) - (float)p_jointReferenceAngle;
                        Handles.DrawSolidArc(origin + dir * beg * (float)p_h, dir, Quaternion.AngleAxis(end, dir) * v0, (p_jointMaxValue - p_jointMinValue) / STEPTEST, handleScale);
                    }
                }
                else if (p_jointUseMin)
                {
                    // Eight 7.5° slices cover 60° past min. Alpha is lowered after each slice, so
                    // the drawn alphas run 0.2, 0.2, 0.175 and on down to 0.05, fading the band
                    // out.
                    int STEPTEST = 8;
                    for (int i = 0; i < STEPTEST; i++)
                    {
                        float v = p_jointMinValue - (float)p_jointReferenceAngle + STEP * ((float)i / STEPTEST);
                        Handles.DrawSolidArc(origin + dir * v * (float)p_h, dir, Quaternion.AngleAxis(v, dir) * v0, (float)STEP / STEPTEST, handleScale);
                        Handles.color = new Color(1, 1, 1, ((float)STEPTEST - i) / STEPTEST * 0.2f);
                    }
                }
                else if (p_jointUseMax)
                {
                    // Mirror of the min-only band, stepping from max toward smaller angles with
                    // negative 7.5° sweeps.
                    int STEPTEST = 8;
                    for (int i = 0; i < STEPTEST; i++)
                    {
                        float v = p_jointMaxValue - (float)p_jointReferenceAngle - STEP * ((float)i / STEPTEST);
                        Handles.DrawSolidArc(origin + dir * v * (float)p_h, dir, Quaternion.AngleAxis(v, dir) * v0, (float)-STEP / STEPTEST, handleScale);
                        Handles.color = new Color(1, 1, 1, ((float)STEPTEST - i) / STEPTEST * 0.2f);
                    }
                }
            }
        }

        /// <summary>
        /// Overload for local-space data: it converts center and direction through the
        /// configuration transform and sizes the axis from the handle size at the world center.
        /// </summary>
        public static void DrawAxis(Transform p_configurationTransform, Vector3 p_origin, Vector3 p_dir)
        {
            DrawAxis(p_configurationTransform.TransformPoint(p_origin), p_configurationTransform.TransformDirection(p_dir), HandleUtility.GetHandleSize(p_configurationTransform.TransformPoint(p_origin)));
        }

        static void DrawAxis(Vector3 p_origin, Vector3 p_dir, float scale, float space = 30)
        {
            if (p_dir == Vector3.zero)
                return;
            Vector3 n = p_dir.normalized;
            Handles.DrawDottedLine(p_origin - n * 3f * scale, p_origin + n * 3f * scale, space);
            Handles.ArrowHandleCap(0, p_origin, Quaternion.LookRotation(p_dir, Vector3.up), 1.5f * scale, EventType.Repaint);
        }

        /// <summary>
        /// Projects p_v onto the plane perpendicular to unit p_direction and normalizes the result;
        /// direction (0,0,1) with v (1,0,2) gives (1,0,0). When p_v lies along the direction, the
        /// remainder is zero, normalized yields Vector3.zero, and callers test for that.
        /// </summary>
        static Vector3 ComputeTangentialComponent(Vector3 p_direction, Vector3 p_v)
        {
            float dot = Vector3.Dot(p_direction, p_v);
            return (p_v - p_direction * dot).normalized;
        }
    }
}
