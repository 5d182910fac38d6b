/*
 * Wraps an ARTHandDevice client component as a skeleton device. Create asks the manager's client
 * for the component, and Configure copies the up-axis flag from the shared ART settings and the
 * hand id from the registered behaviour. GenericConfigure then passes the behaviour's component
 * data on. RegisterBehaviour must run before Configure, because Configure reads m_art_behaviour.
 */
using System;

using xde.client.hand;
using xde.client.core;

using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Hand.Component
{
	internal class UCArtHandDevice : UCSkeletonDeviceComponent
	{
		
		public override SkeletonDevice ClientComponent
		{
			get
			{
				return m_art;
			}
		}

		public override xde.client.IClientComponent ICComponent
		{	
			set
			{
				// The 'as' cast leaves m_art null when the given component is not an
				// ARTHandDevice.
				m_art = value as ARTHandDevice;
			}
			get
			{
				return m_art;
			}
		}

		public override long GetDeviceId()
		{
			return m_art.getId();
		}

        public void RegisterBehaviour(XdeArtHandDevice behaviour)
        {
            m_art_behaviour = behaviour;
            m_behaviour = behaviour;
            if (m_manager != null)
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
		{
			m_art = (ARTHandDevice)m_manager.Client.CreateComponent(ARTHandDevice.Type);		
		}

		public override void Configure()
		{
            XdeArtSettings artSettings = XdeArtSettings.getARTSettings();
            m_art.p_is_y_up = artSettings.isYUp;

            m_art.p_hand_id = m_art_behaviour.handId;
		}

        public override void GenericConfigure()
        {
            this.m_art.FillComponentData(base.m_behaviour.GetComponentData());
        }

        private XdeArtHandDevice m_art_behaviour;
        private ARTHandDevice m_art;
	}
}
