/*
 * Exposes the body last reported in contact by the required XdeContactsMonitor as TouchedObject,
 * and clears it when a contact ends.
 */
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using UnityEngine;

namespace Interact.Immersion
{
    [RequireComponent(typeof(XdeContactsMonitor))]
    public class TouchDevice : MonoBehaviour
    {
        [SerializeField] private XdeContactsMonitor m_contactMonitor;
        [SerializeField] private GameObject m_touchedObject;
        public GameObject TouchedObject => m_touchedObject;
        
        private void Reset()
        {
            m_contactMonitor = GetComponent<XdeContactsMonitor>();
        }
        
        private void Start()
        {
            m_contactMonitor.OnBodyCollisionStart += p_body => m_touchedObject = p_body.gameObject;
            // Any body's end event sets the value to null, whichever body is stored at the time.
            m_contactMonitor.OnBodyCollisionEnd += p_body => m_touchedObject = null;
        }
    }
}
