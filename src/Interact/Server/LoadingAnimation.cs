using UnityEngine;
using UnityEngine.UI;

namespace Interact.Server
{
    /// <summary>
    /// Loading screen text: shows the current status followed by dots that come and go.
    /// </summary>
    public class LoadingAnimation : MonoBehaviour
    {
        [SerializeField]
        private Text m_statusText;

        [Tooltip("Seconds between two dots")]
        [SerializeField]
        private float m_dotPeriod = 0.5f;

        public string Status { get; set; }

        private void Update()
        {
            if (m_statusText == null)
                return;

            int l_dots = (int)(Time.time / m_dotPeriod) % 4;
            m_statusText.text = Status + new string('.', l_dots);
        }
    }
}
