/*
 * Shows or hides a calibration error object on request and hides it at Start, so it stays hidden
 * until a failure is reported.
 */
using UnityEngine;

namespace Interact.Ergonomics
{
    public class TPoseInstructionsPanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_error;

        void Start()
        {
            HideCalibrationFailed();
        }

        public void ShowCalibrationFailed()
        {
            m_error.SetActive(true);
        }

        public void HideCalibrationFailed()
        {
            m_error.SetActive(false);
        }
    }
}
