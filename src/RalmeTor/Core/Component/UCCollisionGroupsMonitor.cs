using System.Collections.Generic;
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
        private Dictionary<(XdeRigidBody, XdeRigidBody), contact_bodypair> m_touching = new Dictionary<(XdeRigidBody, XdeRigidBody), contact_bodypair>();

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

        /// <summary>
        /// The pairs of bodies touching at the last step: a pair that was not touching before
        /// starts a contact (with its points), a pair no more reported ends it.
        /// </summary>
        public override void Read()
        {
            m_icc.read_contactPoints(ref m_events);
            var touching = new Dictionary<(XdeRigidBody, XdeRigidBody), contact_bodypair>();
            foreach (var contact in m_events.contacts)
            {
                XdeRigidBody a = Body(contact.Key), b = Body(contact.Value.body_j);
                if (a != null && b != null)
                    touching[(a, b)] = contact.Value;
            }
            foreach (var pair in m_touching.Keys)
                if (!touching.ContainsKey(pair))
                    m_behaviour.ReportContact(pair.Item1, pair.Item2, false);
            foreach (var pair in touching)
                if (!m_touching.ContainsKey(pair.Key))
                    m_behaviour.ReportContactPoints(pair.Key.Item1, pair.Key.Item2, pair.Value);
            m_touching = touching;
        }

        private XdeRigidBody Body(long id)
        {
            return m_manager.ComponentMap.TryGetValue(id, out IUnityComponent c) ? (c as UCRigidBody)?.RigidBody : null;
        }
    }
}
