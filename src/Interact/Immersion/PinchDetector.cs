/*
 * Fires m_triggered when the index and thumb transforms found under this object stay closer than
 * m_activationDistance for longer than m_triggerTime seconds. It then restarts the count, so a
 * held pinch fires again after each further interval.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Interact.Immersion
{
    public class PinchDetector : MonoBehaviour
    {
        [Tooltip("The distance at which to enter the pinching state.")]
        public float m_activationDistance = 0.02f;
        
        [Tooltip("The time needed to trigger an action.")]
        public float m_triggerTime = 2;
        
        [HideInInspector]
        public UnityEvent m_triggered;
        public UnityEvent m_released;

        float m_timer;
        Transform m_index;
        Transform m_thumb;
        void Start()
        {
            m_index = transform.Find("index_3");
            m_thumb = transform.Find("thumb_3");
        }

        void Update()
        {
            // The timer adds frame time only while the fingers are pinched, and separating them
            // resets it to zero; the default 0.02 threshold and 2 second time apply unless
            // changed.
            if (Vector3.Distance(m_index.position, m_thumb.position) < m_activationDistance)
            {
                m_timer += Time.deltaTime;
                if (m_timer > m_triggerTime)
                {
                    m_triggered.Invoke();
                    m_timer = 0;
                }
            }
            else
            {
                m_timer = 0;
            }
        }
    }
}
