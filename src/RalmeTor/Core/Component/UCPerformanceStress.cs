/*
 * Passes a behaviour's added-bandwidth and extra-CPU-time settings to a PerformanceStress client
 * component at configure time. update_bandwidth and update_extra_time change these values later
 * through direct writes, and Read brings nothing back.
 */
using UnityEngine;
using xde.client;
using xde.client.core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCPerformanceStress : UnityComponent<global::xde.client.core.PerformanceStress, XdePeformanceStress>
    {
        public override void Configure()
        {
            m_icc.p_added_bandwidth = m_behaviour.mbps;
            m_icc.p_added_cpu_time = m_behaviour.extra_cpu;
        }

        public override void Read() { }        

        /// <summary>
        /// Must be called synchronously !
        /// </summary>
        public void update_bandwidth(float value)
        {
            m_icc.write_bandwidth(value, false);
        }

        /// <summary>
        /// Must be called synchronously !
        /// </summary>
        public void update_extra_time(float value)
        {
            m_icc.write_extra_time(value, false);
        }
    }
}
