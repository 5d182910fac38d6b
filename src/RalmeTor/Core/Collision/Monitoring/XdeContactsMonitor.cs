using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// Listens to the scene's collision monitor for the contacts of one body against all others,
    /// of a pair of bodies, or of two groups, and raises events when they start and end.
    /// </summary>
    [AddComponentMenu("XDE/Collision/Xde Contacts Monitor")]
    public class XdeContactsMonitor : MonoBehaviour
    {
        /// <summary>
        /// Same order as XdeInterferencesMonitor.MonitorMode (one body, a body pair, a group pair),
        /// whose inspector draws both.
        /// </summary>
        public enum MonitorMode
        {
            BodyAgainstAll,
            HasContact,
            GroupAgainstGroup
        }

        public XdeCollisionGroupsMonitor monitor;
        public MonitorMode mode;
        public XdeCollisionGroup groupA;
        public XdeCollisionGroup groupB;
        public XdeRigidBody bodyA;
        public XdeRigidBody bodyB;

        [SerializeField, HideInInspector] private int id = -1;

        /// <summary>The first contact started / the last contact ended.</summary>
        public event Action OnCollisionStart;
        public event Action OnCollisionEnd;
        /// <summary>A contact with this other body started / ended.</summary>
        public event Action<XdeRigidBody> OnBodyCollisionStart;
        public event Action<XdeRigidBody> OnBodyCollisionEnd;
        /// <summary>A watched contact started, with its contact points (none when the server sends no point).</summary>
        public event Action<xde_types.core.contact_bodypair> OnBodyCollision;

        private readonly HashSet<XdeRigidBody> m_touching = new HashSet<XdeRigidBody>();
        private XdeCollisionGroupsMonitor m_listened;

        /// <summary>
        /// Forgets the monitoring id, so that it is taken again with the new settings.
        /// </summary>
        public void ResetId()
        {
            id = -1;
        }

        private void OnEnable()
        {
            Listen();
        }

        private void Start()
        {
            Listen();
        }

        private void Update()
        {
            // the monitor may be given (or changed) after the component was enabled
            if (monitor != m_listened)
                Listen();
        }

        private void OnDisable()
        {
            if (m_listened != null)
                m_listened.RemoveListener(this);
            m_listened = null;
        }

        private void Listen()
        {
            if (m_listened != null)
                m_listened.RemoveListener(this);
            // With none given (as XDECollisionSound adds it), the scene's monitor is listened to.
            if (monitor == null)
                monitor = FindAnyObjectByType<XdeCollisionGroupsMonitor>();
            m_listened = monitor;
            if (m_listened != null)
                m_listened.AddListener(this);
        }

        /// <summary>
        /// The other body of the contact between a and b if this monitor watches it, else null.
        /// </summary>
        private XdeRigidBody Watched(XdeRigidBody a, XdeRigidBody b)
        {
            switch (mode)
            {
                case MonitorMode.BodyAgainstAll:
                    if (a == bodyA) return b;
                    if (b == bodyA) return a;
                    return null;
                case MonitorMode.HasContact:
                    if (a == bodyA && b == bodyB) return b;
                    if (b == bodyA && a == bodyB) return a;
                    return null;
                default:
                    XdeBody ba = a, bb = b;
                    if (ba.collisionGroups.Contains(groupA) && bb.collisionGroups.Contains(groupB)) return b;
                    if (bb.collisionGroups.Contains(groupA) && ba.collisionGroups.Contains(groupB)) return a;
                    return null;
            }
        }

        private static xde_types.core.contact_bodypair Turned(xde_types.core.contact_bodypair pair, XdeRigidBody a)
        {
            var turned = new xde_types.core.contact_bodypair { body_j = a.UnityComponent?.ICComponent != null ? a.UnityComponent.ICComponent.getId() : -1 };
            foreach (var p in pair.points)
                turned.points.Add(new xde_types.core.contact_point { gap = p.gap, a_j = (Vector3)p.a_j + (float)p.gap * (Vector3)p.n_j, n_j = -(Vector3)p.n_j });
            return turned;
        }

        internal void Contact(XdeRigidBody a, XdeRigidBody b, bool started, xde_types.core.contact_bodypair points = null)
        {
            if (!isActiveAndEnabled || a == null || b == null)
                return;
            XdeRigidBody other = Watched(a, b);
            if (other == null)
                return;

            // the points are given on b, the pair's body j: seen from b, they are turned onto a
            if (points != null && other == a)
                points = Turned(points, a);
            if (started)
            {
                if (!m_touching.Add(other))
                    return;
                if (m_touching.Count == 1)
                    OnCollisionStart?.Invoke();
                OnBodyCollisionStart?.Invoke(other);
                OnBodyCollision?.Invoke(points ?? new xde_types.core.contact_bodypair());
            }
            else
            {
                if (!m_touching.Remove(other))
                    return;
                OnBodyCollisionEnd?.Invoke(other);
                if (m_touching.Count == 0)
                    OnCollisionEnd?.Invoke();
            }
        }
    }
}
