using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalmeTor.Core.Collision
{
    /// <summary>
    /// The contacts of one monitored body: the bodies it touches now, and the contact points with
    /// each of them.
    /// </summary>
    public class XdeBodyColliders
    {
        public struct ContactData
        {
            public Vector3 contactPoint;
        }

        public XdeRigidBody body;
        public List<XdeBody> colliders = new List<XdeBody>();
        public Dictionary<XdeBody, List<ContactData>> collidersData = new Dictionary<XdeBody, List<ContactData>>();

        /// <summary>
        /// Replaces the contacts with a body; no point means the contact ended.
        /// </summary>
        public void SetContacts(XdeBody other, List<ContactData> points)
        {
            if (points == null || points.Count == 0)
            {
                colliders.Remove(other);
                collidersData.Remove(other);
                return;
            }
            if (!colliders.Contains(other))
                colliders.Add(other);
            collidersData[other] = points;
        }
    }

    /// <summary>
    /// Monitors the contacts (or interferences) of a list of bodies: BodyColliders[i] holds the
    /// contacts of bodies[i]. One contacts (or interferences) monitor per body, listening to the
    /// group monitor, is created on this object (in edit mode by the inspector, else on Awake);
    /// the contacts monitors' events fill BodyColliders.
    /// </summary>
    [AddComponentMenu("XDE/Collision/Xde Collider Monitor")]
    public class XdeColliderMonitor : MonoBehaviour
    {
        public List<XdeRigidBody> bodies = new List<XdeRigidBody>();
        [Tooltip("Monitor interferences instead of contacts")]
        public bool interferences = false;
        [Tooltip("The scene's collision monitor reporting the contacts of the bodies")]
        public Monitoring.XdeCollisionGroupsMonitor groupMonitor;

        protected List<XdeBodyColliders> bodyColliders = new List<XdeBodyColliders>();

        public List<XdeBodyColliders> BodyColliders => bodyColliders;

        protected virtual void Awake()
        {
            if (interferences)
                CreateInterferenceMonitors();
            else
                CreateContactMonitors();
            if (!Application.isPlaying)
                return;
            foreach (Monitoring.XdeContactsMonitor monitor in GetComponents<Monitoring.XdeContactsMonitor>())
            {
                int i = bodies.IndexOf(monitor.bodyA);
                if (i < 0 || monitor.mode != Monitoring.XdeContactsMonitor.MonitorMode.BodyAgainstAll)
                    continue;
                XdeBodyColliders colliders = bodyColliders[i];
                XdeRigidBody started = null;
                // a monitor raises OnBodyCollisionStart(other), then OnBodyCollision(points)
                monitor.OnBodyCollisionStart += other =>
                {
                    started = other;
                    if (!colliders.colliders.Contains(other))
                        colliders.colliders.Add(other);
                };
                monitor.OnBodyCollision += pair =>
                {
                    if (pair.points.Count > 0)
                        colliders.SetContacts(started, pair.points.Select(p => new XdeBodyColliders.ContactData { contactPoint = p.a_j }).ToList());
                };
                monitor.OnBodyCollisionEnd += other => colliders.SetContacts(other, null);
            }
        }

        public virtual void CreateContactMonitors()
        {
            ResetBodyColliders();
            foreach (XdeRigidBody b in bodies)
                if (b != null && !GetComponents<Monitoring.XdeContactsMonitor>().Any(m => m.bodyA == b))
                {
                    var monitor = gameObject.AddComponent<Monitoring.XdeContactsMonitor>();
                    monitor.mode = Monitoring.XdeContactsMonitor.MonitorMode.BodyAgainstAll;
                    monitor.bodyA = b;
                    monitor.monitor = groupMonitor;
                }
        }

        public virtual void CreateInterferenceMonitors()
        {
            ResetBodyColliders();
            foreach (XdeRigidBody b in bodies)
                if (b != null && !GetComponents<Monitoring.XdeInterferencesMonitor>().Any(m => m.bodyA == b))
                {
                    var monitor = gameObject.AddComponent<Monitoring.XdeInterferencesMonitor>();
                    monitor.mode = Monitoring.XdeInterferencesMonitor.MonitorMode.MODE_BODY;
                    monitor.bodyA = b;
                    monitor.monitor = groupMonitor;
                }
        }

        private void ResetBodyColliders()
        {
            bodyColliders = new List<XdeBodyColliders>(bodies.Count);
            foreach (XdeRigidBody b in bodies)
                bodyColliders.Add(new XdeBodyColliders { body = b });
        }
    }
}
