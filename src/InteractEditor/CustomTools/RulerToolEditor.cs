/*
 * A ruler for the scene view that measures between two snapped points. On each GUI event,
 * OnToolGUI casts the mouse ray into the active physics scene (the prefab stage's own scene when
 * one is open) and asks Snap for a snap point, then draws that point and the hovered shape's
 * outline. The first left click stores m_firstSnapPoint; from then on, each event rebuilds the
 * preview lists by calling ComputeMeasure on clones. The second click lets ProcessFinalMeasure
 * replace the stored measures, crosses and guides, and return the tool to idle. ComputeMeasure
 * picks a case from the two snap types and only ever appends segments, right-angle crosses and
 * dotted guides to the lists it is given.
 */
using Interact.CustomTools;
using Interact.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using static Interact.Geometry.Maths3D;

namespace InteractEditor.CustomTools
{
    /// <summary>
    /// Stored results persist until the next final measure, an Escape press with nothing pending,
    /// ResetTool or a new scene. Preview results last for a single GUI event only.
    /// </summary>
    public class RulerToolEditor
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
        /// Colours the snap disc and highlight for plane snaps. Vertex and unknown snaps fall back
        /// to yellow, and edge snaps use blue.
        /// </summary>
        private static readonly Color k_PlaneColor = new Color(.2f, .9f, .9f);
        /// <summary>
        /// Outline colour used when HighlightColor decides the snapped shape should not take the
        /// snap colour.
        /// </summary>
        private static readonly Color k_ContextOutlineColor = new Color(.6f, .6f, .6f, .5f);

        /// <summary>
        /// Distances at or below this count as zero, so degenerate segments and guides are skipped.
        /// It is also the tolerance passed to ArePlanesParallel.
        /// </summary>
        private const float k_MinMeasure = 1e-4f;

        private const float k_highlightLineWidth = 5f;

        /// <summary>
        /// Committed segments as endpoint pairs. DrawMeasures draws each one with its length label
        /// at the midpoint.
        /// </summary>
        internal readonly List<(Vector3, Vector3)> m_measures = new List<(Vector3, Vector3)>();
        /// <summary>
        /// Committed crosses as (position, axis, arbitrary axis). DrawCrosses draws arms along the
        /// arbitrary axis and along its cross product with the axis.
        /// </summary>
        internal readonly List<(Vector3, Vector3, Vector3)> m_crosses = new List<(Vector3, Vector3, Vector3)>();
        internal readonly List<(Vector3, Vector3)> m_guides = new List<(Vector3, Vector3)>();

        /// <summary>
        /// A non-null value means a measurement is in progress. Previews are computed from it, and
        /// Escape clears it first.
        /// </summary>
        internal Snap.SnapPoint m_firstSnapPoint;
        /// <summary>
        /// Set only by a click while the first point exists, then consumed and nulled by
        /// ProcessFinalMeasure in the same event.
        /// </summary>
        internal Snap.SnapPoint m_secondSnapPoint;

        /// <summary>
        /// Preview lists are cleared at the start of every OnToolGUI call and after a final
        /// measure, so they never accumulate across events.
        /// </summary>
        private readonly List<(Vector3, Vector3)> m_previewMeasures = new List<(Vector3, Vector3)>();
        private readonly List<(Vector3, Vector3, Vector3)> m_previewCrosses = new List<(Vector3, Vector3, Vector3)>();
        private readonly List<(Vector3, Vector3)> m_previewGuides = new List<(Vector3, Vector3)>();

        /// <summary>
        /// Set by any drag, so that the mouse-up ending a drag is not taken as a point pick.
        /// </summary>
        private bool m_dragged;


        internal void ResetTool()
        {
            m_firstSnapPoint = null;
            m_secondSnapPoint = null;

            m_measures.Clear();
            m_crosses.Clear();
            m_guides.Clear();

            m_dragged = false;

            ClearPreview();
        }


        private void ClearPreview()
        {
            m_previewMeasures.Clear();
            m_previewCrosses.Clear();
            m_previewGuides.Clear();
        }


