/*
 * Links a Leap skeleton device behaviour to its injected component. It exposes hand XML generation
 * and hand side updates, and only the primary client performs them.
 */
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Hand.Component;

namespace RalmeTor.Hand
{
    [AddComponentMenu("XDE/Leap Motion/Leap Skeleton Device")]
    public class XdeLeapSkeletonDevice : XdeSkeletonDevice
    {
        [HideInInspector]
        public string xmlFileName = "";
        public int deviceId = 0;
        public xde_types.leap_hands handSide;

        [Inject]
        UCLeapSkeletonDevice m_leap;

        [Inject]
        XdeNetwork.ClientConfig m_config;

        /// <summary>
        /// Zenject calls this after field injection, so m_leap is already set. m_component is
        /// assigned even when the behaviour is disabled and therefore not registered.
        /// </summary>
        [Inject]
        void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
                m_leap.RegisterBehaviour(this);
            m_component = m_leap;
        }

        /// <summary>
        /// Async void wrapper for callers that cannot await; the Task version lets callers observe
        /// completion and exceptions.
        /// </summary>
        public async void GenerateHandXmlFile()
        {
            await GenerateHandXmlFileAsync();
        }
        public async Task GenerateHandXmlFileAsync()
        {
            if (m_config.isPrimary)
                await m_leap.GenerateHandXmlFile(this.xmlFileName);
        }
        public async void UpdateHandSide()
        {
            await UpdateHandSideAsync();
        }
        public async Task UpdateHandSideAsync()
        {
            if (m_config.isPrimary)
                await m_leap.UpdateHandSide();
        }
    }
}
