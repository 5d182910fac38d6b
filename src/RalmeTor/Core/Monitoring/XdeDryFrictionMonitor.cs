/*
 * Inspector-side monitor for a joint dry friction control. It registers with its injected
 * component when active, shows the friction effort read-only, and defaults the monitored
 * controller to the one on the same GameObject.
 */
using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
    /// <summary>
    /// A monitor for XdeDryFrictionControl
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Dry Friction Monitor")]
    public class XdeDryFrictionMonitor : XdeBehaviour
    {
        /// <summary>
        /// The underlying UnityComponent
        /// </summary>
        [Inject] private UCDryFrictionMonitor m_component;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        [Inject]
        void Register()
        {
            // A behaviour that is disabled in the hierarchy never registers, so its component does
            // not drive it.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }
        /// <summary>
        /// Monitored XdeDryFrictionControl
        /// </summary>
        public XdeJointDryFrictionControl controller;

        /// <summary>
        /// the effort exerted by the friction control
        /// </summary>
        [Tooltip("Effort exerted by the dry friction control")]
        [ReadOnly]
        public double effort;

        public void Reset()
        {
            // Only fills an empty field, so a controller assigned by hand survives a reset.
            if (controller == null)
                controller = GetComponent<XdeJointDryFrictionControl>();
        }
    }
}
