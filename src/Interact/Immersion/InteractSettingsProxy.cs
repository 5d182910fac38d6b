/*
 * Component that stores an InteractSettings reference, serialized but hidden from the Inspector,
 * and read and set through the internal Settings property.
 */
using UnityEngine;

namespace Interact.Immersion
{
    public class InteractSettingsProxy : MonoBehaviour
    {
        [SerializeField]
        [HideInInspector]
        private InteractSettings m_settings;

        internal InteractSettings Settings
        {
            get => m_settings;
            set => m_settings = value;
        }
    }
}
