/*
 * Builds and tears down a group of thin black world-space lines for an offset measurement: a
 * container holding a start-offset line, an end-offset line and a main offset line. Create makes
 * the container, puts this component on it, and gives each line two positions and one shared unlit
 * particle material, leaving all of them hidden. SetActive then shows the main line, and shows the
 * two side lines only when m_isOffset is set. Destroy removes all four objects once, and the
 * m_isDestroyed flag makes any later call, including the one from OnDestroy, do nothing.
 */
using System;
using Interact.Geometry;
using Interact.Utilities;
using UnityEngine;

namespace Interact.Tools
{
  /// <summary>
  /// Empty component with no fields or methods; it only marks the object it is added to.
  /// </summary>
  internal class RulerLabelTag : MonoBehaviour
  {
  }

  [Serializable]
  internal class OffsetMeasure : MonoBehaviour
  {
    public Snap.SnapPoint m_start;
    public Snap.SnapPoint m_end;
    public GameObject m_container;
    public GameObject m_startOffset;
    public GameObject m_endOffset;
    public GameObject m_offset;
    public LineRenderer m_startOffsetLine;
    public LineRenderer m_endOffsetLine;
    public LineRenderer m_offsetLine;
    /// <summary>
    /// Decides whether SetActive also toggles the start and end offset lines; when false, only
    /// m_offset changes.
    /// </summary>
    public bool m_isOffset;

    private bool m_isDestroyed = false;

    /// <summary>
    /// Runs on the main thread when the component is destroyed; a finalizer would run off it,
    /// where Unity object calls are not allowed.
    /// </summary>
    void OnDestroy()
    {
      Destroy();
    }

    /// <summary>
    /// Destroying m_container also destroys the object this component lives on. Unity destroys
    /// objects at the end of the frame, so the OnDestroy call that follows comes after
    /// m_isDestroyed is set and returns at once.
    /// </summary>
    public void Destroy()
    {
      if (m_isDestroyed)
      {
        return;
      }

      Destroy(m_startOffset);
      Destroy(m_endOffset);
      Destroy(m_offset);
      Destroy(m_container);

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

      // One material instance is shared by all three lines; the end line gets it through the clone
      // below.
      Material l_lineMaterial = new Material(RenderPipelineUtility.FindParticlesUnlitShader())
      {
        name = "DesktopMeasureToolMaterial"
      };

      var l_offsetMeasure = l_measureGo.AddComponent<OffsetMeasure>();
      l_offsetMeasure.m_container = l_measureGo;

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
      l_offsetMeasure.m_startOffset.SetActive(false);

      l_offsetMeasure.m_offset = new GameObject("Offset") { transform = { parent = l_measureGo.transform } };
      l_offsetMeasure.m_offset.name = "Offset";
      l_offsetMeasure.m_offsetLine = l_offsetMeasure.m_offset.AddComponent<LineRenderer>();
      l_offsetMeasure.m_offsetLine.positionCount = 2;
      l_offsetMeasure.m_offsetLine.startWidth = 0.001f;
      l_offsetMeasure.m_offsetLine.endWidth = 0.001f;
      l_offsetMeasure.m_offsetLine.useWorldSpace = true;
      l_offsetMeasure.m_offsetLine.gameObject.SetActive(false);
      l_offsetMeasure.m_offsetLine.startColor = Color.black;
      l_offsetMeasure.m_offsetLine.endColor = Color.black;
      l_offsetMeasure.m_offsetLine.material = l_lineMaterial;

      // Cloned from the start line after that line was set up and hidden, so the clone copies its
      // width, colour, material and inactive state; only the name and the cached renderer need
      // setting.
      l_offsetMeasure.m_endOffset =
        Instantiate(l_offsetMeasure.m_startOffset, l_measureGo.transform);
      l_offsetMeasure.m_endOffset.name = "EndOffset";
      l_offsetMeasure.m_endOffsetLine = l_offsetMeasure.m_endOffset.GetComponent<LineRenderer>();
      l_offsetMeasure.m_endOffset.SetActive(false);

      return l_offsetMeasure;
    }

    public void SetActive(bool p_active)
    {
      if (m_isOffset)
      {
        m_startOffset.SetActive(p_active);
        m_endOffset.SetActive(p_active);
      }

      m_offset.SetActive(p_active);
    }
  }
}
