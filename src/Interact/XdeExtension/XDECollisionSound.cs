using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;

namespace Interact.XdeExtension
{
    /// <summary> The script makes sure that the audio source is playing only when a collision
    /// occurs. This do not ensure that the collision sound is rendered at the right frame. </summary>
    public class XDECollisionSound : MonoBehaviour
    {
        [SerializeField] 
        private AudioClip m_collisionSound;
        private AudioSource m_audioSource;
        private XdeContactsMonitor m_monitor;

        private void Start()
        {
            m_audioSource = gameObject.AddComponent<AudioSource>();
            m_audioSource.clip = m_collisionSound;
            // The clip loops for as long as a contact lasts, and collision end stops it.
            m_audioSource.loop = true;

            // The monitor is created here in BodyAgainstAll mode, so this object needs an
            // XdeRigidBody on the same GameObject.
            m_monitor = gameObject.AddComponent<XdeContactsMonitor>();
            m_monitor.mode = XdeContactsMonitor.MonitorMode.BodyAgainstAll;
            m_monitor.bodyA = GetComponent<XdeRigidBody>();
            m_monitor.OnCollisionStart += OnBodyCollisionEnter;
            m_monitor.OnCollisionEnd += OnBodyCollisionExit;
        }

        private void OnBodyCollisionEnter()
        {
            m_audioSource.Play();
        }

        private void OnBodyCollisionExit()
        {
            m_audioSource.Stop();
        }
    }
}
