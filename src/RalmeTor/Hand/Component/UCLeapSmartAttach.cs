/*
 * Configures a LeapSmartAttach client component from its behaviour. It links the component to the
 * target skeleton's id and to the Leap device and infield tracker client components, then copies
 * the optional outfield tracker and the attach and detach settings. Enable forwards an on/off call
 * only while the simulation is active.
 */
using System;

using xde.client.hand;

using RalmeTor.Core;
using RalmeTor.Core.Component;

using System.Threading.Tasks;

namespace RalmeTor.Hand.Component
{
	internal class UCLeapSmartAttach : UnityComponent<LeapSmartAttach, XdeLeapSmartAttach>
	{
		public override void Configure()
		{
			m_icc.p_skeleton_id = m_behaviour.infieldTracker.targetSkeleton.Skeleton.getId();
			m_icc.leap_device = (LeapSkeletonDevice)m_behaviour.infieldTracker.device.DeviceComponent.ClientComponent;
			m_icc.infield_tracker = m_behaviour.infieldTracker.Component.ClientComponent;
            m_icc.p_enable_at_start = m_behaviour.enableAtStart;

            // The outfield tracker is optional; without it the client field is left unchanged.
            if (m_behaviour.outfieldTracker != null)
			{
				m_icc.outfield_tracker = m_behaviour.outfieldTracker.Component.ClientComponent;
			}
			m_icc.p_detach_when_not_visible = m_behaviour.detachWhenNotVisible;
			m_icc.p_detach_when_blocked = m_behaviour.detachWhenBlocked;
			m_icc.p_antiblocking_distance = m_behaviour.antiblockingDistance;
			m_icc.p_attach_timer = m_behaviour.attachTimer;
			m_icc.p_detach_timer = m_behaviour.detachTimer;
		}

        public async Task Enable(bool enable)
        {
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await m_icc.call_enableAsync(enable);
            }
        }
    }
}
