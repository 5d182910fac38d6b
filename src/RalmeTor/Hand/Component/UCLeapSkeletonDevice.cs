/*
 * Wraps a LeapSkeletonDevice client component as a skeleton device. Create asks the manager's
 * client for it, Configure copies the device id and side from the registered behaviour, and
 * GenericConfigure passes the behaviour's component data on. Two async calls forward a hand XML
 * request and a side change to the running simulation. Both do nothing when the component is gone
 * or the simulation is not active.
 */
using System;

using xde.client.hand;
using xde.client.core;

using RalmeTor.Core;
using RalmeTor.Core.Component;

using System.Threading.Tasks;

namespace RalmeTor.Hand.Component
{
	internal class UCLeapSkeletonDevice : UCSkeletonDeviceComponent
	{

		public override SkeletonDevice ClientComponent
		{
			get
			{
				return m_leap;
			}
		}

		public override xde.client.IClientComponent ICComponent
		{	
			set
			{
				m_leap = value as LeapSkeletonDevice;
			}
			get
			{
				return m_leap;
			}
		}

		public override long GetDeviceId()
		{
			return m_leap.getId();
		}

        public void RegisterBehaviour(XdeLeapSkeletonDevice behaviour)
        {
            m_leap_behaviour = behaviour;
            m_behaviour = behaviour;
            if (m_manager != null)
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
		{
			m_leap = (LeapSkeletonDevice)m_manager.Client.CreateComponent(LeapSkeletonDevice.Type);
		}

		public override void Configure()
		{
			m_leap.p_device_id = m_leap_behaviour.deviceId;
			// Any side other than RIGHT counts as left, so the flag is true for LEFT.
			m_leap.p_is_left = m_leap_behaviour.handSide != xde_types.leap_hands.RIGHT;
		}

        public override void GenericConfigure()
        {
            this.m_leap.FillComponentData(base.m_behaviour.GetComponentData());
        }

        public override void Destroy()
        {
            // Clearing the reference makes both async calls below skip their remote requests after
            // destruction.
            m_leap = null;
        }

        public async Task GenerateHandXmlFile(string fileName)
        {
            if (m_leap != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await m_leap.call_generateHandXmlFileAsync(fileName);
            }
        }

        public async Task UpdateHandSide()
        {
            if (m_leap != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await m_leap.call_setHandSideAsync(m_leap_behaviour.handSide != xde_types.leap_hands.RIGHT);
            }
        }

        private XdeLeapSkeletonDevice m_leap_behaviour;
        private LeapSkeletonDevice m_leap;
    }
}
