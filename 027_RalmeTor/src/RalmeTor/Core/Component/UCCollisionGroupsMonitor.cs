using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;
using xde.client.core;
using xde_types.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Collision monitor adapter: sends the monitoring settings, bound to the scene's collision
    /// rule set, and reads the contact events.
    /// </summary>
    internal class UCCollisionGroupsMonitor : UnityComponent<CollisionMonitor, XdeCollisionGroupsMonitor>
    {
        private group_contact_events m_events = new group_contact_events();

        public override void Configure()
        {
            m_icc.p_monitoring_enabled = m_behaviour.enableMonitoring;
            m_icc.p_tolerance = m_behaviour.tolerance;
            m_icc.p_mtype = m_behaviour.type;
            m_icc.p_mfilter = m_behaviour.filter;
            m_icc.p_elements = MonitoredElements();

            XdeCollisionRuleSet rules = m_behaviour.GetComponent<XdeCollisionRuleSet>();
            if (rules == null)
                rules = UnityEngine.Object.FindAnyObjectByType<XdeCollisionRuleSet>();
            if (rules != null && rules.UnityComponent?.ICComponent is CollisionRuleSet set)
                m_icc.rules = set;
        }

        /// <summary>
        /// The bodies or groups the filter watches, as the server takes them.
        /// </summary>
        public monitored_elements MonitoredElements()
        {
            // monitored_elements carries no field in the generated types yet (see the SDK layer)
            return new monitored_elements();
        }

        public override void Read()
        {
            // group_contact_events carries no field in the generated types yet, so no contact can
            // be dispatched from it (XdeCollisionGroupsMonitor.ReportContact does the dispatch).
            m_icc.read_contactPoints(ref m_events);
        }
    }
}
