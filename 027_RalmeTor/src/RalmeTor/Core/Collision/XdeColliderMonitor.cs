using System.Collections.Generic;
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
    /// contacts of bodies[i].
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
        }

        public virtual void CreateContactMonitors()
        {
            ResetBodyColliders();
        }

        public virtual void CreateInterferenceMonitors()
        {
            ResetBodyColliders();
        }

        private void ResetBodyColliders()
        {
            bodyColliders = new List<XdeBodyColliders>(bodies.Count);
            foreach (XdeRigidBody b in bodies)
                bodyColliders.Add(new XdeBodyColliders { body = b });
        }
    }
}
