/*
 * Shows the target only while the move provider is moving, not blocked and has a forward source.
 * It then places this object at that source's position and turns the target to the source's
 * rotation; otherwise the target is hidden. A missing provider is looked up in the parents at
 * Awake.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;

namespace Interact.Immersion.Locomotion
{
    internal class MoveProviderVisual : MonoBehaviour
    {
        [SerializeField] private MoveProvider m_provider;
        [SerializeField] private Transform m_target;

        private void Awake()
        {
            if (!m_provider)
            {
                m_provider = GetComponentInParent<MoveProvider>();
            }
        }

        private void Update()
        {
            Transform source = m_provider ? m_provider.ForwardSource : null;
            if (m_provider && m_provider.locomotionState == LocomotionState.Moving && !m_provider.Blocked && source)
            {
                transform.position = source.position;
                m_target.transform.rotation = source.rotation;
                m_target.gameObject.SetActive(true);
            }
            else
            {
                m_target.gameObject.SetActive(false);
            }
        }
    }
}
