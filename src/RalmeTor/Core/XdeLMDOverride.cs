/*
 * Holds two bodies and a replacement LMD value for the injected UCLMDOverride component. Writing
 * and reading reach the server only while both that component and its client component exist;
 * otherwise they do nothing or return the stored value.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using RalmeTor.Core.Component;
using xde;
using xde_types;

namespace RalmeTor.Core
{
    /*! \brief Override the LMD value for contact between bodies.
     * 
     */
    [AddComponentMenu("XDE/Bodies/Xde LMD Override")]
    public class XdeLMDOverride : XdeBehaviour
    {
        #region INTERNALS

#pragma warning disable 0108
        [Zenject.Inject]
        UCLMDOverride m_component;
#pragma warning restore 0108

        // Accessor for the generic component view
        public override IUnityComponent UnityComponent { get { return m_component; } }

        [Zenject.Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        #endregion

        #region INSPECTOR

        public XdeRigidBody body1;
        public XdeRigidBody body2;

        /// New LMD value
        public double newLmdValue;

        #endregion

        #region PRIVATE

        /// <summary>
        /// Guards both calls below: a missing injection and a missing client component are treated
        /// the same.
        /// </summary>
        bool HasComponent { get { return m_component != null && m_component.ClientComponent != null;} }

        #endregion

        #region PUBLIC METHODS

        /// Write desired value
        public void WriteDesiredValue()
        {
            if (HasComponent)
                m_component.Write();
        }

        /// <summary>
        /// Read the current LMD value.
        /// </summary>
        public async Task<double> GetLMDValueAsync()
        {
            if (HasComponent)
                newLmdValue = await m_component.ClientComponent.call_getLMDThresholdAsync();

            // With no component, the last stored or inspector value comes back, and no server read
            // happens.
            return newLmdValue;
        }

        #endregion
    }
}