        /// <summary>
        /// The order of steps matters. The preview is cleared before it is rebuilt, clicks are read
        /// after the preview is computed, and the final measure runs before drawing so a finished
        /// measurement shows in the same event.
        /// </summary>
        internal void OnToolGUI(SceneView p_sceneView)
        {
            if (!enable)
            {
                return;
            }

            if (!p_sceneView)
            {
                return;
            }

            EditorGUI.BeginChangeCheck();

            Event currentEvent = Event.current;
            // Holding Ctrl or Command enables every snap type and is also passed to ComputeMeasure
            // as p_forcePointToPoint.
            bool combineSnap = currentEvent.control || currentEvent.command;

            Snap.SnapType snapMask = combineSnap ? Snap.SnapType.VERTEX | Snap.SnapType.EDGE | Snap.SnapType.PLANE :
                                               Preferences.SnapMask;
            Snap.SnapPoint snapPoint = null;

            ClearPreview();

            PreviewSceneStage prefabStage = PrefabStageUtility.GetCurrentPrefabStage();
            var physicsScene = prefabStage == null ? Physics.defaultPhysicsScene : prefabStage.scene.GetPhysicsScene();
            // The global backface setting is saved, forced on for this single raycast, and
            // restored straight after, so other physics queries keep their own setting.
            bool queriesHitBackfaces = Physics.queriesHitBackfaces;
            Physics.queriesHitBackfaces = true;
            // The ray follows the mouse ray from the scene view, with infinite length and trigger
            // colliders ignored.
            Ray mouseRay = HandleUtility.GUIPointToWorldRay(Event.current.mousePosition);
            bool hitable = physicsScene.Raycast(mouseRay.origin, mouseRay.direction, 
                out RaycastHit hitInfo, float.PositiveInfinity, ~0, QueryTriggerInteraction.Ignore);
            Physics.queriesHitBackfaces = queriesHitBackfaces;

            UniversalRaycastHit universalHitInfo = hitable ? new UniversalRaycastHit(hitInfo) : new UniversalRaycastHit();

            // Hidden or unpickable objects leave snapPoint null, so no disc is drawn and a click
            // there picks nothing.
            SceneVisibilityManager visibilityManager = ScriptableSingleton<SceneVisibilityManager>.instance;
            // Not using CanBeHit as it does not check for selection
            if (hitable && !visibilityManager.IsHidden(universalHitInfo.transform.gameObject) &&
               !visibilityManager.IsPickingDisabled(universalHitInfo.transform.gameObject))
            {
                snapPoint = Snap.GetSnapPoint(universalHitInfo, m_firstSnapPoint, p_sceneView.camera, snapMask);
            }

            if (snapPoint != null)
            {
                // Scaling by GetHandleSize keeps the disc about the same size on screen whatever
                // the camera distance.
                float handleSize = HandleUtility.GetHandleSize(universalHitInfo.point) * 0.06f;
                Color snapColor = SnapColor(snapPoint);
                // A plane snap draws its disc flat in the plane by using the plane's axis as the
                // normal. Other snaps draw a disc facing the camera.
                Vector3 snapPointAxis = snapPoint.m_snapType == Snap.SnapType.PLANE ? snapPoint.m_axis : p_sceneView.camera.transform.forward;

                using (var scope = new Handles.DrawingScope(snapColor))
                {
                    Handles.DrawSolidDisc(snapPoint.m_point, snapPointAxis, handleSize);
                }

                // Since we snap along a line, we need to keep the same coordinates as our first snap point
                if (m_firstSnapPoint != null)
                {
                    // Clones are passed because ComputeMeasure can move p_second.m_point in the
                    // coincident-edge case. Without them the stored first point or the hovered
                    // point would drift from event to event. m_shape is still a shared reference.
                    ComputeMeasure(CloneSnapPoint(m_firstSnapPoint), CloneSnapPoint(snapPoint), universalHitInfo, combineSnap,
                                   m_previewMeasures, m_previewCrosses, m_previewGuides);
                }

                // The shape's lines are in the hit transform's local space, and DrawHighlight
                // converts them to world space.
                DrawHighlight(universalHitInfo.transform, snapPoint.m_shape?.m_lines, HighlightColor(snapPoint));
            }

            if (currentEvent.type == EventType.MouseDrag)
            {
                m_dragged = true;
            }

            if (currentEvent.type == EventType.MouseUp)
            {
                // Only a left click without Alt that did not end a drag picks a point. If
                // snapPoint is null, the first point stays unset, or the second stays null and no
                // final measure happens.
                if (!m_dragged && currentEvent.button == 0 && !currentEvent.alt)
                {
                    if (m_firstSnapPoint == null)
                    {
                        m_firstSnapPoint = snapPoint;
                    }
                    else
                    {
                        m_secondSnapPoint = snapPoint;
                    }
                }

                // Reset on every mouse-up, whichever button, so the next click is judged afresh.
                m_dragged = false;
            }

            // The first Escape cancels a pending measurement. An Escape with nothing pending wipes
            // the committed results.
            if (currentEvent.type == EventType.KeyUp && currentEvent.keyCode == KeyCode.Escape)
            {
                if (m_firstSnapPoint != null)
                {
                    m_firstSnapPoint = null;
                }
                else
                {
                    m_measures.Clear();
                    m_crosses.Clear();
                    m_guides.Clear();
                }
            }

            if (m_firstSnapPoint != null && m_secondSnapPoint != null)
            {
                // The final result now lives in the committed lists, so the preview built earlier
                // in this event is dropped to avoid drawing it twice.
                ProcessFinalMeasure(universalHitInfo, combineSnap);
                ClearPreview();
            }

            if (currentEvent.type == EventType.Layout)
            {
                // Registering a passive default control during Layout lets this tool take
                // scene-view clicks that no other handle claims.
                HandleUtility.AddDefaultControl(GUIUtility.GetControlID(GetHashCode(), FocusType.Passive));
            }

            // Committed results are drawn first and the preview on top. The preview's segments use
            // 60% alpha white.
            DrawGuides(m_guides, Color.grey);
            DrawMeasures(m_measures, Color.white);
            DrawCrosses(m_crosses);

            DrawGuides(m_previewGuides, Color.grey);
            DrawMeasures(m_previewMeasures, new Color(1, 1, 1, .6f));
            DrawCrosses(m_previewCrosses);

            // Repaint only for input events, and only when the change check reports a change.
            if (EditorGUI.EndChangeCheck() && (Event.current.type == EventType.MouseMove ||
                                               Event.current.type == EventType.MouseUp ||
                                               Event.current.type == EventType.MouseDrag ||
                                               Event.current.type == EventType.KeyDown ||
                                               Event.current.type == EventType.KeyUp))
            {
                SceneView.lastActiveSceneView?.Repaint();
            }
        }


