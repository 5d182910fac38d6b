/*
 * Inspector-side monitor for a mapped joint. It registers with its injected component when active,
 * shows the joint's current position read-only, and points at the joint on the same GameObject.
 */
using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
    /// <summary>
    /// Only one monitor can sit on a GameObject, and the required mapped joint guarantees Reset
    /// finds a target.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(XdeMappedJoint))]
    public class XdeMappedJointMonitor : XdeBehaviour
    {
        [Inject] private UCMappedJointMonitor m_component;

        /// <summary>
        /// The underlying UnityComponent
        /// </summary>
        public override IUnityComponent UnityComponent
        {
            get
            {
                return m_component;
            }
        }

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }
        /// <summary>
        /// Monitored XdeMappedJoint
        /// </summary>
        public XdeMappedJoint targetJoint;

        /// <summary>
        /// The current position of the monitored joint.
        /// </summary>
        [ReadOnly]
        public double currentPosition;

        void Reset()
        {
            // Unlike the other monitors, Reset always overwrites the target, even one assigned by
            // hand.
            targetJoint = GetComponent<XdeMappedJoint>();
        }
    }
}
