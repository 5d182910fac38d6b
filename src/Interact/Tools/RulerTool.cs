/*
 * Lets the user measure straight distances between two snapped points on scene meshes and shows
 * each result as a millimetre label on a line. The host measure tool drives it through
 * OnUpdatePreview every frame, OnMeasure on release and OnCancelCurrentMeasure. Those calls go
 * through three swappable delegates that form a small state machine: placing the first point,
 * placing the second point, or dragging an existing label. Each state hands control to the next by
 * reassigning all three delegates together, and every finished, failed or cancelled path returns
 * to the first-point state. Update keeps labels facing the camera and line widths scaled to camera
 * distance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Interact.Geometry;
using Interact.Utilities;
using JetBrains.Annotations;
using UnityEngine;

namespace Interact.Tools
{
    /// <summary>
    /// Needs a DesktopMeasureTool on the same GameObject, because Awake reads it and later code
    /// uses its LineSize and TextSize.
    /// </summary>
    public class RulerTool : MonoBehaviour, IMeasureTool
    {
        #region Private Fields

        /// <summary>
        /// Snap chosen for the first point; the preview, the label placement and offset logic all
        /// read it. It is also passed back into Snap.GetSnapPoint as the previous snap.
        /// </summary>
        private Snap.SnapPoint      m_startSnap;
        /// <summary>
        /// Snap for the second point. PlaceSecondPoint sets it to null before each attempt, so
        /// FinishLine can reject a release that found no valid end.
        /// </summary>
        private Snap.SnapPoint      m_endSnap;
        /// <summary>
        /// Line object that the second-point state stretches from the start snap to the cursor. The
        /// first-point state reuses it to highlight a hovered measure's line.
        /// </summary>
        private GameObject     m_previewLine;
        /// <summary>
        /// Label GameObject that CalcLabelTransform moves. PlaceFirstPoint sets it to the clicked
        /// label, and AddValueTextToCurrentMeasure sets it to a new value container.
        /// </summary>
        private GameObject     m_currentLabel;
        /// <summary>
        /// Small sphere that marks where the cursor would snap; it is tinted blue for circle snaps
        /// and yellow otherwise.
        /// </summary>
        private GameObject     m_previewSnap;
        private DesktopMeasureTool  m_desktopMeasureTool;
        [SerializeField]
        [Tooltip("Camera used for raycasts, snapping and label scaling. Defaults to Camera.main when empty.")]
        private Camera              m_mainCam;
        /// <summary>
        /// Root object at the world origin that holds the preview objects. Preview lines use local
        /// space, so their positions equal world positions only while this stays at the origin
        /// unrotated.
        /// </summary>
        private GameObject     m_container;
        /// <summary>
        /// Parent of every measure created by OffsetMeasure.Create. UpdateMeasureLabels walks all
        /// of its descendants each frame.
        /// </summary>
        private GameObject     m_measuresContainer;
        /// <summary>
        /// Outline of the hovered shape, drawn on this GameObject's own LineRenderer and shown only
        /// while a shape is found.
        /// </summary>
        private LineRenderer   m_outlineRenderer;

        private delegate void
            CurrentCancelerDelegate(); // for changing what happens when mouse two release just after one

        private delegate void
            CurrentHandlerDelegate(UniversalRaycastHit? p_hit); // for changing the behaviour of LeftClick()

        private delegate void
            CurrentUpdateDelegate(UniversalRaycastHit? p_hit); // for changing the update() function of MeasureTool

        /// <summary>
        /// Receives every preview call. It is UpdateFirstPoint, UpdateSecondPoint or
        /// UpdateLabelPosition, depending on the state.
        /// </summary>
        private CurrentUpdateDelegate m_currentUpdater;
        /// <summary>
        /// Receives every release. It is PlaceFirstPoint, PlaceSecondPoint or EditLabelPosition,
        /// and it is always reassigned together with the other two delegates.
        /// </summary>
        private CurrentHandlerDelegate m_currentHandler;
        /// <summary>
        /// Receives every cancel. It is a no-op in the first-point state, so a cancel there changes
        /// nothing.
        /// </summary>
        private CurrentCancelerDelegate m_currentCanceler;

        /// <summary>
        /// Keep track of all the measures
        /// </summary>
        [SerializeField]
        internal List<OffsetMeasure> m_measures;

        /// <summary>
        /// Measure being built or edited. It is null only after a measure has been finished or a
        /// label edit has been cancelled.
        /// </summary>
        [CanBeNull] private OffsetMeasure m_currentOffsetMeasure;

        #endregion Private Fields

        #region Private Methods

        /// <summary>
        /// Builds the preview objects and enters the first-point state. The delegates must be set
        /// here, because every public entry point invokes them without a null check.
        /// </summary>
        protected void Awake()
        {
            m_desktopMeasureTool = GetComponent<DesktopMeasureTool>();

            // initialize tools container and preview one
            m_container = new GameObject("Ruler Container")
            {
                transform = { position = Vector3.zero }
            };

            // Create the preview line
            m_previewLine = CreatePreview(Vector3.zero, Vector3.zero, m_desktopMeasureTool.LineSize,
                new Color32(0xbd, 0x96, 0x1a, 0xff));

            // Create the snapping point preview
            m_previewSnap = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The sphere is scaled once here; SetSnapPreviewPosition rescales it by camera
            // distance each time it moves.
            m_previewSnap.name = "Snapping Point";
            m_previewSnap.transform.parent = m_container.transform;
            m_previewSnap.transform.localPosition = Vector3.zero;
            m_previewSnap.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            m_previewSnap.transform.localRotation = Quaternion.identity;

            var unlitParticlesShader = RenderPipelineUtility.FindParticlesUnlitShader();

            // A new material instance is given to the sphere. Later writes to sharedMaterial.color
            // therefore recolour only this sphere.
            m_previewSnap.GetComponent<MeshRenderer>().material = new Material(unlitParticlesShader)
            {
                name = "Preview Shader",
                shader = unlitParticlesShader,
                color = Color.yellow
            };

            m_previewSnap.SetActive(false);
            // Removing the sphere's collider means the marker carries nothing that a collider
            // raycast could hit under the cursor.
            DestroyImmediate(m_previewSnap.GetComponent<SphereCollider>());

            // Create the outline
            m_outlineRenderer = gameObject.GetComponent<LineRenderer>()
                ? gameObject.GetComponent<LineRenderer>()
                : gameObject.AddComponent<LineRenderer>();

            // Assignment of the Main Camera if required.
            if (m_mainCam == null)
            {
                // Runs after the preview objects are created. The serialized camera wins when
                // assigned, otherwise the scene's main camera is used.
                m_mainCam = Camera.main;
            }

            m_measuresContainer = new GameObject
            {
                name = "Measures",
                transform = { parent = m_container.transform }
            };

            m_currentUpdater = UpdateFirstPoint;
            m_currentHandler = PlaceFirstPoint;
            m_currentCanceler = () => { };
        }

        /// <summary>
        /// Creates a two-point LineRenderer under the container in local space, with both endpoints
        /// and the width fixed at creation time.
        /// </summary>
        private GameObject CreatePreview(Vector3 p_start, Vector3 p_end, float p_lineSize, Color p_color)
        {
            var previewLine = new GameObject
            {
                name = "Measure Preview",
                transform = { parent = m_container.transform }
            };

            var previewLineRenderer = previewLine.AddComponent<LineRenderer>();
            previewLineRenderer.material = new Material(RenderPipelineUtility.FindParticlesUnlitShader());
            previewLineRenderer.startColor = p_color;
            previewLineRenderer.endColor = p_color;
            previewLineRenderer.useWorldSpace = false;
            previewLineRenderer.startWidth = p_lineSize;
            previewLineRenderer.endWidth = p_lineSize;
            previewLineRenderer.SetPosition(0, p_start); // set the line's origin
            previewLineRenderer.SetPosition(1, p_end); // set the line's end position

            return previewLine;
        }

        protected void Update()
        {
            UpdateMeasureLabels();
        }

        /// <summary>
        /// GetComponentsInChildren also returns the container itself and every nested object, so
        /// each text mesh and line renderer in every measure is adjusted.
        /// </summary>
        private void UpdateMeasureLabels()
        {
            var measures = m_measuresContainer.GetComponentsInChildren<Transform>();
            foreach (var measure in measures)
            {
                var cameraPos = m_mainCam.transform.position;

                var textMesh = measure.GetComponent<TextMesh>();

                if (textMesh)
                {
                    // Looking at the point mirrored away from the camera turns the text's back
                    // towards the camera. A TextMesh then reads correctly instead of mirrored.
                    textMesh.transform.LookAt(2 * textMesh.transform.position - cameraPos);

                    // The label scale grows with camera distance and is capped. For example, a
                    // label 4 units away gets scale 4, and one 12 units away gets 10.
                    float scale = Mathf.Clamp(Vector3.Distance(measure.position, cameraPos), 0f, 10f);
                    measure.localScale = new Vector3(scale, scale, scale);
                }

                var lineRenderer = measure.GetComponent<LineRenderer>();

                if (lineRenderer)
                {
                    // Each end's width is its distance from the camera times LineSize. With
                    // LineSize 0.002, an end 5 units away gets width 0.01, so the line keeps a
                    // steady on-screen thickness.
                    lineRenderer.startWidth =
                        Vector3.Distance(lineRenderer.GetPosition(0), cameraPos) * m_desktopMeasureTool.LineSize;
                    lineRenderer.endWidth =
                        Vector3.Distance(lineRenderer.GetPosition(1), cameraPos) * m_desktopMeasureTool.LineSize;
                }
            }
        }

        /// <summary>
        /// Draws the outline of the shape under the hit. Any early return leaves the renderer as it
        /// was; UpdateFirstPoint disables it just before calling, so the outline then stays hidden.
        /// </summary>
        private void UpdateOutline(UniversalRaycastHit p_hit)
        {
            // A triangle index of -1 means no mesh triangle was hit, so there is no face to look
            // up.
            if (p_hit.triangleIndex == -1)
            {
                return;
            }

            var hoveredGo = p_hit.transform.gameObject;

            if (!hoveredGo.TryGetComponent<ShapeDetection>(out var hovered))
            {
                return;
            }

            var hitShapeId = -1;
            var hitFaceId = -1;
            // Fills both ids through ref. Either one remaining -1 means no shape lies near the hit
            // point.
            hovered.GetClosestShape(p_hit.point, p_hit.collider, p_hit.triangleIndex, ref hitFaceId, ref hitShapeId);

            if (hitShapeId == -1 || hitFaceId == -1)
            {
                return;
            }

            var shape = hovered.GetShape(hitFaceId, hitShapeId);

            if (shape != null)
            {
                // The shape's outline points are stored in the object's local space and are
                // converted to world space for the outline renderer.
                Vector3[] points = shape.m_lines
                    .Select(p_line => hoveredGo.transform.TransformPoint(p_line))
                    .ToArray();
                m_outlineRenderer.enabled = true;
                m_outlineRenderer.positionCount = points.Length;
                m_outlineRenderer.SetPositions(points);
                m_outlineRenderer.startWidth = m_desktopMeasureTool.LineSize;
                m_outlineRenderer.endWidth = m_desktopMeasureTool.LineSize;
            }
            else
            {
                m_outlineRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Called when measure tool left click is down (if this tool is currently selected
        /// </summary>
        /// <param name="p_hit"></param>
        public void OnUpdatePreview(UniversalRaycastHit? p_hit)
        {
            m_currentUpdater(p_hit);
        }

        /// <summary>
        /// Called when measure tool left click is up (if this tool is currently selected
        /// </summary>
        /// <param name="p_raycastHit"></param>
        public void OnMeasure(UniversalRaycastHit? p_raycastHit)
        {
            m_currentHandler(p_raycastHit);
        }

        public void OnCancelCurrentMeasure()
        {
            m_currentCanceler();
        }

        public bool FirstPinch()
        {
            // This is a lifted nullable comparison, so it returns true when no start snap has been
            // chosen yet.
            return m_startSnap?.m_point != Vector3.negativeInfinity;
        }

        /// <summary>
        /// Destroys each measure's objects and then empties the list. PlaceSecondPoint calls this
        /// before adding a new measure, so the list holds at most the latest one.
        /// </summary>
        public void DeleteAllMeasures()
        {
            foreach (var measure in m_measures)
            {
                measure.Destroy();
            }

            m_measures.Clear();
        }

        private void OnDestroy()
        {
            foreach (var measure in m_measures)
            {
                measure.Destroy();
            }

            m_measures.Clear();
        }

        /// <summary>
        /// Starts either a new measure on a mesh hit or a label drag when the hit object carries
        /// RulerLabelTag. Nothing changes if the hit is missing, infinite or not on a triangle.
        /// </summary>
        private void PlaceFirstPoint(UniversalRaycastHit? p_hit)
        {
            if (!p_hit.HasValue)
            {
                return;
            }

            var hit = p_hit.Value;
            // A miss carries an infinite point, so it is detected through the magnitude and no
            // measure is started.
            if (float.IsPositiveInfinity(hit.point.magnitude))
            {
                return;
            }
            // editing the label of an existing measure
            if (hit.transform.GetComponent<RulerLabelTag>())
            {
                // The OffsetMeasure sits three parents above the label. This depends on the
                // hierarchy that OffsetMeasure and AddValueTextToCurrentMeasure build.
                var measure = hit.transform.parent.parent.parent.GetComponent<OffsetMeasure>();
                m_currentOffsetMeasure = measure;
                m_currentLabel = hit.transform.gameObject;
                // The measure's own snaps replace the tool's. CalcLabelTransform and
                // UpdateMeasureOffsetLines read them while the label is dragged.
                m_startSnap = measure.m_start;
                m_endSnap = measure.m_end;

                m_currentHandler = EditLabelPosition;
                m_currentUpdater = UpdateLabelPosition;
                m_currentCanceler = CancelMeasureLabelPosition;
                return;
            }

            if (hit.triangleIndex >= 0)
            {
                if (hit.transform != null && hit.transform.gameObject != null)
                {
                    // When no snap is found, the raw hit point is used as a VERTEX snap with shape
                    // id -1. FinishLine later treats it like any vertex.
                    m_startSnap = Snap.GetSnapPoint(hit, m_startSnap, m_mainCam, Snap.SnapType.DEFAULT) ??
                                  new Snap.SnapPoint
                                  {
                                      m_origin = hit.origin,
                                      m_point = hit.point,
                                      m_shapeId = -1,
                                      m_snapType = Snap.SnapType.VERTEX
                                  };
                }

                // The measure is created on the first click, so a later cancel or failed second
                // click must destroy it.
                m_currentOffsetMeasure = OffsetMeasure.Create(m_measuresContainer.transform);
                m_currentOffsetMeasure.m_start = m_startSnap;

                m_currentHandler = PlaceSecondPoint;
                m_currentUpdater = UpdateSecondPoint;
                m_currentCanceler = CancelMeasureSecondPoint;
            }
        }

        /// <summary>
        /// Moves the snap marker and the shape outline with the cursor. It also shows a hovered
        /// measure's line through the preview line, or hides the preview line otherwise.
        /// </summary>
        private void UpdateFirstPoint(UniversalRaycastHit? p_hit)
        {
            if (p_hit == null)
            {
                m_outlineRenderer.enabled = false;
                m_previewSnap.SetActive(false);
                return;
            }

            m_previewSnap.SetActive(true);

            if (float.IsPositiveInfinity(p_hit.Value.point.magnitude))
            {
                return;
            }
            var rayCast = p_hit.Value;

            m_outlineRenderer.enabled = false;

            if (rayCast.transform != null)
            {
                var hoverSnap = Snap.GetSnapPoint(rayCast, m_startSnap, m_mainCam, Snap.SnapType.DEFAULT);

                // Blue marks a circle snap and yellow marks any other snap or no snap; the same
                // rule is used in UpdateSecondPoint.
                m_previewSnap.GetComponent<MeshRenderer>().sharedMaterial.color =
                    hoverSnap?.m_snapType == Snap.SnapType.CIRCLE ? Color.blue : Color.yellow;

                // Without a snap, the marker sits on the raw hit point.
                SetSnapPreviewPosition(hoverSnap?.m_point ?? rayCast.point);
                UpdateOutline(rayCast);
            }

            if (p_hit.HasValue && p_hit.Value.collider)
            {
                // hide line
                if (p_hit.Value.transform.GetComponent<RulerLabelTag>())
                {
                    // update second point of the opaque line depending on the current measure
                    HighlightMeasure(p_hit.Value.transform.gameObject);
                }
                else
                {
                    m_previewLine.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Copies the hovered measure's endpoints into the preview line. Adding the renderer's
        /// position gives world coordinates only while that object is unrotated and unscaled.
        /// </summary>
        private void HighlightMeasure(GameObject p_measure)
        {
            // p_measure is a TextMesh (or what you want in the future so we can vizualize measured surfaces)
            // This walks up two parents from the label to reach the measure's LineRenderer, so it
            // depends on the same hierarchy as PlaceFirstPoint.
            var lineRenderer = p_measure.transform.parent.parent.GetComponent<LineRenderer>();
            // The preview line lives under the origin-placed container in local space, so the
            // computed world points can be written directly.
            var previewLineRenderer = m_previewLine.GetComponent<LineRenderer>();

            if (lineRenderer && previewLineRenderer)
            {
                previewLineRenderer.gameObject.SetActive(true);
                var points = new Vector3[2];
                previewLineRenderer.positionCount = 2;
                points[0] = lineRenderer.GetPosition(0) + lineRenderer.transform.position;
                points[1] = lineRenderer.GetPosition(1) + lineRenderer.transform.position;
                previewLineRenderer.SetPosition(0, points[0]);
                previewLineRenderer.SetPosition(1, points[1]);
            }
        }

        /// <summary>
        /// Adds the last point and the line
        /// Adds the measure at the end of the measure list
        /// Resets data in order to perform a new measure
        /// </summary>
        private void PlaceSecondPoint(UniversalRaycastHit? p_hit)
        {
            // A missing hit leaves the second-point state unchanged, so the user can release
            // again.
            if (!p_hit.HasValue)
            {
                return;
            }

            var rayCast = p_hit.Value;

            // Cleared first so a hit off any triangle leaves no end snap. FinishLine then rejects
            // the measure.
            m_endSnap = null;
            if (rayCast.triangleIndex >= 0 && rayCast.transform != null && rayCast.transform.gameObject != null)
            {
                // Uses the same fallback as the first point: the raw hit point as a VERTEX snap
                // with shape id -1.
                Snap.SnapPoint endSnap =
                    Snap.GetSnapPoint(rayCast, m_startSnap, m_mainCam, Snap.SnapType.DEFAULT) ??
                    new Snap.SnapPoint
                    {
                        m_origin = rayCast.origin,
                        m_point = rayCast.point,
                        m_shapeId = -1,
                        m_snapType = Snap.SnapType.VERTEX
                    };

                // If the start snap is on an edge and the endsnap too
                if (m_startSnap.m_snapType == Snap.SnapType.CIRCLE && endSnap.m_snapType == Snap.SnapType.CIRCLE &&
                    Vector3.Distance(m_startSnap.m_point, endSnap.m_point) > float.Epsilon &&
                    (m_startSnap.m_axis.normalized == endSnap.m_axis.normalized ||
                    m_startSnap.m_axis.normalized == -endSnap.m_axis.normalized))
                {
                    // Two distinct circle snaps whose axes are parallel or antiparallel reach
                    // here; Unity's Vector3 equality tolerates tiny differences. pointOnLine comes
                    // from the end snap's axis and point together with the start point.
                    var pointOnLine =
                        Maths3D.GetClosestPointOnLine(endSnap.m_axis, endSnap.m_point, m_startSnap.m_point);
                    // Round(distance * 1000) > 0 means the gap is at least about half a
                    // millimetre. For a gap of 0.0004 it rounds to 0, and no offset is drawn.
                    if (Mathf.Round(Vector3.Distance(m_startSnap.m_point, pointOnLine) * 1000) > 0)
                    {
                        m_currentOffsetMeasure.m_isOffset = true;
                        m_currentOffsetMeasure.m_startOffset.SetActive(true);
                        m_currentOffsetMeasure.m_startOffsetLine.SetPosition(0, endSnap.m_point);
                        m_currentOffsetMeasure.m_startOffsetLine.SetPosition(1, pointOnLine);
                        // The end point is moved onto pointOnLine, so the measured value uses that
                        // point rather than the clicked one.
                        endSnap.m_point = pointOnLine;
                        m_endSnap = endSnap;
                    }

                    // endSnap.m_point may already have been set to pointOnLine just above, in
                    // which case this distance is 0 and the end offset line stays hidden.
                    if (Mathf.Round(Vector3.Distance(endSnap.m_point, pointOnLine) * 1000) > 0)
                    {
                        m_currentOffsetMeasure.m_endOffsetLine.SetPosition(0, m_startSnap.m_point);
                        m_currentOffsetMeasure.m_endOffsetLine.SetPosition(1, pointOnLine);
                        m_currentOffsetMeasure.m_endOffset.SetActive(true);
                    }
                }

                // Edge case : Both points snap to the same edge, we compute the perpendicular
                else if (m_startSnap.m_snapType == Snap.SnapType.CIRCLE && endSnap.m_shapeId == m_startSnap.m_shapeId && Vector3.Distance(m_startSnap.m_point, endSnap.m_point) < float.Epsilon)
                {
                    // Handles a second click on the same circle point. The cursor hit is projected
                    // onto the plane of the start axis through the start point, and the end is
                    // pushed one radius from its point in that direction. For example, with radius
                    // 0.05 and a direction of +x, the end moves 0.05 along x.
                    var right = Maths3D.ProjectPointOnPlane(m_startSnap.m_axis, m_startSnap.m_point, rayCast.point) - endSnap.m_point;
                    var newD = right.normalized * endSnap.m_radius;
                    endSnap.m_point += newD;
                }

                // Assigned on every valid hit, so the offset branch's own assignment has no
                // further effect.
                m_endSnap = endSnap;
                m_currentOffsetMeasure.m_end = endSnap;
            }

            // Only a finished measure is kept; otherwise the measure created on the first click is
            // discarded. Both paths return to the first-point state.
            if (FinishLine())
            {
                // Clearing runs before Add, so the new measure replaces any previous one. The
                // value label is then named with count 0.
                DeleteAllMeasures();
                AddValueTextToCurrentMeasure();
                // Must run while m_currentOffsetMeasure is still set, because it writes that
                // measure's offset line.
                UpdateMeasureOffsetLines();
                m_measures.Add(m_currentOffsetMeasure);
                m_currentOffsetMeasure = null;
                m_previewLine.SetActive(false);
                m_currentHandler = PlaceFirstPoint;
                m_currentUpdater = UpdateFirstPoint;
                m_currentCanceler = () => { };
            }
            else
            {
                m_currentOffsetMeasure.Destroy();
                m_currentHandler = PlaceFirstPoint;
                m_currentUpdater = UpdateFirstPoint;
                m_currentCanceler = () => { };
            }
        }

        /// <summary>
        /// Update the current measure's second point + lines every frame
        /// Used only for the preview lines and second point, not the measure itself
        /// </summary>
        /// <param name="p_hit"></param>
        public void UpdateSecondPoint(UniversalRaycastHit? p_hit)
        {
            if (p_hit == null)
            {
                m_previewSnap.SetActive(false);
            }
            m_previewSnap.SetActive(true);
            // The marker and outline are updated only when the hit has a transform; otherwise the
            // marker keeps its previous position.
            if (p_hit?.transform)
            {
                var rayCast = p_hit.Value;
                var hoverSnap = Snap.GetSnapPoint(rayCast, m_startSnap, m_mainCam, Snap.SnapType.DEFAULT);

                m_previewSnap.GetComponent<MeshRenderer>().sharedMaterial.color =
                    hoverSnap?.m_snapType == Snap.SnapType.CIRCLE ? Color.blue : Color.yellow;

                SetSnapPreviewPosition(hoverSnap?.m_point ?? rayCast.point);
                UpdateOutline(rayCast);
            }

            var lineRenderer = m_previewLine.GetComponent<LineRenderer>();
            m_previewLine.SetActive(true);

            if (m_startSnap != null)
            {
                lineRenderer.SetPosition(0, m_startSnap.m_point); // set the line's origin
                lineRenderer.SetPosition(1,
                    m_previewSnap.transform.position); // set the line's end position
            }
            lineRenderer.startWidth = m_desktopMeasureTool.LineSize;
            lineRenderer.endWidth = m_desktopMeasureTool.LineSize;
        }

        /// <summary>
        /// Stop the midle of measure
        /// </summary>
        public void CancelMeasureSecondPoint()
        {
            m_currentOffsetMeasure.Destroy();
            m_previewLine.SetActive(false);

            m_currentHandler = PlaceFirstPoint;
            m_currentUpdater = UpdateFirstPoint;
            m_currentCanceler = () => { };
        }

        /// <summary>
        /// Builds the value label at the midpoint of the two snaps under the measure's offset
        /// object and keeps it in m_currentLabel for later dragging.
        /// </summary>
        private void AddValueTextToCurrentMeasure()
        {
            var measureValueContainer = new GameObject
            {
                name = "Value_" + m_measures.Count,
                transform =
                {
                    parent = m_currentOffsetMeasure.m_offset.transform,
                    position = new Vector3(
                        (m_startSnap.m_point.x + m_endSnap.m_point.x) / 2,
                        (m_startSnap.m_point.y + m_endSnap.m_point.y) / 2,
                        (m_startSnap.m_point.z + m_endSnap.m_point.z) / 2
                    )
                }
            };

            var measureValue = new GameObject
            {
                name = "AbsoluteValue",
                transform =
                {
                    parent = measureValueContainer.transform,
                    localPosition = Vector3.zero,
                    rotation = Quaternion.identity,
                    localRotation = Quaternion.identity
                }
            };

            // Uses the same distance-based scale and the same cap of 10 as UpdateMeasureLabels.
            var scale =
                Mathf.Clamp(Vector3.Distance(measureValue.transform.position, m_mainCam.transform.position), 0f,
                    10f);
            measureValue.transform.localScale = new Vector3(scale, scale, scale);

            var textMesh = measureValue.AddComponent<TextMesh>();
            textMesh.anchor = TextAnchor.UpperCenter;
            // World units are shown as whole millimetres. For example, a distance of 0.1234
            // becomes 123.4, which rounds to "123 mm"; the invariant culture keeps the digits free
            // of locale separators.
            textMesh.text = Mathf.Round(Vector3.Distance(m_startSnap.m_point, m_endSnap.m_point) * 1000)
                .ToString(CultureInfo.InvariantCulture) + " mm";
            textMesh.color = Color.black;
            textMesh.fontSize = m_desktopMeasureTool.TextSize;
            textMesh.characterSize = 0.01f;

            m_currentLabel = measureValueContainer;
        }

        /// <summary>
        /// Returns false when either snap is missing, or when both are vertex snaps on exactly the
        /// same point, such as a double click on one spot. Other snap types at the same point are
        /// accepted.
        /// </summary>
        private bool FinishLine()
        {
            // don't create measure if the user double clicks on the same snap
            if (m_startSnap == null || m_endSnap == null)
            {
                return false;
            }

            // The preview line is hidden once both snaps exist, whether the result is kept or not.
            m_previewLine.SetActive(false);
            if (m_startSnap.m_snapType == Snap.SnapType.VERTEX && m_endSnap.m_snapType == Snap.SnapType.VERTEX &&
                m_startSnap.m_point == m_endSnap.m_point)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handler of the HandleEditLabelPosition.
        /// </summary>
        /// <param name="p_hit"></param>
        private void EditLabelPosition(UniversalRaycastHit? p_hit)
        {
            if (!p_hit.HasValue)
            {
                return;
            }

            var rayCast = p_hit.Value;

            m_currentHandler = PlaceFirstPoint;
            m_currentUpdater = UpdateFirstPoint;
            m_currentCanceler = () => { };
        }

        /// <summary>
        /// Runs during a label drag. It hides the snap marker and moves the label and offset line
        /// to follow each valid hit.
        /// </summary>
        private void UpdateLabelPosition(UniversalRaycastHit? p_hit)
        {
            m_previewSnap.SetActive(false);
            if (p_hit.HasValue)
            {
                UpdateLabeling(p_hit.Value);
            }
        }

        /// <summary>
        /// Finds the mutually closest points of two infinite lines using the standard dot-product
        /// solution. When the determinant a*e - b*b is zero the lines are parallel, and both
        /// outputs stay Vector3.zero.
        /// </summary>
        private static bool ClosestPointsOnTwoLines(out Vector3 p_closestPointLine1, out Vector3 p_closestPointLine2,
            Vector3 p_linePoint1, Vector3 p_lineVec1, Vector3 p_linePoint2, Vector3 p_lineVec2)
        {
            p_closestPointLine1 = Vector3.zero;
            p_closestPointLine2 = Vector3.zero;

            float a = Vector3.Dot(p_lineVec1, p_lineVec1);
            float b = Vector3.Dot(p_lineVec1, p_lineVec2);
            float e = Vector3.Dot(p_lineVec2, p_lineVec2);

            float d = a * e - b * b;

            // lines are parallel
            if (d == 0.0f)
            {
                return false;
            }

            var r = p_linePoint1 - p_linePoint2;
            float c = Vector3.Dot(p_lineVec1, r);
            float f = Vector3.Dot(p_lineVec2, r);

            float s = (b * f - c * e) / d;
            float t = (a * f - c * b) / d;

            p_closestPointLine1 = p_linePoint1 + p_lineVec1 * s;
            p_closestPointLine2 = p_linePoint2 + p_lineVec2 * t;

            return true;
        }

        /// <summary>
        /// Keeps a point within the segment by distance only. With min (0,0,0) and max (1,0,0), the
        /// point (2,0,0) becomes max and (-0.5,0,0) becomes min, while points within range are
        /// returned unchanged.
        /// </summary>
        private Vector3 ClampDistBetweenTwoPoints(Vector3 p_min, Vector3 p_max, Vector3 p_point)
        {
            var fullDist = Vector3.Distance(p_min, p_max);
            if (Vector3.Distance(p_max, p_point) > fullDist)
            {
                p_point = p_min;
            }
            else if (Vector3.Distance(p_min, p_point) > fullDist)
            {
                p_point = p_max;
            }

            return p_point;
        }

        /// <summary>
        /// Places a label on the measure segment nearest the cursor ray, facing the viewer. Its up
        /// direction comes from the surface normal, or from the circle axis when the start snap is
        /// a circle.
        /// </summary>
        private void CalcLabelTransform(UniversalRaycastHit p_hit, GameObject p_label, Vector3 p_start, Vector3 p_end)
        {
            //  get closest point
            ClosestPointsOnTwoLines(out var cursorPos, out var snap, p_hit.origin, p_hit.direction, p_start,
                (p_start - p_end).normalized);

            // get label up vector
            var up = p_hit.normal;

            // get measure direction
            var measureVec = p_end - p_start;
            var measureVecNormalized = measureVec.normalized;

            if (m_startSnap.m_snapType == Snap.SnapType.CIRCLE)
            {
                // if we select a circle, the normal is hard to get (infinite choices)
                up = Vector3.Cross(Vector3.Cross(m_startSnap.m_axis,
                        measureVecNormalized),
                    measureVecNormalized);
            }

            // cam to snap
            var camDir = (m_startSnap.m_point - m_mainCam.transform.position).normalized;
            // A positive dot means up points away from the camera, because the -up dot is then
            // smaller. In that case up is flipped so the label faces the viewer.
            var fac = Vector3.Dot(camDir, up);
            if (Vector3.Dot(camDir, -up) < fac)
            {
                up *= -1;
            }

            // find right vector (used to know if we are at a greater distance than end/start snaps)
            var right = Vector3.Cross(measureVecNormalized, up).normalized;

            // get start/end camera to start/end vectors
            LinePlaneIntersection(out var planeIntersection, p_hit.point,
                (m_mainCam.transform.position - p_hit.point).normalized, up, p_start);

            // if point is behind, invert right vector
            if (Vector3.Dot((planeIntersection - p_end).normalized, right.normalized) > 0f)
            {
                right *= -1;
            }

            // make the label "stuck" to the bounds of the measure
            var final = ClampDistBetweenTwoPoints(p_start, p_end, snap);
            final += up * 0.001f; // avoid z-culling
            p_label.transform.position = final;
            // The label's forward points into the surface along -up, with right as its up axis.
            p_label.transform.LookAt(final - up, right);
        }

        /// <summary>
        /// Update the label transform
        /// </summary>
        private void UpdateLineLabelPosition(UniversalRaycastHit p_hit)
        {
            // Label placement uses the endpoints stored on the measure's offset line rather than
            // the snaps.
            var lr = m_currentOffsetMeasure.m_offsetLine;
            var start = lr.GetPosition(0);
            var end = lr.GetPosition(1);

            CalcLabelTransform(p_hit, m_currentLabel, start, end);
        }

        /// <summary>
        /// Updates the position, look and scale of the measure's label
        /// </summary>
        /// <param name="p_hit"></param>
        private void UpdateLabeling(UniversalRaycastHit p_hit)
        {
            UpdateLineLabelPosition(p_hit);
            UpdateMeasureOffsetLines();
        }

        /// <summary>
        /// Normalizing first makes p_size the exact resulting length. A zero vector normalizes to
        /// zero and gives zero.
        /// </summary>
        private static Vector3 SetVectorLength(Vector3 p_vector, float p_size)
        {
            return Vector3.Normalize(p_vector) * p_size;
        }

        /// <summary>
        /// Intersects a line with a plane: the signed distance along the normal divided by the
        /// line's alignment with the normal gives the travel along the line. For example, from
        /// (0,0,0) along (0,0,1), a plane through (0,0,5) with normal (0,0,1) gives (0,0,5). A zero
        /// dot means the line is parallel to the plane, and false is returned.
        /// </summary>
        private static bool LinePlaneIntersection(out Vector3 p_intersection, Vector3 p_linePoint,
            Vector3 p_lineVec, Vector3 p_planeNormal, Vector3 p_planePoint)
        {
            p_intersection = Vector3.zero;

            float length = Vector3.Dot(p_planePoint - p_linePoint, p_planeNormal);
            float dot = Vector3.Dot(p_lineVec, p_planeNormal);

            if (dot != 0.0f)
            {
                float lenth = length / dot;

                p_intersection = p_linePoint + SetVectorLength(p_lineVec, lenth);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Casts the mouse ray against the two planes perpendicular to the measure through its end
        /// points. When both intersect, the offset measure is shown with its line from start to
        /// end; when the ray is parallel to them, it is hidden.
        /// </summary>
        private void UpdateMeasureOffsetLines()
        {
            if (m_startSnap == null || m_endSnap == null)
            {
                return;
            }

            var start = m_startSnap.m_point;
            var end = m_endSnap.m_point;

            var cameraRay = m_mainCam.ScreenPointToRay(Input.mousePosition);
            var measureVec = start - end;

            bool intersection1 =
                LinePlaneIntersection(out var endPlaneIntersection, cameraRay.origin, cameraRay.direction, measureVec,
                    m_endSnap.m_point);

            bool intersection2 =
                LinePlaneIntersection(out var startPlaneIntersection, cameraRay.origin, cameraRay.direction, measureVec,
                    m_startSnap.m_point);

            if (intersection1 && intersection2)
            {
                var dist1 = Vector3.Distance(m_startSnap.m_point, endPlaneIntersection);
                var dist2 = Vector3.Distance(m_endSnap.m_point, startPlaneIntersection);

                if (dist1 / 2 < dist2)
                {
                    m_currentOffsetMeasure.SetActive(true);
                    m_currentOffsetMeasure.m_offsetLine.SetPosition(0, start);
                    m_currentOffsetMeasure.m_offsetLine.SetPosition(1, end);
                }
                else
                {
                    m_currentOffsetMeasure.SetActive(true);
                    m_currentOffsetMeasure.m_offsetLine.SetPosition(0, start);
                    m_currentOffsetMeasure.m_offsetLine.SetPosition(1, end);
                }
            }
            else
            {
                m_currentOffsetMeasure.SetActive(false);
            }
        }

        /// <summary>
        /// Deletes the measure and cancels the label translation
        /// </summary>
        private void CancelMeasureLabelPosition()
        {
            m_currentOffsetMeasure.Destroy();

            m_currentOffsetMeasure = null;
            m_currentHandler = PlaceFirstPoint;
            m_currentUpdater = UpdateFirstPoint;
            m_currentCanceler = () => { };
        }

        /// <summary>
        /// The marker's size is 1% of its camera distance. For example, at 3 units it is 0.03, so
        /// it looks about the same size on screen.
        /// </summary>
        private void SetSnapPreviewPosition(Vector3 p_pos)
        {
            m_previewSnap.transform.position = p_pos;
            var scale = Vector3.Distance(m_mainCam.transform.position, m_previewSnap.transform.position) * 0.01f;
            m_previewSnap.transform.localScale = new Vector3(scale, scale, scale);
        }

        #endregion Private Methods
    }
}
