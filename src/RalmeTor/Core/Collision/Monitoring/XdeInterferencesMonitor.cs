using UnityEngine;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// Watches, through the scene's collision monitor, the interferences (interpenetrations) of
    /// one body, of a pair of bodies, or of two groups.
    /// </summary>
    [AddComponentMenu("XDE/Collision/Xde Interferences Monitor")]
    public class XdeInterferencesMonitor : MonoBehaviour
    {
        public enum MonitorMode
        {
            MODE_BODY,
            MODE_BODY_PAIR,
            MODE_GROUP_PAIR
        }

        public XdeCollisionGroupsMonitor monitor;
        public MonitorMode mode;
        public XdeCollisionGroup groupA;
        public XdeCollisionGroup groupB;
        public XdeRigidBody bodyA;
        public XdeRigidBody bodyB;

        [SerializeField, HideInInspector] private int id = -1;

        /// <summary>
        /// Forgets the monitoring id, so that it is taken again with the new settings.
        /// </summary>
        public void ResetId()
        {
            id = -1;
        }
    }
}
