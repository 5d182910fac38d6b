/*
 * Keeps the one line being drawn as a LineRenderer under a "UserDrawings" container, plus a
 * counter that numbers strokes. CreateLine starts a line. TryAddPoint grows it when enough time
 * has passed and the new point lies at a suitable distance from the last one. EndLine releases the
 * line and advances the counter. Painter reads LineSize, LineNumber and GetLinePoint to build its
 * network items.
 */
using UnityEngine;

namespace Interact.RuntimeTools
{
    public  class PaintingService : MonoBehaviour
    {
        [SerializeField] private Material m_lineMaterial = default;
        private const float LINE_WIDTH_MULTIPLIER = 0.01f;
        private const float MIN_DIST = 0.01f;
        private const float MAX_DIST = 0.3f;
        /// <summary>
        /// Time gathered since the last accepted point; it is reset each time a point is accepted.
        /// </summary>
        private float m_timerPos = default;
        private Vector3 m_pos = default;
        /// <summary>
        /// Point count of the current line. It is 1 after Start and after EndLine, which matches
        /// the single point CreateLine sets.
        /// </summary>
        private int m_size = default;
        private int m_lineNumber = default;
        private LineRenderer m_line = default;
        private GameObject m_paintContainer = default;

        public int LineSize { get { return m_size; } }
        public int LineNumber { get { return m_lineNumber; } }

        private void Start()
        {
            m_lineNumber = 0;
            m_size = 1;
            m_paintContainer = new GameObject("UserDrawings");
        }

        public Vector3 GetLinePoint(int p_index)
        {
            return m_line.GetPosition(p_index);
        }

        public void CreateLine(Vector3 p_startingPoint)
        {
            // Recreates the container if it was destroyed or if CreateLine runs before Start.
            if (m_paintContainer == null)
            {
                m_paintContainer = new GameObject("UserDrawings");
            }
            GameObject l_obj = new GameObject();
            l_obj.transform.SetParent(m_paintContainer.transform);
            m_line = l_obj.AddComponent<LineRenderer>();
            ApplyLineStyle(m_line);
            m_line.positionCount = 1;
            m_line.SetPosition(0, p_startingPoint);
            m_pos = p_startingPoint;
        }

        public bool TryAddPoint(Vector3 p_point)
        {
            m_timerPos += Time.deltaTime;

            // The distance must lie strictly between 0.01 and 0.3. For example, 0.005 returns
            // false, 0.1 is added, exactly 0.3 returns false without throwing, and 0.31 throws
            // below.
            if (m_timerPos > MIN_DIST && Vector3.Distance(m_pos, p_point) > MIN_DIST && Vector3.Distance(m_pos, p_point) < MAX_DIST)
            {
                m_timerPos = 0;
                m_size += 1;
                m_pos = p_point;
                // Growing positionCount by one frees the slot at index m_size - 1 for the new
                // point.
                m_line.positionCount = m_size;
                m_line.SetPosition(m_size - 1, p_point);
                return true;
            }
            else if (Vector3.Distance(m_pos, p_point) > MAX_DIST)
            {
                throw new System.Exception("The new point position is too far from last line point position.");
            }
            return false;
        }

        public void EndLine()
        {
            // Only the reference is dropped; the finished LineRenderer object stays in the scene
            // under the container.
            m_line = null;
            m_size = 1;
            m_lineNumber += 1;
        }

        public void UpdatePoints(Vector3[] p_points)
        {
            m_line.positionCount = p_points.Length;
            for(int i = 0; i < p_points.Length; i++)
            {
                m_line.SetPosition(i, p_points[i]);
            }
        }

        public void DeleteAllLines()
        {
            if (m_paintContainer == null) return;

            // Destroy takes effect at the end of the frame; the line number is not reset.
            foreach (Transform child in m_paintContainer.transform)
            {
                Destroy(child.gameObject);
            }
        }

        private void ApplyLineStyle(LineRenderer p_line)
        {
            if (m_lineMaterial != null)
            {
                p_line.material = m_lineMaterial;
            }
            p_line.widthMultiplier = LINE_WIDTH_MULTIPLIER;
        }
    }
}
