/*
 * Runs a desktop angle-measuring tool as a three-state machine, with OnUpdatePreview handling
 * hover feedback and OnMeasure handling clicks. In FIRST_AXIS, a click on an edge snap records
 * that edge and draws a green highlight. In SECOND_AXIS, a click on a different edge intersects
 * the two edge lines to find the vertex and creates an arc object there. In RESIZING, hovering
 * sets the arc radius and which side of the angle it covers, and a click finalizes it with a
 * degree label after removing earlier finished measures. Every frame, Update rescales line widths
 * and labels by their distance from the camera; all highlights, arcs and labels live under one
 * container object that Update scans.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Interact.Geometry;
using UnityEngine;
using Shader = UnityEngine.Shader;

namespace Interact.Immersion.Tools
{
    public class ProtractorTool : MonoBehaviour, IMeasureTool
    {
        // Measures members
        private Snap.SnapPoint         m_startSnap, m_endSnap;
        /// <summary>
        /// Transform of the object whose edge was picked first, kept so MeasureSecondAxis can turn
        /// that edge's local points into world points after the hover has moved elsewhere.
        /// </summary>
        private Transform              m_startTransform;
        /// <summary>
        /// Finished arc objects; after MeasureApplyResize it holds at most one, because that method
        /// clears the list before adding.
        /// </summary>
        private List<GameObject>       m_angles;
        /// <summary>
        /// A struct stored by value; UpdateAngle takes it by ref so that its radius write lands in
        /// this field rather than in a copy.
        /// </summary>
        private AngleMeasure           m_currentAngleMeasure;

        // Active tool members
        private GameObject          m_currentLabel;
        /// <summary>
        /// Lives on the tool's own GameObject, not under the container, so UpdateLines does not
        /// reach it and Update sizes it separately.
        /// </summary>
        private LineRenderer        m_outlineRenderer;

        /// <summary>
        /// m_secondLine first holds the edge highlight made on the first click;
        /// UpdateSecondAxisPreview then moves that same line onto the hovered edge.
        /// </summary>
        private GameObject      m_firstLine, m_secondLine;
        /// <summary>
        /// Created with no parent, so it sits at the scene root and does not move with the tool.
        /// </summary>
        private GameObject      m_measuresContainer;
        private Camera          m_mainCam;

        // Highlight measure tool
        private GameObject      m_hoverHighlight;
        private LineRenderer        m_hoverLine;

        // Desktop measure tool args
        private DesktopMeasureTool m_desktopMeasureTool;

        // Measure state machine
        private MeasureStateEnum m_measureState;

        private void Awake()
        {
            m_angles = new List<GameObject>();

            // Reuses a LineRenderer already on the object and adds one only if none exists; the
            // ternary relies on Unity's bool conversion of components.
            m_outlineRenderer = gameObject.GetComponent<LineRenderer>() ? gameObject.GetComponent<LineRenderer>() : gameObject.AddComponent<LineRenderer>();

            m_desktopMeasureTool = GetComponent<DesktopMeasureTool>();
            // Update and the builders use m_mainCam and m_desktopMeasureTool without null checks,
            // so a DesktopNavigation with a child Camera must be in the scene and a
            // DesktopMeasureTool on this object.
            m_mainCam = FindFirstObjectByType<DesktopNavigation.DesktopNavigation>().gameObject.GetComponentInChildren<Camera>();

            m_measuresContainer = new GameObject
            {
                name = "Protractor Container"
            };

            m_hoverHighlight = new GameObject
            {
                name = "Hover Highlight",
                transform =
                {
                    parent = m_measuresContainer.transform
                }
            };

            m_hoverLine = m_hoverHighlight.AddComponent<LineRenderer>();
            m_hoverLine.positionCount = 2;

            m_hoverLine.material = new Material(Shader.Find("GUI/Text Shader"))
            {
                name = "Hover Line"
            };
            m_hoverLine.startColor = new Color(0, .5f, 0, 1);
            m_hoverLine.endColor = new Color(0, .5f, 0, 1);

            // Hidden until UpdateFirstAxisPreview finds an edge snap under the cursor.
            m_hoverHighlight.SetActive(false);
        }

        /// <summary>
        /// Width is distance times LineSize, so lines keep a similar on-screen thickness; for
        /// example, with LineSize 0.002 an endpoint 5 units from the camera gets width 0.01.
        /// </summary>
        private void Update()
        {
            var camPosition = m_mainCam.transform.position;
            // The outline's first two positions are read even while it is disabled, and the hover
            // line below reuses these distances rather than its own endpoints.
            var currentLabelStartDistance = Vector3.Distance(camPosition, m_outlineRenderer.GetPosition(0));
            var currentLabelEndDistance = Vector3.Distance(camPosition, m_outlineRenderer.GetPosition(1));

            if (m_outlineRenderer.enabled)
            {
                m_outlineRenderer.startWidth = currentLabelStartDistance * m_desktopMeasureTool.LineSize;
                m_outlineRenderer.endWidth = currentLabelEndDistance * m_desktopMeasureTool.LineSize;
            }

            // This checks the component flag, which stays true when m_hoverHighlight is
            // deactivated; while the highlight is active, UpdateLines then recomputes its widths
            // from its own endpoints.
            if (m_hoverLine.enabled)
            {
                m_hoverLine.startWidth = currentLabelStartDistance * m_desktopMeasureTool.LineSize;
                m_hoverLine.endWidth = currentLabelEndDistance * m_desktopMeasureTool.LineSize;
            }

            UpdateLabels();
            UpdateLines();
        }
        private void UpdateLabels()
        {
            foreach (var textMesh in m_measuresContainer.GetComponentsInChildren<TextMesh>())
            {
                var tr = textMesh.transform;
                var labelPosition = tr.position;
                var camPosition = m_mainCam.transform.position;
                // Looking at the point mirrored through the label turns the label's forward axis
                // away from the camera, which makes the TextMesh read correctly; a label at the
                // origin with the camera at (0,0,-5) looks toward (0,0,5).
                tr.LookAt((2 * labelPosition) - camPosition);

                // Scale grows linearly with distance and stops growing at 10 units, which keeps
                // near labels a constant screen size.
                var labelScale = Mathf.Clamp(Vector3.Distance(labelPosition, camPosition), 0, 10);
                tr.localScale = new Vector3(labelScale, labelScale, labelScale);
            }

        }

        private void UpdateLines()
        {
            var camPosition = m_mainCam.transform.position;
            // GetComponentsInChildren skips inactive objects here, so hidden highlights keep their
            // last widths.
            foreach (var lineRenderer in m_measuresContainer.GetComponentsInChildren<LineRenderer>())
            {
                var startDistance = Vector3.Distance(camPosition, lineRenderer.GetPosition(0));
                var endDistance = Vector3.Distance(camPosition, lineRenderer.GetPosition(1));

                lineRenderer.startWidth = startDistance * m_desktopMeasureTool.LineSize;
                lineRenderer.endWidth = endDistance * m_desktopMeasureTool.LineSize;
            }
        }

        private void UpdateFirstAxisPreview(UniversalRaycastHit p_hit)
        {
            Snap.SnapPoint l_snap = Snap.GetSnapPoint(p_hit, m_startSnap, m_mainCam);

            // Only EDGE snaps are previewed; the shape's first two line points are local to the
            // hit object and are transformed into world space.
            if (l_snap != null && l_snap.m_snapType == Snap.SnapType.EDGE)
            {
                m_hoverHighlight.SetActive(true);
                m_hoverLine.SetPosition(0, p_hit.transform.TransformPoint(l_snap.m_shape.m_lines[0]));
                m_hoverLine.SetPosition(1, p_hit.transform.TransformPoint(l_snap.m_shape.m_lines[1]));
            }
            else
            {
                m_hoverHighlight.SetActive(false);
            }
        }

        private void UpdateSecondAxisPreview(UniversalRaycastHit p_hit)
        {
            var l_lineRenderer = m_secondLine.GetComponent<LineRenderer>();
            // Unlike the first-axis preview, any snap type is drawn here, and the result is stored
            // so m_endSnap always reflects the last hover.
            m_endSnap = Snap.GetSnapPoint(p_hit, m_startSnap, m_mainCam);
            if (m_endSnap != null)
            {
                m_secondLine.SetActive(true);
                l_lineRenderer.SetPosition(0, p_hit.transform.TransformPoint(m_endSnap.m_shape.m_lines[0]));
                l_lineRenderer.SetPosition(1, p_hit.transform.TransformPoint(m_endSnap.m_shape.m_lines[1]));
            }
            else
            {
                m_secondLine.SetActive(false);
            }
        }

        public void OnUpdatePreview(UniversalRaycastHit? p_hit)
        {
            // A null hit hides only the outline; hover and axis previews keep their last state.
            if (p_hit == null)
            {
                m_outlineRenderer.enabled = false;
                return;
            }
            // A hit point of infinite magnitude is ignored entirely, leaving all previews as they
            // were.
            if (float.IsPositiveInfinity(p_hit.Value.point.magnitude))
            {
                return;
            }

            UniversalRaycastHit l_hit = (UniversalRaycastHit) p_hit;
            if (!l_hit.transform)
            {
                return;
            }

            if (l_hit.transform.gameObject)
            {
                Snap.SnapPoint l_snap = Snap.GetSnapPoint(l_hit, m_startSnap, m_mainCam);
                UpdateOutline(l_hit );
            }

            // The state decides which preview runs; RESIZING receives the nullable hit unchanged.
            switch (m_measureState)
            {
                case MeasureStateEnum.FIRST_AXIS:
                    UpdateFirstAxisPreview(l_hit);
                    break;
                case MeasureStateEnum.SECOND_AXIS:
                    UpdateSecondAxisPreview(l_hit);
                    break;
                case MeasureStateEnum.RESIZING:
                    MeasureResizing(p_hit);
                    break;
            }
        }

        private void UpdateOutline(UniversalRaycastHit p_hit)
        {
            // A triangle index of -1 means the hit carries no mesh triangle, so no shape can be
            // looked up and the previous outline stays.
            if (p_hit.triangleIndex == -1)
            {
                return;
            }


            var l_hoveredGo = p_hit.transform.gameObject;
            var l_shapeDetection = l_hoveredGo.GetComponent<ShapeDetection>();
            if (l_shapeDetection != null)
            {
                int           l_shapeID = -1;
                int           l_lineId = -1;
                Shape l_shape = null;
                // Both IDs start at -1 and are filled through ref; a shape is fetched only when
                // both come back non-negative.
                l_shapeDetection.GetClosestShape(p_hit.point, p_hit.collider, p_hit.triangleIndex, ref l_shapeID, ref l_lineId);
                if (l_lineId > -1 && l_shapeID > -1)
                {
                    l_shape = l_shapeDetection.GetShape(l_shapeID, l_lineId);
                }
                if (l_shape != null)
                {
                    // Every shape point goes from the hovered object's local space to world space,
                    // so the outline can have more than two positions.
                    var outlines = l_shape.m_lines.Select(p_line => l_hoveredGo.transform.TransformPoint(p_line)).ToArray();

                    m_outlineRenderer.enabled = true;
                    m_outlineRenderer.positionCount = outlines.Length;
                    m_outlineRenderer.SetPositions(outlines);

                    // These flat widths last only until the next Update, which rescales them by
                    // camera distance.
                    m_outlineRenderer.startWidth = m_desktopMeasureTool.LineSize;
                    m_outlineRenderer.endWidth = m_desktopMeasureTool.LineSize;
                }
            }

        }

        /// <summary>
        /// The renderer uses local space and the object is placed at the vertex, so the points
        /// UpdateAngle writes are offsets from the vertex. Setting the component's name renames the
        /// GameObject; with two stored angles the new one is named "Angle_2".
        /// </summary>
        private GameObject CreateAngle(Vector3 p_center, float p_lineSize, Color p_color)
        {
            var angle = new GameObject();

            angle.transform.parent = m_measuresContainer.transform;
            var l_renderer = angle.AddComponent<LineRenderer>();
            l_renderer.name = "Angle_" + m_angles.Count;

            l_renderer.material.color = p_color;
            l_renderer.useWorldSpace = false;
            l_renderer.startWidth = p_lineSize;
            l_renderer.endWidth = p_lineSize;
            angle.transform.position = p_center;
            return angle;
        }

        private void AddValueLabel(AngleMeasure p_measure, Vector3 p_hitNormal, bool p_reverse)
        {
            var containerGO = new GameObject();
            var valueGO = new GameObject();
            // Vector3.Angle returns degrees in [0, 180]; it is converted to radians because
            // RotateTowards takes radians.
            var angle = Vector3.Angle(m_currentAngleMeasure.m_firstDir, m_currentAngleMeasure.m_secondDir) * Mathf.Deg2Rad;

            var labelYDir = Vector3.Cross(p_measure.m_firstDir, p_hitNormal).normalized;

            // The first arm is nudged 0.01 rad toward labelYDir to choose a rotation side, then
            // rotated half the angle toward the second arm to get the bisector.
            var middleDir = Vector3.RotateTowards(Vector3.RotateTowards(m_currentAngleMeasure.m_firstDir, labelYDir, .01f, 0), m_currentAngleMeasure.m_secondDir, angle / 2, 0).normalized;
            // Reversed, the label moves to the opposite side and shows the reflex value; arms 90°
            // apart give a flipped bisector 135° from each arm, so the label reads 270°.
            if (p_reverse)
            {
                middleDir *= -1;
                angle = Vector3.Angle(m_currentAngleMeasure.m_firstDir, middleDir);
                angle += Vector3.Angle(m_currentAngleMeasure.m_secondDir, middleDir);

                angle *= Mathf.Deg2Rad;
            }

            // The label sits just outside the arc at 1.1 times its radius and, below, is lifted
            // 0.001 along the surface normal.
            var labelPosition = m_currentAngleMeasure.m_angle.transform.position + (middleDir * (m_currentAngleMeasure.m_radius * 1.1f));

            containerGO.transform.parent = p_measure.m_angle.transform;
            containerGO.name = "Value";
            containerGO.transform.position = labelPosition + (p_hitNormal * 0.001f);

            valueGO.transform.parent = containerGO.transform;
            valueGO.transform.localPosition = Vector3.zero;
            valueGO.name = "AbsoluteValue";

            var labelYRotation = Quaternion.LookRotation(-p_hitNormal, Vector3.up);
            containerGO.transform.localRotation = labelYRotation;

            var l_textMesh = valueGO.AddComponent<TextMesh>();
            l_textMesh.anchor = TextAnchor.UpperCenter;
            // The value is rounded to whole degrees and formatted with the invariant culture, so
            // the digits do not depend on the user's locale.
            l_textMesh.text = (Mathf.Round(angle * Mathf.Rad2Deg)).ToString(CultureInfo.InvariantCulture) + "°";
            l_textMesh.color = Color.black;
            l_textMesh.fontSize = m_desktopMeasureTool.TextSize;

            l_textMesh.characterSize = .01f;
        }

        /// <summary>
        /// A two-point green world-space line; SetPositions fills the two positions a new
        /// LineRenderer has by default.
        /// </summary>
        private GameObject CreateAxisHighlight(Vector3 p_start, Vector3 p_end)
        {
            var highlight = new GameObject
            {
                name = "Highlight",
                transform =
                {
                    parent = m_measuresContainer.transform
                }
            };
            var renderer = highlight.AddComponent<LineRenderer>();
            renderer.loop = false;
            renderer.startColor = new Color(0, .5f, 0, 1);
            renderer.endColor = new Color(0, .5f, 0, 1);
            renderer.startWidth = m_desktopMeasureTool.LineSize;
            renderer.endWidth = m_desktopMeasureTool.LineSize;
            renderer.useWorldSpace = true;
            renderer.material.shader = Shader.Find("GUI/Text Shader");
            renderer.SetPositions(new[]{p_start, p_end});
            return highlight;
        }

        private void MeasureFirstAxis(UniversalRaycastHit? p_raycastHit)
        {
            if (p_raycastHit == null)
            {
                return;
            }

            var l_raycastHit = (UniversalRaycastHit) p_raycastHit;
            var l_hitTransform = l_raycastHit.transform;
            // A hit with no triangle or no transform is ignored and the state stays FIRST_AXIS.
            if (l_raycastHit.triangleIndex < 0 || !l_hitTransform)
            {
                return;
            }

            var hitGo = l_hitTransform.gameObject;
            if (!hitGo)
            {
                return;
            }
            m_startSnap = Snap.GetSnapPoint(p_raycastHit.Value, m_startSnap, m_mainCam);
            // A non-edge snap is still stored in m_startSnap, but the state does not advance, so
            // the next click tries again.
            if (m_startSnap != null && m_startSnap.m_snapType == Snap.SnapType.EDGE)
            {
                m_firstLine = null;
                m_startTransform = l_hitTransform;

                // Create a first angle line
                m_secondLine = CreateAxisHighlight(l_raycastHit.transform.TransformPoint(m_startSnap.m_shape.m_lines[0]), l_raycastHit.transform.TransformPoint(m_startSnap.m_shape.m_lines[1]));

                m_measureState = MeasureStateEnum.SECOND_AXIS;
            }
        }

        private static bool LineLineIntersection(out Vector3 p_intersection, Vector3 p_linePoint1, Vector3 p_lineVec1, Vector3 p_linePoint2, Vector3 p_lineVec2)
        {
            Vector3 l_lineToLine = p_linePoint2 - p_linePoint1;
            Vector3 l_cross1 = Vector3.Cross(p_lineVec1, p_lineVec2);
            Vector3 l_cross2 = Vector3.Cross(l_lineToLine, p_lineVec2);

            if (Mathf.Abs(Vector3.Dot(l_lineToLine, l_cross1)) < 0.0001f && l_cross1.sqrMagnitude > 0.0001f)
            {
                float l_distance = Vector3.Dot(l_cross2, l_cross1) / l_cross1.sqrMagnitude;
                p_intersection = p_linePoint1 + p_lineVec1 * l_distance;
                return true;
            }

            p_intersection = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Returns the unit vector from the point toward whichever endpoint is farther, so the arm
        /// points away from the vertex; a tie picks p_start. For a point at the origin with ends
        /// (1,0,0) and (3,0,0) it returns (1,0,0).
        /// </summary>
        private Vector3 GetDirAway(Vector3 p_point, Vector3 p_start, Vector3 p_end)
        {
            Vector3 res = p_start;
            if (Vector3.Distance(p_point, p_end) > Vector3.Distance(p_point, p_start))
            {
                res = p_end;
            }

            return (res - p_point).normalized;
        }

        private void MeasureSecondAxis(UniversalRaycastHit? p_raycastHit)
        {
            if (p_raycastHit == null)
            {
                return;
            }

            var l_raycastHit = (UniversalRaycastHit) p_raycastHit;

            // A hit with no triangle keeps the tool waiting for the second edge.
            if (l_raycastHit.triangleIndex < 0)
            {
                m_measureState = MeasureStateEnum.SECOND_AXIS;
                return;
            }

            if (!l_raycastHit.transform)
            {
                return;
            }
            var l_go = l_raycastHit.transform.gameObject;
            if (!l_go)
            {
                return;
            }

            m_endSnap = Snap.GetSnapPoint(l_raycastHit, m_startSnap, m_mainCam);

            if (m_endSnap == null)
            {
                return;
            }

            // Can't measure the same object
            if (m_startSnap.m_shapeId == m_endSnap.m_shapeId)
            {
                return;
            }

            // Handle measure types
            if (m_startSnap.m_snapType != Snap.SnapType.EDGE || m_endSnap.m_snapType != Snap.SnapType.EDGE)
            {
                Destroy(m_firstLine);
                Destroy(m_secondLine);
                m_measureState = MeasureStateEnum.FIRST_AXIS;
                return;
            }

            Destroy(m_firstLine);
            Destroy(m_secondLine);

            (Vector3 Item1, Vector3 Item2) firstLineVertices = (m_startTransform.TransformPoint(m_startSnap.m_shape.m_lines[0]), m_startTransform.TransformPoint(m_startSnap.m_shape.m_lines[1]));

            (Vector3 Item1, Vector3 Item2) secondLineVertices = (l_go.transform.TransformPoint(m_endSnap.m_shape.m_lines[0]), l_go.transform.TransformPoint(m_endSnap.m_shape.m_lines[1]));
            // These are unit directions from each edge's second point to its first, as
            // LineLineIntersection's threshold assumes.
            var firstLineDir = Vector3.Normalize(firstLineVertices.Item1 - firstLineVertices.Item2);
            var secondLineDir = Vector3.Normalize(secondLineVertices.Item1 - secondLineVertices.Item2);

            // Lines that do not meet (parallel, or skew in 3D) abandon the measure back to
            // FIRST_AXIS without creating an arc.
            if (LineLineIntersection(out var centerMeasure, firstLineVertices.Item1, firstLineDir, secondLineVertices.Item1, secondLineDir))
            {
                var firstDir = GetDirAway(centerMeasure, firstLineVertices.Item1, firstLineVertices.Item2);
                var secondDir = GetDirAway(centerMeasure, secondLineVertices.Item1, secondLineVertices.Item2);

                var angle = CreateAngle(centerMeasure, 0.0025f, Color.black);
                m_currentAngleMeasure.m_angle = angle;
                m_currentAngleMeasure.m_firstDir = firstDir;
                m_currentAngleMeasure.m_secondDir = secondDir;
                // The starting radius of 0.1 only seeds the struct; the first RESIZING preview
                // replaces it with the cursor distance.
                m_currentAngleMeasure.m_radius = .1f;
                m_measureState = MeasureStateEnum.RESIZING;
            }
            else
            {
                m_measureState = MeasureStateEnum.FIRST_AXIS;
            }
        }

        private void UpdateAngle(ref AngleMeasure p_angleMeasure, float p_radius, Vector3 p_hitNormal, bool p_reverse)
        {

            var l_lineRender = p_angleMeasure.m_angle.GetComponent<LineRenderer>();

            // 100 samples split into two halves of 50; each step turns at most 2π/100 rad (3.6°),
            // and RotateTowards stops at its target, so leftover points in a half pile up on it.
            // For arms 90° apart, about 13 steps reach the bisector.
            int nbSample = 100;

            float increment = Mathf.PI * 2 / nbSample;

            var poligon = new Vector3[nbSample];

            var middleDir = (p_angleMeasure.m_firstDir + p_angleMeasure.m_secondDir).normalized;

            // Flipping the bisector makes the arc sweep through the reflex side of the angle.
            if (p_reverse)
            {
                middleDir *= -1;
            }

            var startDir = p_angleMeasure.m_firstDir;

            var crossProduct = Vector3.Cross(p_angleMeasure.m_firstDir, p_hitNormal).normalized;
            // Opposite arms sum to zero, so the bisector is undefined; the in-plane perpendicular
            // is used instead. The check is an exact comparison with zero.
            if (middleDir.magnitude.Equals(0))
            {
                middleDir = crossProduct;
            }

            startDir = Vector3.RotateTowards(startDir, crossProduct, .01f, 0);
            for (int i = 0; i < nbSample / 2; i++)
            {
                // Points are local to the arc object and raised 0.001 along the surface normal.
                poligon[i] = (startDir * p_radius) + (p_hitNormal * 0.001f);
                startDir = Vector3.RotateTowards(startDir, middleDir, increment, 0);
            }
            for (int i = nbSample / 2; i < nbSample; i++)
            {
                poligon[i] = (startDir * p_radius) + (p_hitNormal * 0.001f);
                startDir = Vector3.RotateTowards(startDir, p_angleMeasure.m_secondDir, increment, 0);
            }

            // The last sample is overwritten with the direction after the final rotation step, so
            // the arc ends one step closer to the second arm.
            poligon[nbSample - 1] = (startDir * p_radius) + (p_hitNormal * 0.001f);
            p_angleMeasure.m_radius = p_radius;

            l_lineRender.positionCount = poligon.Length;
            l_lineRender.SetPositions(poligon);
        }

        private bool DirIsReverse(Vector3 p_firstDir, Vector3 p_secondDir)
        {
            // True when the two directions are more than 90° apart.
            return Vector3.Dot(p_firstDir, p_secondDir) < 0;
        }

        private void MeasureResizing(UniversalRaycastHit? p_raycastHit)
        {
            if (p_raycastHit == null)
            {
                return;
            }

            var l_raycastHit = (UniversalRaycastHit) p_raycastHit;

            var angle = m_currentAngleMeasure.m_angle;

            // The radius follows the cursor: it is the distance from the vertex to the hit point.
            var radius = Vector3.Distance(l_raycastHit.point, angle.transform.position);

            var hitDir = (l_raycastHit.point - m_currentAngleMeasure.m_angle.transform.position).normalized;

            // The cursor picks the side: with arms (1,0,0) and (0,1,0), a hit direction of
            // (-1,-0.2,0) gives a dot product of -1.2 with their sum, so the arc turns reverse.
            var measureIsReverse = DirIsReverse(m_currentAngleMeasure.m_firstDir + m_currentAngleMeasure.m_secondDir, hitDir);

            UpdateAngle(ref m_currentAngleMeasure, radius, l_raycastHit.normal, measureIsReverse);
        }

        private void MeasureApplyResize(UniversalRaycastHit? p_raycastHit)
        {
            if (p_raycastHit == null)
            {
                return;
            }

            // Earlier finished measures are cleared before the current arc is stored, so only the
            // newest finalized angle stays.
            DeleteAllMeasures();
            m_angles.Add(m_currentAngleMeasure.m_angle);

            // The direction is not normalized because DirIsReverse only uses the sign of the dot
            // product.
            var hitDir = p_raycastHit.Value.point - m_currentAngleMeasure.m_angle.transform.position;
            var measureIsReverse = DirIsReverse(m_currentAngleMeasure.m_firstDir + m_currentAngleMeasure.m_secondDir, hitDir);

            AddValueLabel(m_currentAngleMeasure, p_raycastHit.Value.normal, measureIsReverse);
            m_measureState = MeasureStateEnum.FIRST_AXIS;
            // Clearing the reference hands the arc to m_angles, so a later cancel cannot destroy
            // the finalized measure.
            m_currentAngleMeasure.m_angle = null;
        }

        public void OnMeasure(UniversalRaycastHit? p_raycastHit)
        {
            switch (m_measureState)
            {
                case MeasureStateEnum.FIRST_AXIS:
                    MeasureFirstAxis(p_raycastHit);
                    break;
                case MeasureStateEnum.SECOND_AXIS:
                    MeasureSecondAxis(p_raycastHit);
                    break;
                case MeasureStateEnum.RESIZING:
                    MeasureApplyResize(p_raycastHit);
                    break;
            }
        }

        /// <summary>
        /// Removes only in-progress objects and clears both snaps; finished arcs in m_angles
        /// survive.
        /// </summary>
        public void OnCancelCurrentMeasure()
        {
            DestroyCurrentLine();
            if (m_firstLine != null)
            {
                Destroy(m_firstLine);
            }

            if (m_secondLine != null)
            {
                Destroy(m_secondLine);
            }

            // Unity's overloaded comparison also treats an arc destroyed earlier as null.
            if (m_currentAngleMeasure.m_angle != null)
            {
                Destroy(m_currentAngleMeasure.m_angle);
            }

            m_measureState = MeasureStateEnum.FIRST_AXIS;
        }

        private void DestroyCurrentLine()
        {
            m_startSnap = null;
            m_endSnap = null;
        }

        /// <summary>
        /// Unity defers the destruction until the end of the frame; the list is emptied at once.
        /// </summary>
        public void DeleteAllMeasures()
        {
            foreach (var measure in m_angles)
            {
                Destroy(measure);
            }
            m_angles.Clear();
        }

        /// <summary>
        /// Destroys the finished arcs; the container with its highlights and the in-progress arc
        /// are not touched here.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var measure in m_angles)
            {
                Destroy(measure);
            }
        }
        /// <summary>
        /// A plain C# class, not a component, with the same container-and-three-lines layout as the
        /// standalone OffsetMeasure component; here SetActive always toggles all three lines
        /// together.
        /// </summary>
        private class OffsetMeasure
        {
            public GameObject m_container;
            public GameObject m_startOffset, m_endOffset, m_offset;
            public LineRenderer m_startOffsetLine, m_endOffsetLine, m_offsetLine;

            bool m_isDestroyed;
            ~OffsetMeasure()
            {
                Destroy();
            }

            public void Destroy()
            {
                if (m_isDestroyed)
                {
                    return;
                }
                // Since this class does not derive from UnityEngine.Object, the static Destroy
                // must be qualified or the name would bind to this method.
                UnityEngine.Object.Destroy(m_container);
                UnityEngine.Object.Destroy(m_startOffset);
                UnityEngine.Object.Destroy(m_endOffset);
                UnityEngine.Object.Destroy(m_offset);
                m_container = null;
                m_startOffset = null;
                m_endOffset = null;
                m_offset = null;
                m_isDestroyed = true;
            }

            public static OffsetMeasure Create(Transform p_parent)
            {
                var l_newGo = new GameObject
                {
                    name = "Measure",
                    transform = { parent = p_parent }
                };
                // One material is shared by all three lines: the start line gets it directly and
                // the two clones copy it.
                var l_matNotOnTop = new Material(Shader.Find("Particles/Standard Unlit"));

                var l_offsetMeasure = new OffsetMeasure
                {
                    m_container = l_newGo
                };

                //start measure, offset member
                l_offsetMeasure.m_startOffset = new GameObject
                {
                    name = "StartOffset",
                    transform = {parent = l_newGo.transform}
                };
                l_offsetMeasure.m_startOffsetLine = l_offsetMeasure.m_startOffset.AddComponent<LineRenderer>();

                l_offsetMeasure.m_startOffsetLine.positionCount = 2;
                l_offsetMeasure.m_startOffsetLine.startWidth = .001f;
                l_offsetMeasure.m_startOffsetLine.endWidth = .001f;
                l_offsetMeasure.m_startOffsetLine.useWorldSpace = true;
                l_offsetMeasure.m_startOffsetLine.gameObject.SetActive(false);
                l_offsetMeasure.m_startOffsetLine.startColor = Color.black;
                l_offsetMeasure.m_startOffsetLine.endColor = Color.black;
                l_offsetMeasure.m_startOffsetLine.material = l_matNotOnTop;

                //offset member
                l_offsetMeasure.m_offset = Instantiate(l_offsetMeasure.m_startOffset, l_newGo.transform);
                l_offsetMeasure.m_offset.name = "Offset";
                l_offsetMeasure.m_offsetLine = l_offsetMeasure.m_offset.GetComponent<LineRenderer>();

                //end measure, offset member
                l_offsetMeasure.m_endOffset = Instantiate(l_offsetMeasure.m_startOffset, l_newGo.transform);
                l_offsetMeasure.m_endOffset.name = "EndOffset";
                l_offsetMeasure.m_endOffsetLine = l_offsetMeasure.m_endOffset.GetComponent<LineRenderer>();

                return l_offsetMeasure;

            }

            public void SetActive(bool p_active)
            {
                m_startOffset.SetActive(p_active);
                m_endOffset.SetActive(p_active);
                m_offset.SetActive(p_active);
            }
        }

        /// <summary>
        /// Holds the arc object at the vertex, its current radius, and the two unit arm directions,
        /// which point from the vertex toward each edge's farther end.
        /// </summary>
        private struct AngleMeasure
{
    public GameObject m_angle;
    public float m_radius;
    public Vector3 m_firstDir;
    public Vector3 m_secondDir;
}

        /// <summary>
        /// The order of the values follows the measuring flow, and a cancel or a finished measure
        /// returns to FIRST_AXIS.
        /// </summary>
        private enum MeasureStateEnum
{
    FIRST_AXIS,
    SECOND_AXIS,
    RESIZING
}
    }



    /// <summary>
    /// An empty component with no members of its own.
    /// </summary>
    class RulerLabelTag : MonoBehaviour
{
}
}
