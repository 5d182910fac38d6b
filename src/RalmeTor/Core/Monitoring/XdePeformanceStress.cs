/*
 * Holds extra CPU time and bandwidth settings for a stress test. It pushes them to the injected
 * component only when UpdateBandwidth or UpdateExtraCpu is called; editing the fields alone sends
 * nothing.
 */
using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Performance Stress")]
    public class XdePeformanceStress : XdeBehaviour
    {
        [Inject] private UCPerformanceStress m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }
        /// <summary>
        /// the added cpu time in ms
        /// </summary>
        [Tooltip("Added cpu tme in ms")]
        public float extra_cpu;

        /// <summary>
        /// the added bandwith in mbps
        /// </summary>
        [Tooltip("Added bandwidth in mbps")]
        public float mbps = 100f;

        /// <summary>
        /// The underlying UnityComponent
        /// </summary>
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        /// <summary>
        /// Sends the current mbps value; it needs the injected component to be present.
        /// </summary>
        public void UpdateBandwidth()
        {
            m_component.update_bandwidth(mbps);
        }
        /// <summary>
        /// Sends extra_cpu, which the tooltip gives in milliseconds.
        /// </summary>
        public void UpdateExtraCpu()
        {
            m_component.update_extra_time(extra_cpu);
        }
    }
}
