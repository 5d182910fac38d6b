/*
 * Inspector-side monitor for an internal PD coupling. It registers with its injected component
 * when active and shows the coupling wrench read-only. On reset it defaults the coupling to the
 * one on the same GameObject.
 */
using Zenject;
using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Component;


namespace RalmeTor.Core.Monitoring
{
    [RequireComponent(typeof(XdeInternalPDcoupling))]
    [AddComponentMenu("XDE/Bodies/Xde Internal PD Coupling Monitor")]
    public class XdeInternalPDCouplingMonitor : XdeBehaviour
    {
        [Inject] private UCInternalPDCouplingMonitor m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// The main Coupling
        /// </summary>
        public XdeInternalPDcoupling coupling;

        /// <summary>
        /// Shown read-only in the inspector; nothing in this class writes it.
        /// </summary>
        [ReadOnly]
        public xde.unity.math.Wrench wrench;

        internal UCInternalPDCouplingMonitor Component
        {
            get
            {
                return m_component;
            }
        }

        /// <summary>
        /// The underlying UnityComponent
        /// </summary>
        public override IUnityComponent UnityComponent
        {
            get
            {
                return m_component;
            }
        }

        void Reset()
        {
            // Only an empty field is filled, so a coupling chosen by hand is kept.
            if (coupling == null)
            {
                coupling = GetComponent<XdeInternalPDcoupling>();
            }
        }
    }
}
