using UnityEngine;

namespace Interact.Immersion.Interaction
{
    /// Represents an object capable of hosting a user intent visualization.
    public class IndicatorHost : MonoBehaviour
    {
        // Location to which the indicator can be parented.
        [SerializeField]
        private Transform m_indicatorAttach;

        // The associated indicator location.
        public Transform IndicatorAttach => m_indicatorAttach;
    }
}
