/*
 * Runs a three-click angle measurement: the first click picks an edge, the second picks another
 * edge, and the third fixes the arc radius and adds a degree label. OnMeasure and OnUpdatePreview
 * both switch on m_measureState. A click moves the state forward or back, while a preview only
 * redraws what belongs to the current step: the green hover edge, the green highlight on the
 * second edge, or the live arc. The two edges must be coplanar and not parallel, because their
 * intersection becomes the arc centre. Update rescales line widths by camera distance and keeps
 * labels facing the camera at a scale based on distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interact.Geometry;
using Interact.Utilities;
using UnityEngine;

namespace Interact.Tools
{
  public class ProtractorTool : MonoBehaviour, IMeasureTool
  {
    /// <summary>
    /// Snap chosen by the first click; it is also passed to every Snap.GetSnapPoint call in this
    /// class as the second argument.
    /// </summary>
    private Snap.SnapPoint m_startSnap;
    /// <summary>
    /// Snap under the pointer, or under the second click, while the second edge is being picked.
    /// </summary>
    private Snap.SnapPoint m_endSnap;
    // World-space endpoints of the first picked edge, taken from the first hit's transform.
    private (Vector3, Vector3) m_startLineWorld;
    /// <summary>
    /// Arc objects of confirmed measurements; MeasureApplyResize empties the list before adding
    /// one, so it holds at most one.
    /// </summary>
    private List<GameObject> m_angles;

    private GameObject m_currentLabel;
    private LineRenderer m_outlineRenderer;

    private GameObject m_firstLine;
    /// <summary>
    /// Green highlight created on the first click and later moved onto the hovered second edge.
    /// </summary>
    private GameObject m_secondLine;
    private GameObject m_measuresContainer;

    [Tooltip("Camera used for raycasts, snapping and label scaling. Defaults to Camera.main when empty.")]
    [SerializeField]
    private Camera m_mainCam;

    // Hover preview: green line following the nearest edge before confirming axis 1.
    private GameObject m_hoverHighlight;
    private LineRenderer m_hoverLine;

    /// <summary>
    /// Working data of one angle: the arc object placed at the edges' intersection, the arc radius,
    /// and unit directions along each edge pointing away from that intersection.
    /// </summary>
    private struct AngleMeasure
    {
      public GameObject m_angle;
      public float m_radius;
      public Vector3 m_firstDir;
      public Vector3 m_secondDir;
    }

    /// <summary>
    /// A struct field, passed by ref to UpdateAngle so that the radius it writes is kept.
    /// </summary>
    private AngleMeasure m_currentAngleMeasure;

    private DesktopMeasureTool m_desktopMeasureTool;

    /// <summary>
    /// Reuses a LineRenderer already on this object for the hover outline, or adds one. The
    /// container has no parent, so it sits at the scene root, and the label and width passes in
    /// Update reach only the objects under it.
    /// </summary>
    private void Awake()
    {
      m_angles = new List<GameObject>();
      m_outlineRenderer = gameObject.GetComponent<LineRenderer>()
        ? gameObject.GetComponent<LineRenderer>()
        : gameObject.AddComponent<LineRenderer>();
      m_desktopMeasureTool = GetComponent<DesktopMeasureTool>();

      if (m_mainCam == null)
      {
        m_mainCam = Camera.main;
      }
      m_measuresContainer = new GameObject("Protractor Container");

      m_hoverHighlight = new GameObject("Hover Highlight") { transform = { parent = m_measuresContainer.transform } };
      m_hoverLine = m_hoverHighlight.AddComponent<LineRenderer>();
      m_hoverLine.positionCount = 2;
      m_hoverLine.material = new Material(RenderPipelineUtility.FindParticlesUnlitShader())
      {
        name = "Hover Line"
      };
      // Same dark green as CreateAxisHighlight, so the hover preview matches the highlight that
      // remains after the click.
      m_hoverLine.startColor = new Color(0.0f, 0.5f, 0.0f, 1.0f);
      m_hoverLine.endColor = new Color(0.0f, 0.5f, 0.0f, 1.0f);
      m_hoverHighlight.SetActive(false);
    }

    void Update()
    {
      // Both distances come from the outline renderer's first two points and are reused for the
      // hover line. Width grows with distance: with LineSize 0.002, an end 5 units from the camera
      // gets width 0.01.
      var l_camPos = m_mainCam.transform.position;
      float l_distance1 = Vector3.Distance(l_camPos, m_outlineRenderer.GetPosition(0));
      float l_distance2 = Vector3.Distance(l_camPos, m_outlineRenderer.GetPosition(1));

      if (m_outlineRenderer.enabled)
      {
        m_outlineRenderer.startWidth = l_distance1 * m_desktopMeasureTool.LineSize;
        m_outlineRenderer.endWidth = l_distance2 * m_desktopMeasureTool.LineSize;
      }

      if (m_hoverLine.enabled)
      {
        m_hoverLine.startWidth = l_distance1 * m_desktopMeasureTool.LineSize;
        m_hoverLine.endWidth = l_distance2 * m_desktopMeasureTool.LineSize;
      }

      UpdateLabels();
      UpdateLines();
    }

    private void UpdateLabels()
    {
      // find all rulers
      var l_labels = m_measuresContainer.GetComponentsInChildren<TextMesh>();

      // change their size to make them the same always
      foreach (var l_label in l_labels)
      {
        var l_labelTransform = l_label.transform;
        var l_labelPosition = l_labelTransform.position;
        var l_camPos = m_mainCam.transform.position;

        // Points the label's forward axis from the camera through the label and on past it, that
        // is, away from the camera, so the TextMesh is seen from the front rather than mirrored.
        l_labelTransform.LookAt(2 * l_labelPosition - l_camPos);

        // Scale equals the camera distance capped at 10: a label 4 units away gets scale 4, and
        // one 25 units away gets 10.
        float l_distance = Mathf.Clamp(Vector3.Distance(l_labelPosition, l_camPos), 0f, 10f);
        l_labelTransform.localScale = new Vector3(l_distance, l_distance, l_distance);
      }
    }

    private void UpdateLines()
    {
      Vector3 l_camPos = m_mainCam.transform.position;
      // Every line under the container, including the hover line, the highlights and the arcs,
      // gets widths proportional to the camera distance of its first two points.
      var l_lines = m_measuresContainer.GetComponentsInChildren<LineRenderer>();
      foreach (var l_line in l_lines)
      {
        float l_distance1 = Vector3.Distance(l_camPos, l_line.GetPosition(0));
        float l_distance2 = Vector3.Distance(l_camPos, l_line.GetPosition(1));
        l_line.startWidth = l_distance1 * m_desktopMeasureTool.LineSize;
        l_line.endWidth = l_distance2 * m_desktopMeasureTool.LineSize;
      }
    }

    private void UpdateFirstAxisPreview(UniversalRaycastHit p_hit)
    {
      // Only EDGE snaps count as valid axis-1 targets; a successful click will
      // raise the measurement to SECOND_AXIS using whatever is under the ray now,
      // so the preview is deliberately identical to that check.
      var l_snap = Snap.GetSnapPoint(p_hit, m_startSnap, m_mainCam);
      if (l_snap != null && l_snap.m_snapType == Snap.SnapType.EDGE)
      {
        m_hoverHighlight.SetActive(true);
        m_hoverLine.SetPosition(0, p_hit.transform.TransformPoint(l_snap.m_shape.m_lines[0]));
        m_hoverLine.SetPosition(1, p_hit.transform.TransformPoint(l_snap.m_shape.m_lines[1]));
        return;
      }

      m_hoverHighlight.SetActive(false);
    }

    /// <summary>
    /// Moves the highlight made on the first click onto whichever edge is under the pointer;
    /// m_endSnap is overwritten on each call and computed again on the click.
    /// </summary>
    private void UpdateSecondAxisPreview(UniversalRaycastHit p_hit)
    {
      var l_secondLineRenderer = m_secondLine.GetComponent<LineRenderer>();
      m_endSnap = Snap.GetSnapPoint(p_hit, m_startSnap, m_mainCam);

      // A snap with no shape (inside a face) gives no second edge.
      if (m_endSnap != null && m_endSnap.m_shape != null)
      {
        m_secondLine.SetActive(true);
        l_secondLineRenderer.SetPosition(0, p_hit.transform.TransformPoint(m_endSnap.m_shape.m_lines[0]));
        l_secondLineRenderer.SetPosition(1, p_hit.transform.TransformPoint(m_endSnap.m_shape.m_lines[1]));
        return;
      }

      m_secondLine.SetActive(false);
    }

    public void OnUpdatePreview(UniversalRaycastHit? p_hit)
    {
      // No hit hides the outline; a hit at infinity or one without a transform leaves every
      // preview as it is.
      if (p_hit == null)
      {
        m_outlineRenderer.enabled = false;
        return;
      }

      if (float.IsPositiveInfinity(p_hit.Value.point.magnitude))
      {
        return;
      }

      if (p_hit.Value.transform == null)
      {
        return;
      }

      if (p_hit.Value.transform.gameObject != null)
      {
        Snap.GetSnapPoint(p_hit.Value, m_startSnap, m_mainCam);
        UpdateOutline(p_hit.Value);
      }

      // In RESIZING the arc is rebuilt from the pointer on every call, so it follows the pointer
      // until the click.
      switch (m_measureState)
      {
        case MeasureStateEnum.FIRST_AXIS:
          UpdateFirstAxisPreview(p_hit.Value);
          break;
        case MeasureStateEnum.SECOND_AXIS:
          UpdateSecondAxisPreview(p_hit.Value);
          break;
        case MeasureStateEnum.RESIZING:
          MeasureResizing(p_hit);
          break;
      }
    }

    private void UpdateOutline(UniversalRaycastHit p_hit)
    {
      // -1 means the hit has no mesh triangle, so ShapeDetection has nothing to look up and the
      // outline stays as it was.
      if (p_hit.triangleIndex == -1)
      {
        return;
      }
      var l_hoveredGo = p_hit.transform.gameObject;
      var l_shapeDetection = l_hoveredGo.GetComponent<ShapeDetection>();
      if (l_shapeDetection != null)
      {
        int l_faceIdx = -1;
        int l_shapeIdx = -1;
        // Both indices start at -1 and stay so when no shape is found; a shape is fetched only
        // when both come back non-negative.
        l_shapeDetection.GetClosestShape(p_hit.point, p_hit.collider, p_hit.triangleIndex, ref l_faceIdx,
          ref l_shapeIdx);
        Shape? l_shape = null;

        if (l_shapeIdx > -1)
        {
          if (l_faceIdx > -1)
          {
            l_shape = l_shapeDetection.GetShape(l_faceIdx, l_shapeIdx);
          }
        }

        if (l_shape != null)
        {
          // Shape points are in the hovered object's local space; each is moved to world space
          // because the outline renderer draws in world space by default.
          var l_positions = l_shape.m_lines.Select((p_line =>
            l_hoveredGo.transform.TransformPoint(p_line))).ToArray();

          m_outlineRenderer.enabled = true;
          m_outlineRenderer.positionCount = l_positions.Length;
          m_outlineRenderer.SetPositions(l_positions);
          // Base width only; the next Update multiplies it by camera distance.
          m_outlineRenderer.startWidth = m_desktopMeasureTool.LineSize;
          m_outlineRenderer.endWidth = m_desktopMeasureTool.LineSize;
        }
      }
    }

    /// <summary>
    /// Setting the component's name renames its GameObject, giving Angle_N, where N is the number
    /// of confirmed angles. The renderer uses local space, so UpdateAngle's arc points are offsets
    /// from p_center, where the object is placed.
    /// </summary>
    private GameObject CreateAngle(Vector3 p_center, float p_lineSize, Color p_color)
    {
      var l_measureGO = new GameObject()
      {
        transform = { parent = m_measuresContainer.transform }
      };

      var l_lineRenderer = l_measureGO.AddComponent<LineRenderer>();
      l_lineRenderer.name = "Angle_" + m_angles.Count;
      l_lineRenderer.material.color = p_color;
      l_lineRenderer.useWorldSpace = false;
      l_lineRenderer.startWidth = p_lineSize;
      l_lineRenderer.endWidth = p_lineSize;
      l_measureGO.transform.position = p_center;

      return l_measureGO;
    }

    private void AddValueLabel(AngleMeasure p_measure, Vector3 p_hitNormal, bool p_reverse)
    {
      GameObject l_valueGo = new GameObject();
      GameObject l_realValueGo = new GameObject();

      // The label direction starts as the first edge direction, nudged 0.01 rad toward the
      // in-plane perpendicular, then turned halfway toward the second edge, which gives the
      // bisector. It sits at 1.1 times the radius, for example 0.22 from the centre when the
      // radius is 0.2.
      float l_angleBetweenDirs = Vector3.Angle(m_currentAngleMeasure.m_firstDir, m_currentAngleMeasure.m_secondDir) * Mathf.Deg2Rad;
      Vector3 l_offsetDir = Vector3.Cross(p_measure.m_firstDir, p_hitNormal).normalized;
      Vector3 l_valueDir = Vector3.RotateTowards(
        Vector3.RotateTowards(m_currentAngleMeasure.m_firstDir, l_offsetDir, 0.01f, 0),
        m_currentAngleMeasure.m_secondDir, (l_angleBetweenDirs) / 2f, 0).normalized;

      // For the reflex side the direction is flipped, and the angle becomes the sum of its angles
      // to both edges: edges 90° apart give a flipped bisector 135° from each, so 270°.
      if (p_reverse)
      {
        l_valueDir *= -1;
        l_angleBetweenDirs = Vector3.Angle(m_currentAngleMeasure.m_firstDir, l_valueDir);
        l_angleBetweenDirs += Vector3.Angle(m_currentAngleMeasure.m_secondDir, l_valueDir);
        l_angleBetweenDirs *= Mathf.Deg2Rad;
      }

      var l_valuePos = m_currentAngleMeasure.m_angle.transform.position +
                       l_valueDir * (m_currentAngleMeasure.m_radius * 1.1f);

      l_valueGo.transform.parent = p_measure.m_angle.transform;
      l_valueGo.name = "Value";
      // Lifted 0.001 along the surface normal so the text sits just above the surface; the
      // rotation below makes it face against the normal.
      l_valueGo.transform.position = l_valuePos + p_hitNormal * 0.001f;

      l_realValueGo.transform.parent = l_valueGo.transform;
      l_realValueGo.transform.localPosition = Vector3.zero;
      l_realValueGo.name = "AbsoluteValue";

      l_valueGo.transform.localRotation = Quaternion.LookRotation(-p_hitNormal, Vector3.up);
      var l_textMesh = l_realValueGo.AddComponent<TextMesh>();
      l_textMesh.anchor = TextAnchor.UpperCenter;
      // Rounded to whole degrees and formatted with the invariant culture, so the number has no
      // locale-specific separators.
      l_textMesh.text =
        (Mathf.Round(l_angleBetweenDirs * Mathf.Rad2Deg)).ToString(System.Globalization.CultureInfo.InvariantCulture) +
        "°";
      l_textMesh.color = Color.black;
      l_textMesh.fontSize = m_desktopMeasureTool.TextSize;
      l_textMesh.characterSize = 0.01f;
    }

    /// <summary>
    /// Dark green two-point line in world space between the given points; its LineSize width is
    /// later rescaled by Update.
    /// </summary>
    private GameObject CreateAxisHighlight(Vector3 p_start, Vector3 p_end)
    {
      var l_measureGO = new GameObject("Highlight")
      {
        transform = { parent = m_measuresContainer.transform }
      };

      var l_lineRenderer = l_measureGO.AddComponent<LineRenderer>();
      l_lineRenderer.loop = false;
      l_lineRenderer.startColor = new Color(0.0f, 0.5f, 0.0f, 1.0f);
      l_lineRenderer.endColor = new Color(0.0f, 0.5f, 0.0f, 1.0f);
      l_lineRenderer.startWidth = m_desktopMeasureTool.LineSize;
      l_lineRenderer.endWidth = m_desktopMeasureTool.LineSize;
      l_lineRenderer.useWorldSpace = true;
      l_lineRenderer.material.shader = RenderPipelineUtility.FindParticlesUnlitShader();

      l_lineRenderer.SetPositions(new Vector3[]
      {
        p_start,
        p_end,
      });

      return l_measureGO;
    }

    /// <summary>
    /// Only a hit on a mesh triangle whose snap is an EDGE starts a measurement; anything else
    /// leaves the state at FIRST_AXIS.
    /// </summary>
    private void MeasureFirstAxis(UniversalRaycastHit? p_raycastHit)
    {
      if (p_raycastHit == null)
      {
        return;
      }

      var l_hit = p_raycastHit.Value;
      var l_hitTransform = l_hit.transform;
      if (l_hit.triangleIndex < 0 || l_hitTransform == null)
      {
        return;
      }

      if (!l_hitTransform.gameObject)
      {
        return;
      }

      m_startSnap = Snap.GetSnapPoint(p_raycastHit.Value, m_startSnap, m_mainCam);

      if (m_startSnap != null && m_startSnap.m_snapType == Snap.SnapType.EDGE)
      {
        m_firstLine = null;
        // The edge's end points are stored in world space now, because the second click may land
        // on a different object.
        m_startLineWorld = (l_hit.transform.TransformPoint(m_startSnap.m_shape.m_lines[0]),
          l_hit.transform.TransformPoint(m_startSnap.m_shape.m_lines[1]));
        // The highlight starts on the first edge, and UpdateSecondAxisPreview then moves it to the
        // hovered second edge.
        m_secondLine = CreateAxisHighlight(m_startLineWorld.Item1, m_startLineWorld.Item2);

        m_measureState = MeasureStateEnum.SECOND_AXIS;
      }
    }

    /// <summary>
    /// Finds where two infinite lines cross. The first test requires the vector between the base
    /// points to be almost perpendicular to the cross product, which means the lines are coplanar.
    /// The second requires the cross product's squared length to be above 0.0001, which for unit
    /// directions means more than about 0.57° between them. Skew or near-parallel lines return
    /// false with a zero point.
    /// </summary>
    private static bool LineLineIntersection(out Vector3 p_intersection, Vector3 p_linePoint1, Vector3 p_lineVec1,
      Vector3 p_linePoint2, Vector3 p_lineVec2)
    {
      Vector3 l_lineVec3 = p_linePoint2 - p_linePoint1;
      Vector3 l_crossVec1And2 = Vector3.Cross(p_lineVec1, p_lineVec2);
      Vector3 l_crossVec3And2 = Vector3.Cross(l_lineVec3, p_lineVec2);

      if (Mathf.Abs(Vector3.Dot(l_lineVec3, l_crossVec1And2)) < .0001f && l_crossVec1And2.sqrMagnitude > .0001f)
      {
        float l_s = Vector3.Dot(l_crossVec3And2, l_crossVec1And2) / l_crossVec1And2.sqrMagnitude;
        p_intersection = p_linePoint1 + (p_lineVec1 * l_s);
        return true;
      }
      else
      {
        p_intersection = Vector3.zero;
        return false;
      }
    }

    /// <summary>
    /// Unit vector from p_point to the farther end of the segment: from an intersection at the
    /// origin, an edge from (1,0,0) to (3,0,0) gives (1,0,0). A tie picks p_start.
    /// </summary>
    private Vector3 GetDirAway(Vector3 p_point, Vector3 p_start, Vector3 p_end)
    {
      Vector3 l_far = p_start;
      if (Vector3.Distance(p_point, p_end) > Vector3.Distance(p_point, p_start))
      {
        l_far = p_end;
      }

      return (l_far - p_point).normalized;
    }

    private void MeasureSecondAxis(UniversalRaycastHit? p_raycastHit)
    {
      if (p_raycastHit == null)
      {
        return;
      }

      var l_hit = p_raycastHit.Value;

      // A hit with no mesh triangle keeps waiting for the second edge.
      if (l_hit.triangleIndex < 0)
      {
        m_measureState = MeasureStateEnum.SECOND_AXIS;
        return;
      }

      var l_hitTransform = l_hit.transform;
      if (l_hitTransform == null)
      {
        return;
      }
      GameObject l_hoveredGo = l_hitTransform.gameObject;
      if (!l_hoveredGo)
      {
        return;
      }

      m_endSnap = Snap.GetSnapPoint(p_raycastHit.Value, m_startSnap, m_mainCam);

      if (m_endSnap == null)
      {
        return; // nothing new to measure
      }
      // A second snap with the same shape id as the first is ignored, and the step keeps waiting.
      if (m_startSnap.m_shapeId == m_endSnap.m_shapeId)
      {
        return;
      }

      // If either snap is not an edge, the pending highlight is removed and the measurement
      // restarts from the first edge.
      if (m_startSnap.m_snapType != Snap.SnapType.EDGE || m_endSnap.m_snapType != Snap.SnapType.EDGE)
      {
        Destroy(m_firstLine);
        Destroy(m_secondLine);
        // destroy first line
        m_measureState = MeasureStateEnum.FIRST_AXIS;
        return;
      }

      Destroy(m_firstLine);
      Destroy(m_secondLine);

      (Vector3, Vector3) l_firstLine = m_startLineWorld;
      (Vector3, Vector3) l_secondLine = (l_hoveredGo.transform.TransformPoint(m_endSnap.m_shape.m_lines[0]),
        l_hoveredGo.transform.TransformPoint(m_endSnap.m_shape.m_lines[1]));

      // Directions are normalized, so the intersection test's thresholds compare angles rather
      // than edge lengths.
      var l_axis1 = Vector3.Normalize(l_firstLine.Item1 - l_firstLine.Item2);
      var l_axis2 = Vector3.Normalize(l_secondLine.Item1 - l_secondLine.Item2);

      // A false result covers skew lines as well as parallel ones; both send the measurement back
      // to FIRST_AXIS.
      if (LineLineIntersection(out var l_intersection,
            l_firstLine.Item1, l_axis1,
            l_secondLine.Item1, l_axis2))

      {
        // find point in axis that is away from intersection
        var l_dir1 = GetDirAway(l_intersection, l_firstLine.Item1, l_firstLine.Item2);
        var l_dir2 = GetDirAway(l_intersection, l_secondLine.Item1, l_secondLine.Item2);

        // The arc starts with radius 0.1 and width 0.0025; RESIZING then sets the radius from the
        // pointer.
        m_currentAngleMeasure.m_angle = CreateAngle(l_intersection, 0.0025f, Color.black);
        m_currentAngleMeasure.m_firstDir = l_dir1;
        m_currentAngleMeasure.m_secondDir = l_dir2;
        m_currentAngleMeasure.m_radius = 0.1f;
        m_measureState = MeasureStateEnum.RESIZING;
      }
      else
      {
        // Lines are parallel, can't find intersection point
        m_measureState = MeasureStateEnum.FIRST_AXIS;
      }
    }

    /// <summary>
    /// Builds the arc as 100 local points: 50 turning from the first direction toward the middle
    /// direction, then 50 toward the second, each step at most 2π/100 rad (3.6°). RotateTowards
    /// stops at its target, so a half that needs fewer steps repeats its end point, and 50 steps
    /// cover up to 180°. Example: edges 90° apart reach the bisector at 45° after 12.5 steps. On
    /// the reflex side the middle is at 225°, 135° away, and the second half runs 135° more to 90°,
    /// drawing 270°.
    /// </summary>
    private void UpdateAngle(ref AngleMeasure p_angleMeasure, float p_radius, Vector3 p_hitNormal, bool p_reverse)
    {
      var l_lineRenderer = p_angleMeasure.m_angle.GetComponent<LineRenderer>();

      const int l_numArcPoints = 100;

      float l_sliceSizeRadians = 2 * Mathf.PI / l_numArcPoints;
      Vector3[] l_arcPoints = new Vector3[l_numArcPoints];

      Vector3 l_midDirection = (p_angleMeasure.m_firstDir + p_angleMeasure.m_secondDir).normalized;
      if (p_reverse)
      {
        l_midDirection *= -1;
      }

      Vector3 l_axis1 = p_angleMeasure.m_firstDir;

      // start from this position
      Vector3 l_offsetDir = Vector3.Cross(p_angleMeasure.m_firstDir, p_hitNormal).normalized;
      // If l_midDirection is zeroed, we will ignore halfway loop.
      if (l_midDirection.magnitude.Equals(0))
      {
        // Opposite edges give a zero sum; the in-plane perpendicular then serves as the middle so
        // that the arc has a defined side.
        l_midDirection = l_offsetDir;
      }

      // Starts the arc tilted 0.01 rad toward that perpendicular, the same nudge AddValueLabel
      // applies before finding its bisector.
      l_axis1 = Vector3.RotateTowards(l_axis1, l_offsetDir, 0.01f, 0);

      // rotating from firstDir to midDir
      for (int i = 0; i < l_numArcPoints / 2; ++i)
      {
        // Each point is lifted 0.001 along the normal so the arc draws just above the surface.
        l_arcPoints[i] = (l_axis1 * p_radius) + p_hitNormal * 0.001f;
        l_axis1 = Vector3.RotateTowards(l_axis1, l_midDirection, l_sliceSizeRadians, 0);
      }

      // rotating from midDir to secondDir
      for (int i = l_numArcPoints / 2; i < l_numArcPoints; ++i)
      {
        l_arcPoints[i] = (l_axis1 * p_radius) + p_hitNormal * 0.001f;

        l_axis1 = Vector3.RotateTowards(l_axis1, p_angleMeasure.m_secondDir, l_sliceSizeRadians, 0);
      }

      // The last slot is rewritten with the direction after the final rotation step.
      l_arcPoints[l_numArcPoints - 1] = (l_axis1 * p_radius) + p_hitNormal * 0.001f;

      p_angleMeasure.m_radius = p_radius;
      l_lineRenderer.positionCount = l_arcPoints.Length;
      l_lineRenderer.SetPositions(l_arcPoints);
    }

    /// <summary>
    /// True when the vectors are more than 90° apart; zero-length input gives false.
    /// </summary>
    private bool DirIsReverse(Vector3 p_firstDir, Vector3 p_secondDir)
    {
      return Vector3.Dot(p_firstDir, p_secondDir) < 0;
    }

    private void MeasureResizing(UniversalRaycastHit? p_raycastHit)
    {
      if (p_raycastHit == null)
      {
        return;
      }

      var l_hit = p_raycastHit.Value;

      var l_angle = m_currentAngleMeasure.m_angle;

      // The arc radius follows the pointer: a hit 0.3 units from the centre draws an arc of radius
      // 0.3.
      float l_radius = Vector3.Distance(l_hit.point, l_angle.transform.position);
      Vector3 l_hitDir = (l_hit.point - m_currentAngleMeasure.m_angle.transform.position).normalized;

      // The reflex side is chosen when the pointer points away from the bisector of the two edges,
      // meaning its dot product with the sum of their directions is negative.
      bool l_isReverseAngle = DirIsReverse(m_currentAngleMeasure.m_firstDir + m_currentAngleMeasure.m_secondDir, l_hitDir);

      UpdateAngle(ref m_currentAngleMeasure, l_radius, l_hit.normal, l_isReverseAngle);
    }

    private void MeasureApplyResize(UniversalRaycastHit? p_raycastHit)
    {
      if (p_raycastHit == null)
      {
        return;
      }

      // Earlier confirmed angles are removed before this one is kept, so only the latest stays on
      // screen.
      DeleteAllMeasures();
      m_angles.Add(m_currentAngleMeasure.m_angle);

      // Not normalized, which does not change the sign of the dot product in DirIsReverse.
      var l_hitDir = p_raycastHit.Value.point - m_currentAngleMeasure.m_angle.transform.position;
      var l_isReverseAngle = DirIsReverse(m_currentAngleMeasure.m_firstDir + m_currentAngleMeasure.m_secondDir, l_hitDir);
      AddValueLabel(m_currentAngleMeasure, p_raycastHit.Value.normal, l_isReverseAngle);
      m_measureState = MeasureStateEnum.FIRST_AXIS;
      // Cleared so that a later cancel does not destroy the confirmed arc.
      m_currentAngleMeasure.m_angle = null;
    }

    private MeasureStateEnum m_measureState;

    private enum MeasureStateEnum
    {
      FIRST_AXIS,
      SECOND_AXIS,
      RESIZING
    }

    /// <summary>
    /// Each click goes to the handler for the current step, and that handler moves m_measureState
    /// forward or back.
    /// </summary>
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
    /// Drops both snaps, removes pending highlights and any arc not yet confirmed, and returns to
    /// FIRST_AXIS; confirmed angles stay.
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
    /// Labels are children of their arc objects, so they are destroyed along with them.
    /// </summary>
    public void DeleteAllMeasures()
    {
      foreach (var l_angle in m_angles)
      {
        Destroy(l_angle);
      }

      m_angles.Clear();
    }

    private void OnDestroy()
    {
      foreach (var l_angle in m_angles)
      {
        Destroy(l_angle);
      }
    }

    /// <summary>
    /// Plain object, not a component, grouping a container and three hidden two-point lines. Create
    /// clones the offset and end lines from the configured start line, so they share its width,
    /// colour, material and inactive state. Destroy runs once, guarded by m_isDestroyed.
    /// </summary>
    private class OffsetMeasure
    {
      public GameObject m_container;
      public GameObject m_startOffset;
      public GameObject m_endOffset;
      public GameObject m_offset;
      public LineRenderer m_startOffsetLine;
      public LineRenderer m_endOffsetLine;
      public LineRenderer m_offsetLine;

      private bool m_isDestroyed = false;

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
        GameObject l_measureGo = new GameObject("Measure")
        {
          transform = { parent = p_parent }
        };

        Material l_lineMaterial = new Material(RenderPipelineUtility.FindParticlesUnlitShader());

        var l_offsetMeasure = new OffsetMeasure { m_container = l_measureGo };

        l_offsetMeasure.m_startOffset = new GameObject("StartOffset") { transform = { parent = l_measureGo.transform } };
        l_offsetMeasure.m_startOffsetLine = l_offsetMeasure.m_startOffset.AddComponent<LineRenderer>();
        l_offsetMeasure.m_startOffsetLine.positionCount = 2;
        l_offsetMeasure.m_startOffsetLine.startWidth = 0.001f;
        l_offsetMeasure.m_startOffsetLine.endWidth = 0.001f;
        l_offsetMeasure.m_startOffsetLine.useWorldSpace = true;
        l_offsetMeasure.m_startOffsetLine.gameObject.SetActive(false);
        l_offsetMeasure.m_startOffsetLine.startColor = Color.black;
        l_offsetMeasure.m_startOffsetLine.endColor = Color.black;
        l_offsetMeasure.m_startOffsetLine.material = l_lineMaterial;

        l_offsetMeasure.m_offset = UnityEngine.Object.Instantiate(l_offsetMeasure.m_startOffset, l_measureGo.transform);
        l_offsetMeasure.m_offset.name = "Offset";
        l_offsetMeasure.m_offsetLine = l_offsetMeasure.m_offset.GetComponent<LineRenderer>();

        l_offsetMeasure.m_endOffset =
          UnityEngine.Object.Instantiate(l_offsetMeasure.m_startOffset, l_measureGo.transform);
        l_offsetMeasure.m_endOffset.name = "EndOffset";
        l_offsetMeasure.m_endOffsetLine = l_offsetMeasure.m_endOffset.GetComponent<LineRenderer>();

        return l_offsetMeasure;
      }

      /// <summary>
      /// Toggles all three lines together, with no m_isOffset check.
      /// </summary>
      public void SetActive(bool p_active)
      {
        m_startOffset.SetActive(p_active);
        m_endOffset.SetActive(p_active);
        m_offset.SetActive(p_active);
      }
    }
  }
}
