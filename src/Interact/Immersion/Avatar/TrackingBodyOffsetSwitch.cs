/*
 * Hides or shows m_target each frame depending on how far m_body is from m_driver. A dead band
 * around the threshold keeps the target from flickering near it.
 */
using System;

using UnityEngine;

using RalmeTor.Human;
using RalmeTor.Core;


namespace Interact.Immersion.Avatar
{
    public class TrackingBodyOffsetSwitch : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_target = null;
        [SerializeField]
        private XdeRigidBody m_body = null;
        [SerializeField]
        private Transform m_driver = null;

        [SerializeField, Range(0, 1)]
        private float m_distanceThreshold = 0.2f;
        [SerializeField, Range(0, 0.1f)]
        private float m_hysteresis = 0.03f;

        private void Update()
        {
            float distance = Vector3.Distance(m_body.transform.position, m_driver.position);

            if (m_target.activeSelf)
            {
                // With the defaults 0.2 and 0.03, the target hides below 0.17 and shows again
                // above 0.23, keeping its state in between.
                if (distance < (m_distanceThreshold - m_hysteresis))
                {
                    m_target.SetActive(false);
                }
            }
            else
            {
                if (distance > (m_distanceThreshold + m_hysteresis))
                {
                    m_target.SetActive(true);
                }
            }
        }
    }
}
