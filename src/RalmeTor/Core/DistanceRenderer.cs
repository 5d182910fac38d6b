using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// Draws the distance a monitor measures: a line between its two closest points and, when the
    /// object has a TextMesh, the gap as a label.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(XdeDistanceMonitor))]
    [RequireComponent(typeof(LineRenderer))]
    [AddComponentMenu("XDE/Monitoring/Distance Renderer")]
    public class DistanceRenderer : MonoBehaviour
    {
        private XdeDistanceMonitor m_monitor;
        private LineRenderer m_line;

        private void Awake()
        {
            m_monitor = GetComponent<XdeDistanceMonitor>();
            m_line = GetComponent<LineRenderer>();
            if (m_line.positionCount < 2)
                m_line.positionCount = 2;
        }

        private void Update()
        {
            if (m_monitor == null || m_line == null)
                return;
            m_line.SetPosition(0, m_monitor.pos1);
            m_line.SetPosition(1, m_monitor.pos2);
            TextMesh label = GetComponent<TextMesh>();
            if (label != null)
                label.text = m_monitor.gap.ToString("0.000") + " m";
        }
    }
}
