using UnityEngine;
using RalmeTor.Core.Proxy;
using xde_sdk;
using xde_proto.collision.message;
using Google.Protobuf;

namespace RalmeTor.Core.Collision
{
    /// <summary>
    /// Add this component to any GameObject to filter collision between a pair of
    /// XDE body components
    /// </summary>
    [AddComponentMenu("XDE/Collision/Xde Disable Collision Pair")]
    public class XdeDisableCollisionPair: MonoBehaviour
    {
        /// <summary>
        /// The two bodies whose collision with each other this component filters.
        /// </summary>
        public XdeBody bodyI;
        public XdeBody bodyJ;

        public void Start()
        {
        }
    }
}
