using System.Threading.Tasks;
using RalmeTor.Human;
using UnityEngine;

namespace Interact.Ergonomics.Calibration
{
    /// <summary>
    /// User calibration in T-pose. The instructions are shown, the user holds the pose for
    /// m_holdDuration seconds, then the tracked head and hands are measured: the stature is the
    /// head height above the floor plus m_eyeToTopHead, the arm span the distance between the
    /// hands. A pose whose hands are not level or not spread apart fails and is reported on the
    /// instructions panel; a good one becomes the manikin's morphology. The component disables
    /// itself when done.
    /// </summary>
    public class ErgoCalibration : MonoBehaviour
    {
        [SerializeField] private Transform m_floor;
        [SerializeField] private Transform m_head;
        [SerializeField] private Transform m_leftHand;
        [SerializeField] private Transform m_rightHand;
        [SerializeField] private XdeFullBody m_body;
        [SerializeField] private TPoseInstructionsPanel m_instructions;

        [SerializeField, Min(0)] private float m_holdDuration = 3.0f;
        [Tooltip("Height in meters from the eyes to the top of the head")]
        [SerializeField] private float m_eyeToTopHead = 0.12f;
        [Tooltip("Largest height difference between the hands, as a fraction of the stature")]
        [SerializeField, Range(0, 1)] private float m_levelTolerance = 0.1f;
        [Tooltip("Smallest arm span, as a fraction of the stature")]
        [SerializeField, Range(0, 2)] private float m_minArmSpanRatio = 0.8f;

        public bool IsCalibrating { get; private set; }
        public double Stature { get; private set; }
        public double ArmSpan { get; private set; }

        /// <summary>
        /// True when the T-pose was measured and applied to the manikin.
        /// </summary>
        public async Task<bool> StartCalibration()
        {
            if (IsCalibrating)
            {
                return false;
            }
            IsCalibrating = true;

            if (m_instructions)
            {
                m_instructions.gameObject.SetActive(true);
                m_instructions.HideCalibrationFailed();
            }

            float t_end = Time.time + m_holdDuration;
            while (Time.time < t_end)
            {
                await Task.Yield();
            }

            bool t_success = Measure();
            if (t_success)
            {
                if (m_body && m_body.parameters)
                {
                    m_body.parameters.stature = Stature;
                    if (m_body.parameters.internalParams != null)
                    {
                        m_body.parameters.internalParams.armSpan = ArmSpan;
                    }
                    await m_body.UpdateMorphologyAsync();
                }
                if (m_instructions)
                {
                    m_instructions.gameObject.SetActive(false);
                }
            }
            else if (m_instructions)
            {
                m_instructions.ShowCalibrationFailed();
            }

            IsCalibrating = false;
            enabled = false;
            return t_success;
        }

        private bool Measure()
        {
            if (!m_head || !m_leftHand || !m_rightHand)
            {
                return false;
            }

            float t_floor = m_floor ? m_floor.position.y : 0.0f;
            float t_stature = m_head.position.y - t_floor + m_eyeToTopHead;
            float t_armSpan = Vector3.Distance(m_leftHand.position, m_rightHand.position);
            if (t_stature <= 0
                || Mathf.Abs(m_leftHand.position.y - m_rightHand.position.y) > m_levelTolerance * t_stature
                || t_armSpan < m_minArmSpanRatio * t_stature)
            {
                return false;
            }

            Stature = t_stature;
            ArmSpan = t_armSpan;
            return true;
        }
    }
}