        /// <summary>
        /// A null snap point falls to the default case and returns yellow, the same as a vertex
        /// snap.
        /// </summary>
        private static Color SnapColor(Snap.SnapPoint p_snapPoint)
        {
            switch (p_snapPoint?.m_snapType)
            {
                case Snap.SnapType.EDGE:
                    return Color.blue;
                case Snap.SnapType.PLANE:
                    return k_PlaneColor;
                default:
                    return Color.yellow;
            }
        }


        /// <summary>
        /// Edge and plane snaps are highlighted in their snap colour. A vertex snap is highlighted
        /// only when its shape's type is PLANE, and everything else, including null, gets the grey
        /// outline.
        /// </summary>
        private static Color HighlightColor(Snap.SnapPoint p_snapPoint)
        {
            bool isHighlightable = p_snapPoint?.m_snapType switch
            {
                Snap.SnapType.EDGE => true,
                Snap.SnapType.VERTEX => p_snapPoint.m_shape?.m_type == Interact.Geometry.Shape.Type.PLANE,
                Snap.SnapType.PLANE => true,
                _ => false,
            };

            return isHighlightable ? SnapColor(p_snapPoint) : k_ContextOutlineColor;
        }


        /// <summary>
        /// Copies each listed field into a new SnapPoint, so changing m_point on the copy leaves
        /// the source alone. m_shape is copied by reference, not deep-copied.
        /// </summary>
        private static Snap.SnapPoint CloneSnapPoint(Snap.SnapPoint p_snapPoint)
        {
            if (p_snapPoint == null)
            {
                return null;
            }

            return new Snap.SnapPoint
            {
                m_shapeId = p_snapPoint.m_shapeId,
                m_point = p_snapPoint.m_point,
                m_origin = p_snapPoint.m_origin,
                m_axis = p_snapPoint.m_axis,
                m_radius = p_snapPoint.m_radius,
                m_snapType = p_snapPoint.m_snapType,
                m_shape = p_snapPoint.m_shape
            };
        }


        /// <summary>
        /// Distance is multiplied by 1000 before Length.FromMm, so world units are read as metres.
        /// For example, points 0.25 apart give 250 mm, which is then formatted in
        /// Preferences.MeasureUnit.
        /// </summary>
        private void DrawMeasures(List<(Vector3, Vector3)> p_measures, Color p_color)
        {
            foreach ((Vector3 firstPoint, Vector3 secondPoint) in p_measures)
            {
                Vector3 textPosition = new Vector3((firstPoint.x + secondPoint.x) / 2,
                                                   (firstPoint.y + secondPoint.y) / 2,
                                                   (firstPoint.z + secondPoint.z) / 2);

                string text = Length.FromMm(Vector3.Distance(firstPoint, secondPoint) * 1_000).ToString(Preferences.MeasureUnit);

                using (var scope = new Handles.DrawingScope(p_color))
                {
                    Handles.DrawAAPolyLine(new Vector3[] { firstPoint, secondPoint });
                }

                Handles.Label(textPosition, text, Length.textStyle);
            }
        }


