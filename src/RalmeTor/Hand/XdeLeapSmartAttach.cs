/*
 * Exposes a Leap smart attach behaviour through its injected component. It registers itself when
 * active and forwards enable requests asynchronously.
 */
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Hand.Component;

namespace RalmeTor.Hand
{
    [AddComponentMenu("XDE/Leap Motion/Leap Smart Attach")]
    public class XdeLeapSmartAttach : XdeBehaviour
    {
        [Inject]
        UCLeapSmartAttach m_leap;

        public bool enableAtStart = true;
        [HideInInspector]
        public float attachTimer = 0.5f;
        [HideInInspector]
        public float detachTimer = 0.5f;
        [HideInInspector]
        public bool detachWhenNotVisible = false;
        [HideInInspector]
        public bool detachWhenBlocked = false;
        [HideInInspector]
        public float antiblockingDistance = 1;
        public XdeSkeletonTracker infieldTracker;
        [HideInInspector]
        public XdeSkeletonTracker outfieldTracker;

        public override IUnityComponent UnityComponent { get { return m_leap; } }

        [Inject]
        void Register()
        {
            // A behaviour disabled in the hierarchy at injection time is not registered with the
            // component.
            if (XdeBehaviour.EnabledInHierarchy(this))
                m_leap.RegisterBehaviour(this);
        }

        /// <summary>
        /// On editor reset, the tracker on the same GameObject becomes the default in-field
        /// tracker.
        /// </summary>
        void Reset()
        {
            infieldTracker = GetComponent<XdeSkeletonTracker>();
        }

        /// <summary>
        /// Fire-and-forget entry point for callers that cannot await; EnableAsync does the work and
        /// skips it when no component was injected.
        /// </summary>
        public async void Enable(bool enable)
        {
            await EnableAsync(enable);
        }
        public async Task EnableAsync(bool enable)
        {
            if (m_leap != null)
                await m_leap.Enable(enable);
        }
    }
}
