/*
 * Links a Raptor device to a unit joint PD controller and holds the open and close angles for the
 * joint. Zenject injects the unity component and then calls Register, which registers this
 * behaviour only when it is enabled in the hierarchy.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Manipulation/Xde Raptor Unit Joint Controller")]
    public class XdeRaptorUnitJointController : XdeBehaviour
    {
        [Zenject.Inject]
        private RalmeTor.Haptic.Component.UCRaptorUnitJointController m_component;

        #region Editor properties
        public XdeRaptor virtuose;

        public XdeUnitJointPDController controller;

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
        public double OpenedUnitJointValue { get { return openAngle; } set { openAngle = value; } }
        public double ClosedUnitJointValue { get { return closeAngle; } set { closeAngle = value; } }
        #endregion


        /// <summary>
        /// An OnEnable method, even an empty one, makes Unity show the enabled checkbox for this
        /// component in the Inspector.
        /// </summary>
        private void OnEnable()
        {
        }

        // action
        public async Task SetControllerAsync(XdeUnitJointPDController value)
        {
            if (controller == value)
                return;

            // If the same controller is passed again, the method returns above. With no injected
            // component, the new controller is stored directly; otherwise it is stored only if the
            // component accepts it.
            bool success = m_component == null ? true : await m_component.SetController(value);
            if (success)
                controller = value;
        }
    }
}
