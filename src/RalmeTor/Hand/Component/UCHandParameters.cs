/*
 * Mirrors hand parameters between a Unity behaviour and a HandParameters client component in both
 * directions. Configure pushes the behaviour's settings and converts the internal parameters to
 * the client format. ConfigureBehaviour and UpdateParamsAsync convert results back into the
 * behaviour. The component can also be created and configured outside play mode through
 * CreateInNoPlayModeAsync and ConfigureInNoPlayMode.
 */
using System;

using xde.client.hand;

using xde_types;

using RalmeTor.Core;
using RalmeTor.Core.Component;

using System.Threading.Tasks;

namespace RalmeTor.Hand.Component
{
	internal class UCHandParameters : UnityComponent<HandParameters, XdeHandParameters>, IUnityEditorComponent
    {
		public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
		{
			m_icc = (HandParameters)client.CreateComponent(HandParameters.Type);
            // Creation is synchronous, so an already completed task is returned to satisfy the
            // async editor interface.
            return Task.FromResult<int>(0);
        }

		public override void Configure()
		{
			// The instance ID gives each behaviour a distinct name; for example, instance -1234
			// yields "HP-1234".
			m_icc.p_name = "HP" + m_behaviour.GetInstanceID().ToString();
			m_icc.p_is_left = m_behaviour.isLeft;
			m_icc.p_generator_mode = m_behaviour.generatorMode;
			m_icc.p_xml_file = m_behaviour.xmlFile;
			m_icc.p_drf_file = m_behaviour.drfFile;
			m_icc.p_drf_handId = m_behaviour.drfHandId;

			m_icc.p_internal_params = m_behaviour.internalParams.FromUnityToXsmParams();
		}
		public void ConfigureInNoPlayMode()
		{
			Configure();
        }
        public override void ConfigureBehaviour(XdeBehaviour behaviour, xde.client.IClientComponent component, System.Collections.Generic.Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            HandParameters parameters = component as HandParameters;
            XdeHandParameters o_behaviour = behaviour as XdeHandParameters;
            o_behaviour.internalParams.FromXsmToUnityParams(parameters.p_internal_params);
        }
        public async Task UpdateParamsAsync()
        {
            // Nothing happens before the component has been created; otherwise the result
            // overwrites the behaviour's internal parameters.
            if (m_icc != null)
            {
                xde_types.hand.hand_parameters p = await m_icc.call_updateParamsAsync(
                    m_behaviour.generatorMode,
                    m_behaviour.xmlFile,
                    m_behaviour.drfFile,
                    m_behaviour.drfHandId,
                    m_behaviour.internalParams.FromUnityToXsmParams());
                m_behaviour.internalParams.FromXsmToUnityParams(p);
            }
        }
    }
}
