using UnityEngine;
using Zenject;

namespace XdeNetwork
{
    /// <summary>
    /// Keeps an object (or one of its components) only on some clients of a networked session:
    /// the filter names a client id; Exclusive keeps the target on that client alone, Inclusive
    /// removes it from that client. With an empty filter nothing is culled.
    /// </summary>
    [AddComponentMenu("XDE/Network/Xde Network Culler")]
    public class XdeNetworkCuller : MonoBehaviour
    {
        public enum Mode
        {
            Exclusive,
            Inclusive
        }

        [Tooltip("Client id the rule applies to, e.g. player_2")]
        public string filter;
        public Mode rule = Mode.Exclusive;
        [Tooltip("Component to remove; the whole object is deactivated when none is given")]
        public Component targetComponent;
        [Tooltip("Cull as soon as the object wakes; otherwise when the servers are started")]
        public bool cullAtAwake = true;

        [Inject] private ClientConfig m_config;

        private void Awake()
        {
            if (cullAtAwake)
                Cull();
        }

        /// <summary>
        /// Removes the target if the rule says this client must not have it.
        /// </summary>
        public void Cull()
        {
            if (string.IsNullOrWhiteSpace(filter))
                return;

            ClientDescription desc = m_config != null ? m_config.desc : ClientSettings.getClientSettings()?.desc;
            if (desc == null)
                return;

            bool matches = desc.id == filter;
            if (matches == (rule == Mode.Exclusive))
                return;

            if (targetComponent != null)
                Destroy(targetComponent);
            else
                gameObject.SetActive(false);
        }
    }
}
