/*
 * Configures nothing; each Read copies the physical time and the real server time straight into
 * the behaviour's fields by reference.
 */
using UnityEngine;
using xde.client;
using xde.client.core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    internal class UCPhysicalTimeMonitor : UnityComponent<global::xde.client.core.PhysicalTimeMonitor, XdePhysicalTimeMonitor>
    {
        public override void Configure() { }

        public override void Read()
        {
            m_icc.read_ptime(ref m_behaviour.PhysicalTime);
            m_icc.read_rtime(ref m_behaviour.RealServerTime);
        }
    }
}
