/*
 * Stores two groups of rigid bodies and read-only gap, pos1 and pos2 fields that the inspector
 * displays but does not allow editing. Register hands the behaviour to the injected
 * UCDistanceMonitor only when the object is enabled in the hierarchy.
 */
using Zenject;
using xde.client.core;
using xde_types.math;
using UnityEngine;

using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Bodies/Xde Distance Monitor"), IconAttribute("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/distance_monitor16.png")]
    public class XdeDistanceMonitor : XdeBehaviour
    {
        //
        // member variable related to serialized fields have the same name
        // as the serialized field to ease binding
        //

        // UPROPERTIES
        public XdeRigidBody[] targetRigidBody1;
        public XdeRigidBody[] targetRigidBody2;

        [ReadOnly]
        public float        gap;
        [ReadOnly]
        public Vector3      pos1;
        [ReadOnly]
        public Vector3      pos2;

        /// <summary>
        /// Zenject injects fields before it calls [Inject] methods, so m_component is set even
        /// though it is declared below.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        [Inject] // automatic resolve
        UCDistanceMonitor m_component;
        internal UCDistanceMonitor Component => m_component;
        public override IUnityComponent UnityComponent { get { return m_component; } }
        void Reset()
        {
        }
    }
}
