/*
 * Creates and configures the client-side morphological-parameters component for a behaviour and
 * moves values in both directions. Configure pushes the generator mode, mass, stature, XML file
 * and internal parameters. UpdateParamsAsync sends the same set through a call and writes the
 * returned parameters and the total mass back into the behaviour. ConfigureBehaviour copies the
 * internal parameters and mass from an existing client component into a behaviour. Play mode
 * creates the component through the manager's client, while no-play mode uses the client passed
 * in.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

using RalmeTor.Core.Component;


namespace RalmeTor.Human.Component {
	using xde.unity.math;
internal class UCMorphologicalParameters : UnityComponent<xde.client.human.MorphologicalParameters, XdeMorphologicalParameters> {
	//CreateInNoPlayModeAsync
	public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
	{
		m_icc = (xde.client.human.MorphologicalParameters) client.CreateComponent(xde.client.human.MorphologicalParameters.Type);
		return Task.FromResult(0);
	}
	//Create
	public override void Create() {
		m_icc = (xde.client.human.MorphologicalParameters) m_manager.Client.CreateComponent(xde.client.human.MorphologicalParameters.Type);
	}
	//Configure
	public override void Configure() {
		// The "HP" prefix plus the instance id gives each behaviour its own component name.
		m_icc.p_name = "HP" + m_behaviour.GetInstanceID();
		m_icc.p_generator_mode = m_behaviour.generatorMode;
		// Mass and stature pass through GetPositiveValue here and in UpdateParamsAsync, so both
		// paths send the same values.
		m_icc.p_mass = XdeMorphologicalParameters.GetPositiveValue(m_behaviour.mass);
		m_icc.p_stature = XdeMorphologicalParameters.GetPositiveValue(m_behaviour.stature);
		m_icc.p_xml_file = m_behaviour.xmlFile;
		m_icc.p_internal_params = m_behaviour.internalParams.FromUnityToXsmParams();
	}

	public void ConfigureInNoPlayMode() {
		Configure();
	}

	public async Task GenerateMorphoParamsFileAsync (string xmlFile) {
		// Does nothing when no component has been created yet.
		if (m_icc != null)
			await m_icc.call_generateXmlFileAsync(xmlFile);
	}

	public async Task UpdateParamsAsync () {
		if (m_icc != null) {
			var result = await m_icc.call_updateParamsAsync (m_behaviour.generatorMode,
				XdeMorphologicalParameters.GetPositiveValue (m_behaviour.stature),
				XdeMorphologicalParameters.GetPositiveValue (m_behaviour.mass),
				m_behaviour.xmlFile,
				m_behaviour.internalParams.FromUnityToXsmParams()
			);
			// The returned parameters overwrite the behaviour's internal parameters, and the total
			// mass is requested only after the update call has returned.
			m_behaviour.internalParams.FromXsmToUnityParams (result);
			m_behaviour.InternalMass = await m_icc.call_getTotalMassAsync();
		}
	}
	
	public override void ConfigureBehaviour(RalmeTor.Core.XdeBehaviour behaviour, xde.client.IClientComponent component, System.Collections.Generic.Dictionary<xde.client.IClientComponent, RalmeTor.Core.XdeSuperBehaviour.SubReference> map) {
		// The caller must pass a MorphologicalParameters component and an
		// XdeMorphologicalParameters behaviour, because both as-casts are dereferenced without a
		// null check.
		var icc = component as xde.client.human.MorphologicalParameters;
		var morphoParams = behaviour as XdeMorphologicalParameters;
		//Internal mass
		morphoParams.internalParams.FromXsmToUnityParams(icc.p_internal_params);		
		morphoParams.InternalMass = icc.p_internal_mass;
	}
}
}
