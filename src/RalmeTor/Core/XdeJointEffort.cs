using UnityEngine;
using RalmeTor.Core.Component;
using xde.client.core;
using xde;
using Zenject;

namespace RalmeTor.Core
{
    /*! \brief Behaviour to apply an effort on joints with one degree of freedom.
     */
    [AddComponentMenu("XDE/Joints/Xde Joint Effort")]
    public class XdeJointEffort : XdeBehaviour
    {
        #region INTERNALS

#pragma warning disable 0108
        [Zenject.Inject]
        UCJointEffort m_component;
#pragma warning restore 0108

        // Accessor for the generic component view
        public override IUnityComponent UnityComponent { get { return m_component; } }

        // When the simulation is playing, we must subscribe to callbacks
        [Zenject.Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /*! Automatically add missing components.
         */
        void Reset()
        {
            targetJoint = GetComponent<XdeUnitJoint>();
        }

        #endregion

        #region INSPECTOR

        /*! Joint to be controlled */
        public XdeUnitJoint targetJoint;

        /// <summary>
        /// The effort applied to the joint, in the units of the joint's degree of freedom; Write
        /// sends this field.
        /// </summary>
        public double effort = 0;

        #endregion

        #region PRIVATE ATTRIBUTES

        #endregion

        #region PUBLIC METHODS

        /// Write the desired effort
        public void WriteEffort(double value)
        {
            effort = value;
            // Write reads the effort field, so it must be assigned before this call.
            m_component.Write();
        }

        #endregion
    }
}
