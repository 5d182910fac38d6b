/*
 * Gripper controller driven by a Virtuose device, exposing its open and close angles as the
 * gripper's opened and closed values. Zenject injects the unity component and then calls Register,
 * which registers this behaviour only when it is enabled in the hierarchy.
 */
using UnityEngine;
using RalmeTor.Core;
using xde.client.core;
using xde_types.haptic;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Manipulation/Xde Virtuose Gripper Controller")]
    public class XdeVirtuoseGripperController : XdeGripperController
    {
        [Zenject.Inject]
        private RalmeTor.Haptic.Component.UCVirtuoseGripperController m_component;

        #region Editor properties
        public XdeVirtuose virtuose;

        public double openAngle;
        public double closeAngle = 0.8;
        #endregion

        #region Monobehaviour Callback
        [Zenject.Inject]
        void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }
        #endregion

        #region XdeBehaviour
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }
        #endregion

        #region IXdeGripperController
        public override GripperController Component
        {
            get
            {
                // Yields null rather than failing when no component was injected.
                return m_component==null?null:m_component.ClientComponent;
            }
        }
        public override double OpenedGripperValue { get { return openAngle; } set { openAngle = value; } }
        public override double ClosedGripperValue { get { return closeAngle; } set { closeAngle = value; } }
        #endregion

        public trigger_input triggerSource;
        public int triggerIndex;

        /// <summary>
        /// An empty OnEnable still makes Unity show the enabled checkbox in the Inspector.
        /// </summary>
        private void OnEnable()
        {
        }
    }
}
