/*
 * Turns the serialized renderer on once, when this component's Start runs.
 */
using UnityEngine;

namespace Interact.Utilities
{
    public class EnableRendererOnStart : MonoBehaviour
    {
        [SerializeField] Renderer m_renderer;

        protected void Start()
        {
            m_renderer.enabled = true;
        }
    }
}
