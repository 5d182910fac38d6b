using UnityEngine;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Ambient (air) damping of the rigid body of this object, with translation (bt) and rotation
    /// (br) gains. No client component stands for it in this SDK, so it is not sent to the server.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Rigid Body Ambient Damping")]
    [RequireComponent(typeof(XdeRigidBody))]
    public class XdeRigidBodyAmbientDamping : XdeBehaviour
    {
        [Tooltip("Translation damping gain")]
        public double bt;
        [Tooltip("Rotation damping gain")]
        public double br;
        [HideInInspector]
        public bool enableOnStart = true;

        private bool m_enabled;
        private bool m_started;

        public override IUnityComponent UnityComponent => null;

        public bool DampingEnabled => m_started ? m_enabled : enableOnStart;

        private void Start()
        {
            m_enabled = enableOnStart;
            m_started = true;
        }

        public void SetGains(double translation, double rotation)
        {
            bt = translation;
            br = rotation;
        }

        public void EnableDamping(bool enable)
        {
            m_enabled = enable;
            m_started = true;
        }
    }

    /// <summary>
    /// A sliding velocity given to the surface of the rigid body of this object (a conveyor belt
    /// moves what lies on it). No client component stands for it in this SDK, so it is not sent
    /// to the server.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Rigid Body Sliding Velocity")]
    [RequireComponent(typeof(XdeRigidBody))]
    public class XdeRigidBodySlidingVelocity : XdeBehaviour
    {
        [Tooltip("Sliding velocity of the surface, in the body frame (m/s)")]
        public Vector3 velocity;

        public override IUnityComponent UnityComponent => null;

        public void WriteVelocity(Vector3 value)
        {
            velocity = value;
        }
    }
}
