/*
 * Animates an arrow made of a tail object, a head object and a two-point line from the inherited
 * Strength. Awake caches per-renderer materials and base scales, and Update then evaluates four
 * curves or gradients at Strength each frame. Those values set the arrow's length, the line's
 * width, the head and tail thickness, and one color shared by all three parts.
 */
using UnityEngine;

namespace Interact.Immersion.Visuals
{
    public class ArrowFader : Fader
    {
        /// <summary>
        /// Chooses where local zero lies along the arrow: at the tail, or halfway between tail and
        /// head.
        /// </summary>
        public enum Pivot
        {
            ORIGIN = 0,
            CENTER = 1
        }

        [SerializeField] private Pivot m_pivot = Pivot.ORIGIN;

        [Header("Components")]
        [SerializeField] private Transform m_tailTransform = null;
        [SerializeField] Renderer m_tailRenderer = null;
        [SerializeField] private Transform m_headTransform = null;
        [SerializeField] Renderer m_headRenderer = null;

        [SerializeField] LineRenderer m_lineRenderer = null;

        [Header("Dynamic Parameters")]
        [SerializeField] private AnimationCurve m_length;
        [SerializeField] private AnimationCurve m_lineWidth;
        [SerializeField] private AnimationCurve m_width;
        [SerializeField] Gradient m_color;

        private Material m_headMaterial;
        private Material m_tailMaterial;
        private Material m_lineMaterial;
        private Vector3 m_headScale;
        private Vector3 m_tailScale;

        void Awake()
        {
            // Renderer.material gives each renderer its own material instance, so recoloring
            // affects only this arrow.
            m_headMaterial = m_headRenderer.material;
            m_tailMaterial = m_tailRenderer.material;
            m_lineMaterial = m_lineRenderer.material;
            // Base scales are kept so that SetWidth multiplies them each frame instead of
            // compounding.
            m_headScale = m_headTransform.localScale;
            m_tailScale = m_tailTransform.localScale;
            // SetLength writes positions 0 and 1, so the line needs exactly two points.
            m_lineRenderer.positionCount = 2;
        }

        void Update()
        {
            // A single Strength value drives all four curves, so every property changes together
            // as the fade goes on.
            SetLength(m_length.Evaluate(Strength));
            SetLineWidth(m_lineWidth.Evaluate(Strength));
            SetWidth(m_width.Evaluate(Strength));
            SetColor(m_color.Evaluate(Strength));
        }

        void SetLength(float p_length)
        {
            switch (m_pivot)
            {
                case Pivot.ORIGIN:
                    Vector3 tailPos = Vector3.zero;
                    Vector3 headPos = new Vector3(0.0f, 0.0f, p_length);
                    m_headTransform.localPosition = headPos;
                    m_tailTransform.localPosition = tailPos;
                    m_lineRenderer.SetPosition(0, tailPos);
                    m_lineRenderer.SetPosition(1, headPos);
                    break;
                case Pivot.CENTER:
                    // With length 2, the tail sits at z = -1 and the head at z = +1, both along
                    // local +z.
                    float halfLength = p_length * 0.5f;
                    Vector3 tailPosCenter = new Vector3(0.0f, 0.0f, -halfLength);
                    Vector3 headPosCenter = new Vector3(0.0f, 0.0f, halfLength);
                    m_headTransform.localPosition = headPosCenter;
                    m_tailTransform.localPosition = tailPosCenter;
                    m_lineRenderer.SetPosition(0, tailPosCenter);
                    m_lineRenderer.SetPosition(1, headPosCenter);
                    break;
                default:
                    break;
            }
        }

        void SetLineWidth(float p_lineWidth)
        {
            m_lineRenderer.startWidth = p_lineWidth;
            m_lineRenderer.endWidth = p_lineWidth;
        }

        void SetWidth(float p_width)
        {
            // Only x and y are scaled, so a head of (0.1, 0.1, 0.3) at width 2 becomes (0.2, 0.2,
            // 0.3) and keeps its depth.
            m_headTransform.localScale = new Vector3(m_headScale.x * p_width, m_headScale.y * p_width, m_headScale.z);
            m_tailTransform.localScale = new Vector3(m_tailScale.x * p_width, m_tailScale.y * p_width, m_tailScale.z);
        }

        void SetColor(Color p_color)
        {
            m_headMaterial.color = p_color;
            m_tailMaterial.color = p_color;
            m_lineMaterial.color = p_color;
        }
    }
}
