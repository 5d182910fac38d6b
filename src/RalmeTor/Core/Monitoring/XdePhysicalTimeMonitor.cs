using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Physical Time Monitor")]
    public class XdePhysicalTimeMonitor : XdeBehaviour
    {
        /// <summary>
        /// the underlying component
        /// </summary>
        [Inject]
        private UCPhysicalTimeMonitor m_component;

        [Inject]
        void Register()
        {
            // Registers only when active in the hierarchy; otherwise the times are never updated.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// The underlying UnityComponent
        /// </summary>
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        /// <summary>
        /// Physical (etalon) time, in second
        /// </summary>
        [ReadOnly]
        [Tooltip("Physical time elapsed (s)")]
        public double PhysicalTime;

        /// <summary>
        /// Computation time, in second
        /// </summary>
        [ReadOnly]
        [Tooltip("Computation time elapsed (s)")]
        public double RealServerTime;
    }
}
