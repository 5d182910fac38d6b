/*
 * Shows the distance between two anchor objects as a green line and a millimetre label, and raises
 * m_onLengthChanged when that distance changes. It also runs in edit mode. Each Update moves the
 * label to the midpoint, checks the length, redraws the line and rewrites the text. The start and
 * end objects decide whether the line is drawn, and the anchors give the end points and the
 * length.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace Interact.Immersion.Tools
{
    
    [ExecuteInEditMode]
    [RequireComponent(typeof(LineRenderer))]
    [RequireComponent(typeof(TextMesh))]
    public class TrackingMeasure : MonoBehaviour
    {

        public string m_name = "";
        
        [SerializeField] private GameObject m_startObject;
        [SerializeField] private GameObject m_endObject;

        [SerializeField] private GameObject m_startAnchor;
        [SerializeField] private GameObject m_endAnchor;

        [SerializeField] private bool m_lookAtCamera = false;

        [SerializeField] private GameObject m_measureValue;
        private float m_prevLength;

        public UnityEvent m_onLengthChanged;
        public TextMesh m_textMesh;
        
        public Quaternion m_defaultRotation = Quaternion.identity;
    
        private LineRenderer m_lineRenderer;

        private Camera m_camera;

        public GameObject StartAnchor
        {
            get => m_startAnchor;
            set {
                // Replacing an anchor destroys the previous anchor GameObject at once.
                if (m_startAnchor) {
                    DestroyImmediate(m_startAnchor);
                }
                m_startAnchor = value;
            }
        }

        public GameObject EndAnchor
        {
            get => m_endAnchor;
            set {
                if (m_endAnchor) {
                    DestroyImmediate(m_endAnchor);
                }
                m_endAnchor = value;
            }
        }

        public bool LookAtCamera
        {
            get => m_lookAtCamera;
            set
            {
                // Turning the flag on saves the current rotation, and turning it off restores that
                // rotation; setting the same value changes nothing.
                if (value != m_lookAtCamera) {
                    if (value) {
                        m_defaultRotation = transform.rotation;
                    }
                    else {
                        transform.rotation = m_defaultRotation;
                    }
                }
                m_lookAtCamera = value;
            }
        }

        public GameObject StartObject
        {
            get => m_startObject;
            set
            {
                // A null object also clears and destroys the matching anchor, and the line is
                // redrawn now instead of on the next Update.
                if (!value) {
                    StartAnchor = null;
                }
                m_startObject = value;
                UpdateLine();
            }
        }

        public GameObject EndObject
        {
            get => m_endObject;
            set {
                if (!value) {
                    EndAnchor = null;
                }
                m_endObject = value;
                UpdateLine();
            }
        }

        private void Awake() {
            m_lineRenderer = GetComponent<LineRenderer>();
            // Each instance gets its own material from the GUI/Text Shader and a 0.01-wide green
            // line, with no points until UpdateLine runs.
            m_lineRenderer.material = new Material(Shader.Find("GUI/Text Shader")) { name = "Persistent Measure Material" };
            m_lineRenderer.startWidth = 0.01f;
            m_lineRenderer.endWidth = 0.01f;
            m_lineRenderer.startColor = Color.green;
            m_lineRenderer.endColor = Color.green;
            m_lineRenderer.positionCount = 0;

            m_camera = Camera.main;
        }

        private void Start()
        {
            // grab first value for length
            if (m_startAnchor && m_endAnchor) {
                // Seeding the length keeps the first Update from raising the event when nothing
                // has moved; if an anchor is missing at this point, the length stays 0 and the
                // first frame with both anchors raises the event.
                m_prevLength = Vector3.Distance(m_startAnchor.transform.position,
                    m_endAnchor.transform.position);
            }
        }

        private void UpdateLine()
        {
            // The line needs all four objects; if any one is missing, the line is cleared to zero
            // points.
            if (m_startObject && m_startAnchor && m_endObject && m_endAnchor)
            {
                m_lineRenderer.positionCount = 2;
                m_lineRenderer.SetPosition(0, m_startAnchor.transform.position);
                m_lineRenderer.SetPosition(1, m_endAnchor.transform.position);
            }
            else
            {
                m_lineRenderer.positionCount = 0;
            }
        }

        private void Update()
        {
            // place text in the middle
            if (m_startAnchor && m_endAnchor && m_textMesh) {
                // A label created by UpdateTextMesh later in this Update is first placed at the
                // midpoint on the next frame.
                m_textMesh.transform.position = (m_endAnchor.transform.position + m_startAnchor.transform.position) / 2;
            }
            
            // check changes
            CheckLengthChanged();

            UpdateLine();

            UpdateTextMesh();
        }

        private void CheckLengthChanged()
        {
            if (!m_startAnchor || !m_endAnchor) {
                return;
            }

            float l_currentLength = Vector3.Distance(m_startAnchor.transform.position,
                m_endAnchor.transform.position);
            // Comparing with float.Epsilon counts almost any movement as a change, and the stored
            // length is updated only when the event fires.
            if (System.Math.Abs(l_currentLength - m_prevLength) > float.Epsilon) {
                m_onLengthChanged.Invoke();
                m_prevLength = l_currentLength;
            }
        }

        private void UpdateTextMesh() {
            if (!m_startAnchor || !m_endAnchor) {
                return;
            }
            if (!m_measureValue) {
                // Created on first use when no value object is assigned, and it replaces
                // m_textMesh with the new component.
                m_measureValue = new GameObject("Value") { transform = { parent = transform } };
                m_textMesh = m_measureValue.AddComponent<TextMesh>();
                m_textMesh.text = "";
                m_textMesh.anchor = TextAnchor.UpperCenter;
                m_textMesh.characterSize = 0.01f;
                m_textMesh.fontSize = 100;
            }

            if (m_name.Length > 0) {
                m_textMesh.text = m_name + ": ";
            } else {
                m_textMesh.text = "";
            }

            // The distance in metres is multiplied by 1000, floored and formatted in invariant
            // culture. Example: 0.12345 m with the name Gap gives "Gap: 123 mm".
            m_textMesh.text += Mathf.FloorToInt(Vector3.Distance(m_startAnchor.transform.position, m_endAnchor.transform.position)*1000f).ToString(CultureInfo.InvariantCulture) + " mm";

            
            if (LookAtCamera && (bool)m_camera) {
                // Looking at the point mirrored through the label turns the label's forward axis
                // along the camera-to-label direction. Example: a camera at the origin and a label
                // at (0, 0, 2) give the target (0, 0, 4) and a forward axis of +z.
                m_textMesh.transform.LookAt( 2 * m_textMesh.transform.position - m_camera.transform.position );
            }
        }
    }
}