        /// <summary>
        /// Every guide is drawn as a dotted line with a screen-space dash size of 4.
        /// </summary>
        private void DrawGuides(List<(Vector3, Vector3)> p_guides, Color p_color)
        {
            using (var scope = new Handles.DrawingScope(p_color))
            {
                foreach ((Vector3 firstPoint, Vector3 secondPoint) in p_guides)
                {
                    Handles.DrawDottedLine(firstPoint, secondPoint, 4f);
                }
            }
        }


        /// <summary>
        /// Each arm is 0.2 times the handle size at the position. For example, axis (0,1,0) and
        /// arbitrary axis (1,0,0) give a normal of Cross = (0,0,-1), so the arms lie along x and z,
        /// perpendicular to the axis.
        /// </summary>
        private void DrawCrosses(List<(Vector3, Vector3, Vector3)> p_crosses)
        {
            foreach ((Vector3 position, Vector3 axis, Vector3 arbitraryAxis) in p_crosses)
            {
                float handleSize = HandleUtility.GetHandleSize(position) * 0.2f;

                Handles.DrawLine(position, position + arbitraryAxis * handleSize);
                Handles.DrawLine(position, position - arbitraryAxis * handleSize);

                Vector3 normal = Vector3.Cross(axis, arbitraryAxis);

                Handles.DrawLine(position, position + normal * handleSize);
                Handles.DrawLine(position, position - normal * handleSize);
            }
        }


        /// <summary>
        /// The Select is lazy, and points are transformed only when the caller enumerates them
        /// (ToArray in DrawHighlight).
        /// </summary>
        private IEnumerable<Vector3> ShapeLinesToWorldSpace(Transform p_hitTransform, IEnumerable<Vector3> p_lines)
        {
            return p_lines.Select(point => p_hitTransform.TransformPoint(point));
        }


        /// <summary>
        /// Nothing is drawn without both a live transform and a line list. The points are joined as
        /// one connected polyline of width k_highlightLineWidth.
        /// </summary>
        private void DrawHighlight(Transform p_hitTransform, IEnumerable<Vector3> p_lines, Color p_color)
        {
            if (p_hitTransform && p_lines != null)
            {
                using (var scope = new Handles.DrawingScope(p_color))
                {
                    var shapeLinesToWorldSpace = ShapeLinesToWorldSpace(p_hitTransform, p_lines);
                    Handles.DrawAAPolyLine(k_highlightLineWidth, shapeLinesToWorldSpace.ToArray());
                }
            }
        }


        /// <summary>
        /// Only one measurement is kept at a time: the old results are cleared before the new one
        /// is appended. Both points are then nulled so the next click starts over.
        /// </summary>
        internal void ProcessFinalMeasure(UniversalRaycastHit p_hitInfo, bool p_forcePointToPoint = false)
        {
            m_measures.Clear();
            m_crosses.Clear();
            m_guides.Clear();

            ComputeMeasure(m_firstSnapPoint, m_secondSnapPoint, p_hitInfo, p_forcePointToPoint, m_measures, m_crosses, m_guides);

            m_firstSnapPoint = null;
            m_secondSnapPoint = null;
        }


