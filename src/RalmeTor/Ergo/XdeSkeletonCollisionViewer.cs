/*
 * Keeps older scenes loading. On Start it logs a warning that the component needs updating, and
 * the Inspector button runs Convert to replace it.
 */
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// A component to visualize collisions with human skeleton..
    /// </summary>
    [AddComponentMenu("")]
    [System.Obsolete("Deprecated: you should use XdeCollisionViewer instead.")]
    public class XdeSkeletonCollisionViewer : MonoBehaviour
    {
        [InspectorButton("Convert")]
        public bool convert;

        public XdeSkeletonCollisionMonitor monitor;

        public Color noCollisionColor = Color.white;
        public Color collisionColor = Color.red;

        /// <summary>
        /// Adds an XdeColliderViewer, carries over the monitor and collision color, then removes
        /// this component at once with DestroyImmediate.
        /// </summary>
        public void Convert()
        {
            RalmeTor.Core.Collision.Monitoring.XdeColliderViewer viewer = gameObject.AddComponent<RalmeTor.Core.Collision.Monitoring.XdeColliderViewer>();
            viewer.monitor = monitor;
            viewer.collisionColor = collisionColor;
            DestroyImmediate(this);
        }

        void Start()
        {
            Debug.LogWarning(gameObject.name + ": Please update the XdeSkeletonCollisionViewer component in the Inspector.", gameObject);
        }
    }
}
