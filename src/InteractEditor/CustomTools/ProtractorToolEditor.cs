/*
 * Measures the angle between two lines in the scene view: the user clicks a first mesh edge, then
 * a second edge or a vertex, and the code finds where the two lines meet and draws an arc labelled
 * with the angle in degrees. OnToolGUI runs on every scene-view event, raycasts from the cursor,
 * snaps to an edge or vertex, and turns clicks into SetSnapPoint calls. Once both points are set,
 * it calls CreateMeasure in that same event. Between the two clicks, CreatePreview builds a
 * temporary measure that follows the cursor. Selection state, the latest hit and the single kept
 * measure live in fields shared across events, and ResetTool clears them all.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Interact.CustomTools;
using Interact.Tools;
using static Interact.Tools.Snap;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEditor.SceneManagement;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace InteractEditor.CustomTools
{
    public class ProtractorToolEditor
    {
        /// <summary>
        /// Whether the tool reacts to scene-view events. The measure toolbar sets it from its toggle; the
        /// editor tool turns it on, as it calls the tool only while that tool is active.
        /// </summary>
        internal bool enable;

        /// <summary>
        /// A new scene drops the measures of the previous one.
        /// </summary>
        internal void OnNewSceneCreated(UnityEngine.SceneManagement.Scene p_scene, NewSceneSetup p_setup, NewSceneMode p_mode)
        {
            ResetTool();
        }

        /// <summary>
        /// Width in pixels of the anti-aliased lines used for the chosen edges and the hovered
        /// edge.
        /// </summary>
        private const float k_highlightLineWidth = 5.0f;

        /// <summary>
        /// Holds at most one measure, because CreateMeasure clears the list before it adds one.
        /// </summary>
        private readonly List<AngleMeasure> m_measures = new List<AngleMeasure>();
        private SnapPoint m_firstSnapPoint;
        private SnapPoint m_secondSnapPoint;
        private Edge m_firstEdge;
        private Edge m_secondEdge;
        /// <summary>
        /// Latest raycast hit, written on every OnToolGUI call; SetSnapPoint, CreateMeasure and
        /// CreatePreview read its transform, point and normal, so they must run after the raycast
        /// of the same event.
        /// </summary>
        private UniversalRaycastHit m_currentHit;
        /// <summary>
        /// Preview measure drawn while only the first edge is chosen; null when there is no valid
        /// intersection with the cursor's line.
        /// </summary>
        private AngleMeasure? m_temporary;
        /// <summary>
        /// Set by a drag and cleared on mouse up, so a button release that ends a camera drag is
        /// not taken as a click.
        /// </summary>
        private bool m_dragged;

        internal void ResetTool()
        {
            m_firstSnapPoint = null;
            m_secondSnapPoint = null;
            m_measures.Clear();
            m_firstEdge = null;
            m_secondEdge = null;
            m_temporary = null;
            m_dragged = false;
        }

        internal void OnToolGUI(SceneView p_scene)
        {
            if (!enable)
            {
                return;
            }

            EditorGUI.BeginChangeCheck();

            var l_event = Event.current;
            SnapPoint l_currentPoint = null;

            // The raycast uses the physics scene of the open prefab stage when one is being
            // edited, otherwise the default physics scene.
            var l_ray = HandleUtility.GUIPointToWorldRay(Event.current.mousePosition);
            var l_currentStage = PrefabStageUtility.GetCurrentPrefabStage();
            var l_currentPhysicsScene = l_currentStage?.scene.GetPhysicsScene() ?? default;
            var l_hitValid = UniversalRaycast.Raycast(l_ray, out m_currentHit,Mathf.Infinity, -5, QueryTriggerInteraction.UseGlobal, l_currentPhysicsScene);

            var l_sceneVisibility = SceneVisibilityManager.instance;
            // Objects that are hidden or have picking disabled in the scene view never give snap
            // points.
            if (l_hitValid && !l_sceneVisibility.IsHidden(m_currentHit.transform.gameObject) &&
                !l_sceneVisibility.IsPickingDisabled(m_currentHit.transform.gameObject))
            {
                var l_sceneView = SceneView.lastActiveSceneView;
                if (l_sceneView is null)
                {
                    return;
                }

                l_currentPoint = Snap.GetSnapPoint(m_currentHit, m_firstSnapPoint, l_sceneView.camera,
                    SnapType.DEFAULT);


                if (l_currentPoint is { m_snapType: SnapType.EDGE })
                {
                    HighlightHoveredEdge(l_currentPoint);
                }
            }

            // Only a release without a preceding drag, made with the left button and without Alt
            // (which drives scene-view orbiting), sets a snap point.
            if (l_event.type == EventType.MouseDrag)
            {
                m_dragged = true;
            }

            if (l_event.type == EventType.MouseUp)
            {
                if (!m_dragged && l_event.button == 0 && !l_event.alt)
                {
                    if (l_currentPoint is not null)
                    {
                        SetSnapPoint(l_currentPoint);
                    }
                }

                m_dragged = false;
            }

            // Escape first cancels a pending first edge; pressed again with nothing pending, it
            // clears the kept measure.
            if (l_event.type == EventType.KeyDown && l_event.keyCode == KeyCode.Escape)
            {
                m_temporary = null;
                if (m_firstSnapPoint is not null)
                {
                    m_firstSnapPoint = null;
                    m_firstEdge = null;
                }
                else
                {
                    m_measures.Clear();
                }
            }

            // The second point is set only by the click in this same event and is consumed right
            // away, so it never survives into a later event.
            if (m_firstSnapPoint is not null && m_secondSnapPoint is not null)
            {
                CreateMeasure();
            }
            else if (m_firstSnapPoint is not null)
            {
                CreatePreview(l_currentPoint);
            }

            if (l_event.type == EventType.Layout)
            {
                // Registering a passive default control keeps left clicks from falling through to
                // the scene view's default object selection.
                HandleUtility.AddDefaultControl(GUIUtility.GetControlID(GetHashCode(), FocusType.Passive));
            }

            DrawHighlights();
            DrawMeasures();
            DrawTemporary(l_currentPoint);

            // Repainting on mouse move keeps the hover highlight and the preview following the
            // cursor.
            if ((EditorGUI.EndChangeCheck() && Event.current.type == EventType.Repaint) || Event.current.type == EventType.MouseMove)
            {
                (SceneView.lastActiveSceneView as EditorWindow)?.Repaint();
            }
        }

        /// <summary>
        /// The first point is accepted only if it is an edge snap; other snap types are ignored
        /// until an edge is clicked. The second point may be an edge or a vertex. Edge endpoints
        /// come from the snapped shape's local line points, moved into world space by the hit
        /// object's transform.
        /// </summary>
        private void SetSnapPoint(SnapPoint p_snapPoint)
        {
            if (m_firstSnapPoint is null)
            {
                if (p_snapPoint.m_snapType == SnapType.EDGE)
                {
                    m_firstSnapPoint = p_snapPoint;
                    m_firstEdge = new Edge
                    {
                        start = m_currentHit.transform.TransformPoint(m_firstSnapPoint.m_shape.m_lines[0]),
                        end = m_currentHit.transform.TransformPoint(m_firstSnapPoint.m_shape.m_lines[1])
                    };
                }
            }
            else
            {
                if (p_snapPoint.m_snapType == SnapType.EDGE)
                {
                    m_secondSnapPoint = p_snapPoint;
                    m_secondEdge = new Edge
                    {
                        start = m_currentHit.transform.TransformPoint(m_secondSnapPoint.m_shape.m_lines[0]),
                        end = m_currentHit.transform.TransformPoint(m_secondSnapPoint.m_shape.m_lines[1])
                    };
                }
                else if (p_snapPoint.m_snapType == SnapType.VERTEX)
                {
                    // For a vertex, the second line runs from the first edge's endpoint nearest
                    // that vertex to the vertex itself, so both lines share a corner.
                    var l_firstSnapPointPoint = Vector3.Distance(m_firstEdge.start, p_snapPoint.m_point)
                                                < Vector3.Distance(m_firstEdge.end, p_snapPoint.m_point)
                        ? m_firstEdge.start
                        : m_firstEdge.end;
                    m_secondSnapPoint = p_snapPoint;
                    m_secondEdge = new Edge { start = l_firstSnapPointPoint, end = m_secondSnapPoint.m_point };
                }
            }
        }

        /// <summary>
        /// Fills the measure's positions with 100 arc points at its radius around the vertex. The
        /// first half rotates from firstDir toward the bisector of the two directions, the second
        /// half from there toward secondDir, in steps of 2π/100 radians that RotateTowards clamps
        /// at each target. With p_reverse the bisector is flipped, so the arc sweeps the other
        /// side.
        /// </summary>
        private void CreateMeasurePositions(ref AngleMeasure p_angleMeasure, bool p_reverse = false)
        {
            const int l_pointCount = 100;
            var l_angle = Mathf.PI * 2 / l_pointCount;
            var l_positions = new Vector3[l_pointCount];

            var l_commonDir = (p_angleMeasure.firstDir + p_angleMeasure.secondDir).normalized;
            if (p_reverse)
            {
                l_commonDir *= -1;
            }

            var l_currentDir = p_angleMeasure.firstDir;
            var l_perpendicular = Vector3.Cross(p_angleMeasure.firstDir, p_angleMeasure.normal)
                .normalized; //assuming all edges are planar

            // Opposite directions (a 180° angle) sum to a zero vector, so the bisector falls back
            // to the in-plane perpendicular of firstDir.
            if (l_commonDir.magnitude.Equals(0))
            {
                l_commonDir = l_perpendicular;
            }

            // The start direction is tilted 0.01 radians off firstDir toward the perpendicular
            // before sampling begins.
            l_currentDir = Vector3.RotateTowards(l_currentDir, l_perpendicular, 0.01f, 0.0f);
            for (var i = 0; i < l_pointCount / 2; i++)
            {
                l_positions[i] = p_angleMeasure.point + l_currentDir * p_angleMeasure.radius;
                l_currentDir = Vector3.RotateTowards(l_currentDir, l_commonDir, l_angle, 0.0f);
            }

            for (var i = l_pointCount / 2; i < l_pointCount; i++)
            {
                l_positions[i] = p_angleMeasure.point + l_currentDir * p_angleMeasure.radius;
                l_currentDir =
                    Vector3.RotateTowards(l_currentDir, p_angleMeasure.secondDir, l_angle, 0.0f);
            }

            // The last slot is overwritten with the direction after the final rotation step, so
            // the arc ends one step further along.
            l_positions[l_pointCount - 1] = p_angleMeasure.point + l_currentDir * p_angleMeasure.radius;
            p_angleMeasure.positions = l_positions;
        }

        /// <summary>
        /// Returns the distance from p to the infinite line through a and b: it subtracts the
        /// projection of ap onto ab from ap. When a equals b, it returns the plain point-to-point
        /// distance.
        /// </summary>
        private static float DistanceLineSegmentPoint(Vector3 p_a, Vector3 p_b, Vector3 p_p)
        {
            if (p_a.Equals(p_b))
                return Vector3.Distance(p_a, p_p);

            var l_ap = p_p - p_a;
            var l_ab = p_b - p_a;
            return (l_ap - l_ab * (Vector3.Dot(l_ap, l_ab) / Vector3.Dot(l_ab, l_ab))).magnitude;
        }


        /// <summary>
        /// Compares the four endpoint pairings, one endpoint from each edge, and returns the pair
        /// with the smallest distance; ties go to the first pairing in the order 11, 12, 21, 22.
        /// </summary>
        private void GetClosestPoints((Vector3, Vector3) p_firstAxis, (Vector3, Vector3) p_secondAxis, out Vector3 p_closest1, out Vector3 p_closest2)
        {
            var l_dist11 = Vector3.Distance(p_firstAxis.Item1, p_secondAxis.Item1);
            var l_dist12 = Vector3.Distance(p_firstAxis.Item1, p_secondAxis.Item2);
            var l_dist21 = Vector3.Distance(p_firstAxis.Item2, p_secondAxis.Item1);
            var l_dist22 = Vector3.Distance(p_firstAxis.Item2, p_secondAxis.Item2);

            var l_dists = new[] { (l_dist11, (p_firstAxis.Item1, p_secondAxis.Item1)), (l_dist12, (p_firstAxis.Item1, p_secondAxis.Item2)), (l_dist21, (p_firstAxis.Item2, p_secondAxis.Item1)), (l_dist22, (p_firstAxis.Item2, p_secondAxis.Item2)) };

            var l_minDist = l_dists.Min(p_entry => p_entry.Item1);
            var l_closestPair = l_dists.Where(p_entry => p_entry.Item1.Equals(l_minDist)).ToArray();

            p_closest1 = l_closestPair.First().Item2.Item1;
            p_closest2 = l_closestPair.First().Item2.Item2;
        }

        private void DrawMeasures()
        {
            foreach (var l_measure in m_measures)
            {
                DrawAngle(l_measure, false);
                DrawLabel(l_measure);
            }
        }

        private void DrawLabel(AngleMeasure p_measure)
        {
            // Vector3.Angle gives 0–180 degrees, so the label shows the smaller angle; for
            // example, perpendicular edges print "90.0°" in invariant culture.
            var l_angle = Vector3.Angle(p_measure.firstDir, p_measure.secondDir) * Mathf.Deg2Rad;
            var l_perp = Vector3.Cross(p_measure.firstDir, p_measure.normal).normalized;
            // The label sits on the arc, halfway between the two directions.
            var l_midPointDir = Vector3.RotateTowards(
                Vector3.RotateTowards(p_measure.firstDir, l_perp, 0.01f, 0.0f),
                p_measure.secondDir, l_angle / 2, 0.0f).normalized;
            var l_textPoint = p_measure.point + l_midPointDir * p_measure.radius;
            var l_angleDeg = l_angle * Mathf.Rad2Deg;
            var l_text = $"{l_angleDeg.ToString("F1", CultureInfo.InvariantCulture)}°";
            Handles.Label(l_textPoint, l_text, Length.textStyle);
        }

        private void DrawAngle(AngleMeasure p_angleMeasure, bool p_reverse)
        {
            using (new Handles.DrawingScope(Color.white))
            {
                Handles.DrawAAPolyLine(p_angleMeasure.positions);
                Handles.DrawLine(p_angleMeasure.point, p_angleMeasure.point + p_angleMeasure.firstDir * p_angleMeasure.radius);
                Handles.DrawLine(p_angleMeasure.point, p_angleMeasure.point + p_angleMeasure.secondDir * p_angleMeasure.radius);
            }
        }

        private void DrawHighlights()
        {
            // An edge whose start or end lies exactly at the world origin is not drawn.
            if (m_firstEdge is not null && m_firstEdge.start != Vector3.zero && m_firstEdge.end != Vector3.zero)
            {
                Handles.DrawAAPolyLine(k_highlightLineWidth, m_firstEdge.start, m_firstEdge.end);
            }

            if (m_secondEdge is not null && m_secondEdge.start != Vector3.zero && m_secondEdge.end != Vector3.zero)
            {
                Handles.DrawAAPolyLine(k_highlightLineWidth, m_secondEdge.start, m_secondEdge.end);
            }
        }

        private void CreateMeasure()
        {
            // A zero-length edge has no direction, so the selection is dropped and no measure is
            // made.
            if (m_firstEdge.start == m_firstEdge.end || m_secondEdge.start == m_secondEdge.end)
            {
                m_firstSnapPoint = null;
                m_secondSnapPoint = null;
                m_firstEdge = null;
                m_secondEdge = null;
                m_temporary = null;
                return;
            }

            var l_firstDir = Vector3.Normalize(m_firstEdge.start - m_firstEdge.end);
            var l_secondDir = Vector3.Normalize(m_secondEdge.start - m_secondEdge.end);
            // The edges are treated as infinite lines; the measure's vertex is where they cross,
            // even if that point lies beyond the clicked segments.
            var l_intersects = LineLineIntersection(
                out var l_point,
                m_firstEdge.start,
                l_firstDir,
                m_secondEdge.start,
                l_secondDir);
            m_temporary = null;
            if (l_intersects)
            {
                // Each direction points from the vertex toward the edge's farther endpoint, so the
                // arc spans the angle between the two segments rather than their extensions.
                var l_firstDirAway = GetDirAway(l_point, m_firstEdge.start, m_firstEdge.end);
                var l_secondDirAway = GetDirAway(l_point, m_secondEdge.start, m_secondEdge.end);
                var l_measure = new AngleMeasure
                {
                    point = l_point,
                    normal = m_currentHit.normal,
                    radius = Vector3.Distance(m_currentHit.point, l_point),
                    firstDir = l_firstDirAway,
                    secondDir = l_secondDirAway
                };
                CreateMeasurePositions(ref l_measure);
                m_measures.Clear();
                m_measures.Add(l_measure);
            }
            else if (DistanceLineSegmentPoint(m_firstEdge.start, m_firstEdge.end, m_secondEdge.start) <= 0.0001f &&
                     DistanceLineSegmentPoint(m_firstEdge.start, m_firstEdge.end, m_secondEdge.end) <= 0.0001f)
            {
                GetClosestPoints((m_firstEdge.start, m_firstEdge.end), (m_secondEdge.start, m_secondEdge.end),
                    out var l_pointOne, out var l_pointTwo);
                var l_middlePoint = (l_pointOne + l_pointTwo) / 2.0f;
                var l_firstDirAway = GetDirAway(l_middlePoint, m_firstEdge.start, m_firstEdge.end);
                var l_secondDirAway = GetDirAway(l_middlePoint, m_secondEdge.start, m_secondEdge.end);
                var l_measure = new AngleMeasure
                {
                    point = l_middlePoint,
                    normal = m_currentHit.normal,
                    radius = Vector3.Distance(m_currentHit.point, l_middlePoint),
                    firstDir = l_firstDirAway,
                    secondDir = l_secondDirAway
                };
                CreateMeasurePositions(ref l_measure);
                m_measures.Clear();
                m_measures.Add(l_measure);
            }

            // Whether or not a measure was made, the selection resets so the next click starts a
            // new first edge.
            m_firstSnapPoint = null;
            m_secondSnapPoint = null;
            m_firstEdge = null;
            m_secondEdge = null;
        }

        /// <summary>
        /// Builds the preview the same way as CreateMeasure, using the hovered snap in place of a
        /// clicked second point. An edge snap gives its own line, a vertex gives a line from the
        /// first edge's endpoint nearest the hit point, and no snap gives a zero-length edge at the
        /// hit point. That zero-length edge normalises to a zero direction, fails the intersection
        /// test and clears the preview.
        /// </summary>
        private void CreatePreview(SnapPoint p_snapPoint)
        {
            var l_firstSnapPointPoint = Vector3.Distance(m_firstEdge.start, m_currentHit.point)
                                        < Vector3.Distance(m_firstEdge.end, m_currentHit.point)
                ? m_firstEdge.start
                : m_firstEdge.end;
            Edge l_secondEdge;
            if (p_snapPoint?.m_shape is not null)
            {
                if (p_snapPoint.m_snapType == SnapType.EDGE)
                {
                    l_secondEdge = new Edge
                    {
                        start = m_currentHit.transform.TransformPoint(p_snapPoint.m_shape.m_lines[0]),
                        end = m_currentHit.transform.TransformPoint(p_snapPoint.m_shape.m_lines[1])
                    };
                }
                else
                {
                    l_secondEdge = new Edge { start = l_firstSnapPointPoint, end = p_snapPoint.m_point };
                }
            }
            else
            {
                l_secondEdge = new Edge { start = m_currentHit.point, end = m_currentHit.point };
            }

            var l_firstDir = Vector3.Normalize(m_firstEdge.start - m_firstEdge.end);
            var l_secondDir = Vector3.Normalize(l_secondEdge.start - l_secondEdge.end);
            if (!LineLineIntersection(out var l_point, m_firstEdge.start, l_firstDir, l_secondEdge.start, l_secondDir))
            {
                m_temporary = null;
                return;
            }

            GetClosestPoints((m_firstEdge.start, m_firstEdge.end), (l_secondEdge.start, l_secondEdge.end),
                out var l_middlePointOne, out var l_middlePointTwo);

            var l_firstDirAway = GetDirAway(l_point, m_firstEdge.start, m_firstEdge.end);
            var l_secondDirAway = GetDirAway(l_point, l_secondEdge.start, l_secondEdge.end);
            var l_measure = new AngleMeasure
            {
                normal = m_currentHit.normal,
                firstDir = l_firstDirAway,
                secondDir = l_secondDirAway,
                radius = Vector3.Distance(m_currentHit.point, l_point),
                point = l_point
            };
            
            CreateMeasurePositions(ref l_measure);
            m_temporary = l_measure;
        }

        private void DrawTemporary(SnapPoint p_snapPoint)
        {
            if (m_temporary != null)
            {
                // Without a snap under the cursor, a grey line links the preview's vertex to the
                // hit point.
                if (p_snapPoint is null)
                {
                    using (new Handles.DrawingScope(new Color(0.7f, 0.7f, 0.7f)))
                    {
                        Handles.DrawLine(m_temporary.Value.point, m_currentHit.point);
                    }
                }

                DrawAngle(m_temporary.Value, false);
                DrawLabel(m_temporary.Value);
            }
        }

        private static bool LineLineIntersection(out Vector3 p_intersection, Vector3 p_linePoint1, Vector3 p_lineVec1,
            Vector3 p_linePoint2, Vector3 p_lineVec2)
        {
            var l_lineVec3 = p_linePoint2 - p_linePoint1;
            var l_crossVec1And2 = Vector3.Cross(p_lineVec1, p_lineVec2);
            var l_crossVec3And2 = Vector3.Cross(l_lineVec3, p_lineVec2);

            var l_coplanarity = Vector3.Dot(l_lineVec3, l_crossVec1And2);

            const float l_epsilon = 0.0001f;

            if (Mathf.Abs(l_coplanarity) < l_epsilon && l_crossVec1And2.sqrMagnitude > l_epsilon)
            {
                var l_s = Vector3.Dot(l_crossVec3And2, l_crossVec1And2) / l_crossVec1And2.sqrMagnitude;
                p_intersection = p_linePoint1 + (p_lineVec1 * l_s);
                return true;
            }

            p_intersection = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Returns the unit direction from the point toward whichever endpoint is farther from it;
        /// on a tie it uses start. Example: point (0,0,0), start (1,0,0), end (3,0,0) gives
        /// (1,0,0).
        /// </summary>
        private static Vector3 GetDirAway(Vector3 p_point, Vector3 p_start, Vector3 p_end)
        {
            var l_point = p_start;
            if (Vector3.Distance(p_point, p_end) > Vector3.Distance(p_point, p_start))
            {
                l_point = p_end;
            }

            return (l_point - p_point).normalized;
        }

        private void HighlightHoveredEdge(SnapPoint p_snapPoint)
        {
            var l_start = m_currentHit.transform.TransformPoint(p_snapPoint.m_shape.m_lines[0]);
            var l_end = m_currentHit.transform.TransformPoint(p_snapPoint.m_shape.m_lines[1]);
            var l_color = Color.yellow;
            // With a first edge already chosen, a hovered edge that has no intersection with it
            // turns red; otherwise it is yellow.
            if (m_firstEdge is not null)
            {
                var l_firstDir = Vector3.Normalize(m_firstEdge.start - m_firstEdge.end);
                var l_secondDir = Vector3.Normalize(l_start - l_end);
                if (!LineLineIntersection(out var l_middlePoint, m_firstEdge.start, l_firstDir, l_start, l_secondDir))
                {
                    l_color = Color.red;
                }
            }

            using (new Handles.DrawingScope(l_color))
            {
                Handles.DrawAAPolyLine(k_highlightLineWidth, l_start, l_end);
            }
        }

        /// <summary>
        /// Vertex, arc radius, the two unit directions from the vertex, the surface normal used to
        /// find the arc's plane, and the sampled arc points.
        /// </summary>
        private struct AngleMeasure
        {
            public Vector3 point;
            public float radius;
            public Vector3 firstDir;
            public Vector3 secondDir;
            public Vector3 normal;
            public Vector3[] positions;
        }

        /// <summary>
        /// World-space endpoints; as a class it can be null, which marks an edge that has not been
        /// chosen yet.
        /// </summary>
        private class Edge
        {
            public Vector3 start;
            public Vector3 end;
        }
    }
}
