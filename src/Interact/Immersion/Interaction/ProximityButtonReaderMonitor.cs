/*
 * Colors a visual spawned under the reader's first transform to show the ProximityButtonReader's
 * state. It uses the transition color on the frame a press starts or ends, the pressed color while
 * the button is held, and the idle color otherwise. The visual is shown and hidden together with
 * this component.
 */
using UnityEngine;

namespace Interact.Immersion.Interaction
{
    [RequireComponent(typeof(ProximityButtonReader))]
    public class ProximityButtonReaderMonitor : MonoBehaviour
    {
        [SerializeField] 
        private Color m_idleColor = Color.gray;
        
        [SerializeField] 
        private Color m_pressedColor = Color.green;
        
        [SerializeField] 
        private Color m_transitionColor = Color.red;
        
        [SerializeField]
        private Renderer m_visualPrefab;
        
        private ProximityButtonReader m_reader;
        private Renderer m_visual;

        protected void Awake()
        {
            m_reader = GetComponent<ProximityButtonReader>();
            // Parenting to First makes the visual follow that point.
            m_visual = Instantiate(m_visualPrefab, m_reader.First);
        }
        
        protected void OnEnable()
        {
            m_visual.gameObject.SetActive(true);
        }
        
        protected void OnDisable()
        {
            m_visual.gameObject.SetActive(false);
        }
        
        protected void Update()
        {
            if (!m_visual)
            {
                return;
            }
            
            m_visual.material.color = VisualColor();
        }

        private Color VisualColor()
        {
            if (!m_reader)
            {
                return m_idleColor;
            }
            
            // The edge flags hold for a single reader frame, so the transition color only flashes
            // and takes priority over the held color.
            if (m_reader.ReadWasCompletedThisFrame() || m_reader.ReadWasPerformedThisFrame())
            {
                return m_transitionColor;
            }
            
            if (m_reader.ReadIsPerformed())
            {
                return m_pressedColor;
            }
            
            return m_idleColor;
        }
    }
}