        /// <summary>
        /// Appends to the given lists without clearing them, leaving that to callers. Null inputs
        /// add nothing. In the coincident-edge case it also moves p_second.m_point, so callers pass
        /// clones when the originals must not change.
        /// </summary>
        internal static void ComputeMeasure(Snap.SnapPoint p_first, Snap.SnapPoint p_second, UniversalRaycastHit p_hitInfo,
                                            bool p_forcePointToPoint, List<(Vector3, Vector3)> p_measures,
                                            List<(Vector3, Vector3, Vector3)> p_crosses, List<(Vector3, Vector3)> p_guides)
        {
            if (p_first == null || p_second == null)
            {
                return;
            }

            bool isEdgeToEdge = p_first.m_snapType == Snap.SnapType.EDGE && p_second.m_snapType == Snap.SnapType.EDGE;
            // Edges count as parallel when their normalized axes are collinear, whichever way each
            // edge points.
            bool isParallelEdges = isEdgeToEdge && AreVectorsCollinear(p_first.m_axis.normalized, p_second.m_axis.normalized);

            // Named for the first and second snap being a plane snap respectively, which selects
            // the plane cases further down.
            bool isTopToTop = p_first.m_snapType == Snap.SnapType.PLANE;
            bool isBottomToBottom = p_second.m_snapType == Snap.SnapType.PLANE;

            // Forcing point-to-point applies only when the points are more than k_MinMeasure
            // apart. Closer points fall through to the snap-type cases.
            if (p_forcePointToPoint && Vector3.Distance(p_first.m_point, p_second.m_point) > k_MinMeasure)
            {
                p_measures.Add((p_first.m_point, p_second.m_point));
                return;
            }

            // Example: if V is (3,0,4) and the radius is 0.5, V normalized is (0.6,0,0.8), scaled
            // to (0.3,0,0.4) and added to the second point. If V is zero, normalized gives zero
            // and a zero-length measure is added.
            if (isEdgeToEdge && p_first.m_point == p_second.m_point)
            {
                // This will never be bottom to bottom case because snaping on bottom implies snaping on edge (hence vertex).

                // Compute vector from first point, and project cursor on plane with p_first as origin point and normal,
                // and p_second as plane. Then subtract the p_second point from the projected point to have result vector V.
                Vector3 distance = ProjectPointOnPlane(p_first.m_axis, p_first.m_point, p_hitInfo.point) - p_second.m_point;

                // Normalize V and multiplie by p_second.m_radius.
                Vector3 normalized = distance.normalized * p_second.m_radius;

                // Add the result to p_second.m_position.
                p_second.m_point += normalized;

                p_measures.Add((p_first.m_point, p_second.m_point));
            }
            else if (isEdgeToEdge && isParallelEdges)
            {
                // An offset collinear with the first axis means both points lie on the same line,
                // so the single direct segment is the measure.
                if (AreVectorsCollinear(p_second.m_point - p_first.m_point, p_first.m_axis))
                {
                    p_measures.Add((p_first.m_point, p_second.m_point));
                }
                else // Special case, edges are parallel but do not actually overlap
                {
                    // The measure is split into the gap across the two lines, from the first point
                    // to the value GetClosestPointOnLine returns on the second edge's line, and
                    // the run along that line to the second point.
                    Vector3 closestPointOnLine = GetClosestPointOnLine(p_second.m_axis, p_second.m_point, p_first.m_point);

                    Vector3 arbitraryAxis = (p_first.m_point - closestPointOnLine).normalized;

                    float measure1 = Vector3.Distance(p_first.m_point, closestPointOnLine);
                    float measure2 = Vector3.Distance(p_second.m_point, closestPointOnLine);

                    // Segments of 0.001 or less are dropped. Crosses are added only with the
                    // across segment.
                    if (measure1 > 0.001f)
                    {
                        p_measures.Add((p_first.m_point, closestPointOnLine));
                        p_crosses.Add((closestPointOnLine, p_second.m_axis, arbitraryAxis));
                        p_crosses.Add((p_first.m_point, p_first.m_axis, arbitraryAxis));
                    }
                    if (measure2 > 0.001f)
                    {
                        p_measures.Add((p_second.m_point, closestPointOnLine));
                    }
                }
            }
            else if (isEdgeToEdge)
            {
                // Project the second point on the first edge line, then measure along the axis and across to the second point.
                Vector3 normalizedAxis = p_first.m_axis.normalized;

                // Signed length of the second point's offset along the first edge. Example: first
                // point (0,0,0), axis (2,0,0), second point (3,4,0) gives 3, a foot at (3,0,0) and
                // an across vector (0,4,0) of length 4. That yields segments of 3 and 4 with
                // crosses at the first point, the corner and the second point.
                float projectedDistanceOnAxis = Vector3.Dot(p_second.m_point - p_first.m_point, normalizedAxis);

                // Actual position of the measure axis in world space
                Vector3 actualMeasureAxis = p_first.m_point + normalizedAxis * projectedDistanceOnAxis;

                Vector3 arbitraryAxis = p_second.m_point - actualMeasureAxis;
                float measure2 = arbitraryAxis.magnitude;

                if (Mathf.Abs(projectedDistanceOnAxis) > 0.001f)
                {
                    p_measures.Add((p_first.m_point, actualMeasureAxis));
                    p_crosses.Add((p_first.m_point, normalizedAxis, arbitraryAxis.normalized));
                }
                if (measure2 > 0.001f)
                {
                    p_measures.Add((actualMeasureAxis, p_second.m_point));

                    if (Mathf.Abs(projectedDistanceOnAxis) > 0.001f)
                    {
                        // The corner cross is added only when both legs exist, so no cross marks a
                        // corner that is not there.
                        p_crosses.Add((actualMeasureAxis, normalizedAxis, arbitraryAxis.normalized));
                    }

                    p_crosses.Add((p_second.m_point, p_second.m_axis, arbitraryAxis.normalized));
                }

                // When both legs are under 0.001, the points coincide and a single direct,
                // near-zero segment is recorded instead.
                if (Mathf.Abs(projectedDistanceOnAxis) <= 0.001f && measure2 <= 0.001f)
                {
                    p_measures.Add((p_first.m_point, p_second.m_point));
                    return;
                }
            }
            else if (isTopToTop && isBottomToBottom)
            {
                ComputePlaneToPlaneMeasure(p_first, p_second, p_measures, p_crosses, p_guides);
            }
            else if (isTopToTop || isBottomToBottom)
            {
                // The plane snap is passed as the plane and the other snap as the point, whichever
                // came first.
                Snap.SnapPoint planePoint = isTopToTop ? p_first : p_second;

                ComputePointToPlaneMeasure(isTopToTop ? p_second : p_first, planePoint, p_measures, p_crosses, p_guides);
            }
            else
            {
                // Any other pairing, such as vertex to vertex or edge to vertex, is measured as a
                // straight segment.
                p_measures.Add((p_first.m_point, p_second.m_point));
            }
        }


