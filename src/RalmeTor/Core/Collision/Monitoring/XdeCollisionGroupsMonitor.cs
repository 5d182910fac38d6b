using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using xde_types.core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// The scene's collision monitor: the server reports the contacts (or interferences) of the
    /// bodies or groups chosen by the filter, and the contacts monitors listening to it raise their
    /// events. Settings changed while running are sent at once.
    /// </summary>
    [AddComponentMenu("XDE/Collision/Xde Collision Groups Monitor")]
    public class XdeCollisionGroupsMonitor : XdeBehaviour
    {
        [Serializable]
        public struct BodyPair
        {
            public XdeRigidBody bodyA;
            public XdeRigidBody bodyB;
        }

        [Serializable]
        public struct GroupPair
        {
            public XdeCollisionGroup groupA;
            public XdeCollisionGroup groupB;
        }

        public bool enableMonitoring = true;
        [Tooltip("Distance under which two bodies are reported in contact")]
        public float tolerance = 0.001f;
        public monitoring_type type;
        public monitoring_filter filter;
        public XdeRigidBody[] bodies = new XdeRigidBody[0];
        public BodyPair[] bodyPairs = new BodyPair[0];
        public XdeCollisionGroup[] groups = new XdeCollisionGroup[0];
        public GroupPair[] groupPairs = new GroupPair[0];

        [Inject]
        private UCCollisionGroupsMonitor m_component;

        private readonly List<XdeContactsMonitor> m_listeners = new List<XdeContactsMonitor>();

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent => m_component;

        private bool Running => m_component != null && m_component.ClientComponent != null;

        public async void EnableMonitoring(bool enable)
        {
            enableMonitoring = enable;
            if (Running)
                await m_component.ClientComponent.call_enable_monitoringAsync(enable);
        }

        public async void SetTolerance(float value)
        {
            tolerance = value;
            if (Running)
                await m_component.ClientComponent.call_set_toleranceAsync(value);
        }

        public async void SetType(monitoring_type value)
        {
            type = value;
            if (Running)
                await m_component.ClientComponent.call_set_typeAsync(value);
        }

        public async void SetFilter(monitoring_filter value)
        {
            filter = value;
            if (Running)
                await m_component.ClientComponent.call_set_filterAsync(value);
        }

        /// <summary>
        /// Sends the lists of monitored elements again (after they were edited while running).
        /// </summary>
        public async void UpdateMonitorings()
        {
            if (Running)
                await m_component.ClientComponent.call_update_monitored_elementsAsync(m_component.MonitoredElements());
        }

        internal void AddListener(XdeContactsMonitor monitor)
        {
            if (!m_listeners.Contains(monitor))
                m_listeners.Add(monitor);
        }

        internal void RemoveListener(XdeContactsMonitor monitor)
        {
            m_listeners.Remove(monitor);
        }

        /// <summary>
        /// A contact between two bodies started or ended: each listening monitor that watches it
        /// raises its events.
        /// </summary>
        internal void ReportContact(XdeRigidBody a, XdeRigidBody b, bool started)
        {
            foreach (XdeContactsMonitor monitor in m_listeners.ToArray())
                if (monitor != null)
                    monitor.Contact(a, b, started);
        }

        /// <summary>
        /// A contact between two bodies started, with its points on b (as the server reports
        /// them): each listening monitor that watches it raises its events with them.
        /// </summary>
        internal void ReportContactPoints(XdeRigidBody a, XdeRigidBody b, contact_bodypair points)
        {
            foreach (XdeContactsMonitor monitor in m_listeners.ToArray())
                if (monitor != null)
                    monitor.Contact(a, b, true, points);
        }
    }
}
