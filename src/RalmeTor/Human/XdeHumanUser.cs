/*
 * Serializable per-user settings: a display prefab and its spawned instance, height and mass, the
 * skeleton device, collision group, contact material, and a client identifier.
 */
using System;
using UnityEngine;
using XdeNetwork;
using RalmeTor.Core;
using RalmeTor.Core.Collision;

namespace RalmeTor.Human
{
    [Serializable]
    public class XdeHumanUser
    {
        // Display
        public GameObject prefab;
        public GameObject instance;

        // MorphologicalParameters
        [Min(0)]
        public double height;
        [Min(0)]
        public double mass;

        // Client
        public XdeSkeletonDevice device;

        /// <summary>
        /// Xde CollisionGroup
        /// </summary>
        public XdeCollisionGroup collisionGroup;

        /// <summary>
        /// Xde ContactMaterial
        /// </summary>
        public XdeContactMaterial contactMaterial;

        /// <summary>
        /// Unique Identifier
        /// </summary>
        public string clientId = "";
    }
}
