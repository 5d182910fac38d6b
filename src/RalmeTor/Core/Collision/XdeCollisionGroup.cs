using UnityEngine;
using System;

namespace RalmeTor.Core.Collision
{
    /// <summary>
    /// Wrapper for XDE collision groups, identified by their instance id.
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(fileName = "CollisionGroup", menuName = "XDE/CollisionGroup", order = 1)]
    public class XdeCollisionGroup : ScriptableObject
    {
        /// <summary>
        /// Instance IDs are only stable within one session, so this Id should not be stored across
        /// runs.
        /// </summary>
        public string Id { get { return GetInstanceID().ToString(); } }
    }

    /// <summary>
    /// Wrapper for xde::core::CollisionGroupInfo
    /// Manage a collision group pair
    /// </summary>
    [System.Serializable]
    public class CGInfo
    {
        public xde_types.core.collision_mode mode;
        public XdeCollisionGroup groupA;
        public XdeCollisionGroup groupB;

        public CGInfo()
        {
        }

        public CGInfo(xde_types.core.collision_mode m, XdeCollisionGroup g1, XdeCollisionGroup g2)
        {
            this.mode = m;
            this.groupA = g1;
            this.groupB = g2;
        }

        /// <summary>
        /// Copy shares the same group assets; only the references are copied.
        /// </summary>
        public CGInfo(CGInfo info)
        {
            this.mode = info.mode;
            this.groupA = info.groupA;
            this.groupB = info.groupB;
        }
    }
}