        /// <summary>
        /// Draws a segment from the point to its projection on the plane, through the plane snap's
        /// point along its axis, with a cross at the projected point. A dotted guide links the
        /// plane snap to that point when they differ. A point already within k_MinMeasure of the
        /// plane measures directly to the plane's snap point.
        /// </summary>
        private static void ComputePointToPlaneMeasure(Snap.SnapPoint p_point, Snap.SnapPoint p_plane,
                                                       List<(Vector3, Vector3)> p_measures, List<(Vector3, Vector3, Vector3)> p_crosses,
                                                       List<(Vector3, Vector3)> p_guides)
        {
            Vector3 projectedPoint = ProjectPointOnPlane(p_plane.m_axis, p_plane.m_point, p_point.m_point);

            if (Vector3.Distance(p_point.m_point, projectedPoint) <= k_MinMeasure)
            {
                p_measures.Add((p_point.m_point, p_plane.m_point));
                return;
            }

            p_measures.Add((p_point.m_point, projectedPoint));
            p_crosses.Add((projectedPoint, p_plane.m_axis, GetAnyPerpendicular(p_plane.m_axis)));

            if (Vector3.Distance(p_plane.m_point, projectedPoint) > k_MinMeasure)
            {
                p_guides.Add((p_plane.m_point, projectedPoint));
            }
        }


        /// <summary>
        /// Planes that are not parallel within k_MinMeasure get a direct segment. For parallel
        /// planes, the second point is projected onto the first plane, and the gap is measured from
        /// there with a cross and an optional guide. Coplanar planes also fall back to the direct
        /// segment.
        /// </summary>
        private static void ComputePlaneToPlaneMeasure(Snap.SnapPoint p_first, Snap.SnapPoint p_second,
                                                       List<(Vector3, Vector3)> p_measures, List<(Vector3, Vector3, Vector3)> p_crosses,
                                                       List<(Vector3, Vector3)> p_guides)
        {
            if (!ArePlanesParallel(p_first.m_axis, p_second.m_axis, k_MinMeasure))
            {
                p_measures.Add((p_first.m_point, p_second.m_point));
                return;
            }

            Vector3 projectedPoint = ProjectPointOnPlane(p_first.m_axis, p_first.m_point, p_second.m_point);

            if (Vector3.Distance(p_second.m_point, projectedPoint) <= k_MinMeasure)
            {
                p_measures.Add((p_first.m_point, p_second.m_point));
                return;
            }

            p_measures.Add((p_second.m_point, projectedPoint));
            p_crosses.Add((projectedPoint, p_first.m_axis, GetAnyPerpendicular(p_first.m_axis)));

            if (Vector3.Distance(p_first.m_point, projectedPoint) > k_MinMeasure)
            {
                p_guides.Add((p_first.m_point, projectedPoint));
            }
        }
    }
}
