/*
 * Builds, shows and tears down a small measuring figure made of three thin black line objects
 * (start offset, offset, end offset) grouped under one container object that also carries this
 * component. Create must run first; it makes the container under the given parent, builds each
 * line with one shared material, and produces the end line by cloning the start line. SetActive
 * then toggles visibility, where the start and end lines follow the call only while m_isOffset is
 * set. Destroy removes the container and its lines and can be called more than once, because a
 * flag turns every call after the first into a no-op.
 */
using Interact.Geometry;
using UnityEngine;

namespace Interact.Immersion.Tools
{
    [System.Serializable]

    class OffsetMeasure : MonoBehaviour
    {
        /// <summary>
        /// The two snap points and m_container are public serialized fields, so they can also be
        /// assigned from the inspector rather than only through Create.
        /// </summary>
        public Snap.SnapPoint  m_start;
        public Snap.SnapPoint  m_end;
        public GameObject m_container;

        public GameObject m_startOffset, m_endOffset;
        public GameObject m_offset;

        public LineRenderer m_startOffsetLine, m_endOffsetLine;
        public LineRenderer m_offsetLine;

        /// <summary>
        /// Gates SetActive: when false, only the middle offset line is ever shown or hidden and the
        /// start and end lines stay inactive.
        /// </summary>
        public bool m_isOffset;

        /// <summary>
        /// Set once Destroy has run; later calls, including the one from OnDestroy that destroying
        /// the container triggers, return early.
        /// </summary>
        bool m_isDestroyed;


        /// <summary>
        /// Runs on the main thread when the component is destroyed; a finalizer would run off it,
        /// where Unity object calls are not allowed.
        /// </summary>
        void OnDestroy()
        {
            Destroy();
        }

        /// <summary>
        /// The one-argument Destroy calls in this method resolve to UnityEngine.Object.Destroy, not
        /// to this parameterless method, so there is no recursion; Unity defers those destructions
        /// until the end of the frame.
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
            // The container is the GameObject that holds this component, so destroying it also
            // destroys the component and every child line.
            Destroy(m_container);
            m_container = null;
            m_startOffset = null;
            m_endOffset = null;
            m_offset = null;
            m_isDestroyed = true;
        }

        public static OffsetMeasure Create(Transform p_parent)
        {
            // The container gets the new component, so the returned OffsetMeasure and m_container
            // refer to the same GameObject.
            var l_newGo = new GameObject
            {
                name = "Measure",
                transform = { parent = p_parent }
            };

            // One material instance is assigned to the start and offset lines, and the end line
            // receives it through cloning, so changing it affects all three.
            var l_matNotOnTop = new Material(Shader.Find("GUI/Text Shader"))
            {
                name = "DesktopMeasureToolMaterial"
            };

            var l_offsetMeasure = l_newGo.AddComponent<OffsetMeasure>();

            l_offsetMeasure.m_container = l_newGo;

            //start measure, offset member
            l_offsetMeasure.m_startOffset = new GameObject
            {
                name = "StartOffset",
                transform = { parent = l_newGo.transform }
            };
            l_offsetMeasure.m_startOffsetLine = l_offsetMeasure.m_startOffset.AddComponent<LineRenderer>();

            l_offsetMeasure.m_startOffsetLine.positionCount = 2;
            // A fixed width of 0.001 world units, because useWorldSpace makes the two positions
            // world coordinates.
            l_offsetMeasure.m_startOffsetLine.startWidth = .001f;
            l_offsetMeasure.m_startOffsetLine.endWidth = .001f;
            l_offsetMeasure.m_startOffsetLine.useWorldSpace = true;
            l_offsetMeasure.m_startOffsetLine.gameObject.SetActive(false);
            l_offsetMeasure.m_startOffsetLine.startColor = Color.black;
            l_offsetMeasure.m_startOffsetLine.endColor = Color.black;
            l_offsetMeasure.m_startOffsetLine.material = l_matNotOnTop;
            l_offsetMeasure.m_startOffset.SetActive(false);

            //offset member
            l_offsetMeasure.m_offset = new GameObject
            {
                name = "Offset",
                transform = { parent = l_newGo.transform }
            };
            l_offsetMeasure.m_offset.name = "Offset";
            l_offsetMeasure.m_offsetLine = l_offsetMeasure.m_offset.AddComponent<LineRenderer>();
            l_offsetMeasure.m_offsetLine.positionCount = 2;
            l_offsetMeasure.m_offsetLine.startWidth = .001f;
            l_offsetMeasure.m_offsetLine.endWidth = .001f;
            l_offsetMeasure.m_offsetLine.useWorldSpace = true;
            l_offsetMeasure.m_offsetLine.gameObject.SetActive(false);
            l_offsetMeasure.m_offsetLine.startColor = Color.black;
            l_offsetMeasure.m_offsetLine.endColor = Color.black;
            l_offsetMeasure.m_offsetLine.material = l_matNotOnTop;

            //end measure, offset member
            l_offsetMeasure.m_endOffset = Instantiate(l_offsetMeasure.m_startOffset, l_newGo.transform);
            l_offsetMeasure.m_endOffset.name = "EndOffset";
            l_offsetMeasure.m_endOffsetLine = l_offsetMeasure.m_endOffset.GetComponent<LineRenderer>();
            l_offsetMeasure.m_endOffset.SetActive(false);

            return l_offsetMeasure;
        }

        /// <summary>
        /// Example: with m_isOffset false, SetActive(true) shows only the offset line, and the
        /// start and end lines keep whatever state they had.
        /// </summary>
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
