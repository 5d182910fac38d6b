/*
 * Wraps a client-side UpperBody component for a Unity behaviour: it creates the component, copies
 * the behaviour's settings into it, including whether internal hands are used, and exposes it as
 * both a skeleton and a humanoid. In play mode, Create runs and then Configure. Outside play mode,
 * CreateInNoPlayModeAsync runs and then ConfigureInNoPlayMode, which reads the resolve-time
 * morphological parameters and parent. Both configure methods write into m_icc, so a create call
 * must run first.
 */
using System;
using System.Threading.Tasks;
using RalmeTor.Core.Component;


namespace RalmeTor.Human.Component {
	using xde.unity.math;
internal class UCUpperBody : UnityComponent<xde.client.human.UpperBody, XdeUpperBody>, IUnitySuperComponent {
	/// <summary>
	/// Both properties return the same m_icc, so the skeleton view and the humanoid view are one
	/// client object.
	/// </summary>
	public xde.client.core.Skeleton skeleton_component {
		get { return m_icc; }
	}
	public xde.client.core.Humanoid humanoid_component {
		get { return m_icc; }
	}

	//CreateInNoPlayModeAsync
	public Task CreateInNoPlayModeAsync(xde.client.XdeClient client) {
		m_icc = (xde.client.human.UpperBody) client.CreateComponent(xde.client.human.UpperBody.Type);
		// Sub-components are filled for resolve right after creation; in play mode the filling
		// happens after base.Create instead.
		m_behaviour.FillSubComponentsForResolve (this);
		return Task.FromResult(0);
	}

	//Create
	public override void Create() {
		base.Create();
		m_behaviour.FillSubComponents (this);
	}

	//Configure
	public override void Configure() {
		m_icc.p_name = GetSuperName();
		// Play mode reads parameters.Component, while no-play mode reads ComponentForResolve.
		m_icc.morphological_parameters = m_behaviour.parameters.Component.ClientComponent;
		m_icc.p_startInNPose = m_behaviour.startInNPose;

		m_icc.p_useInternalHands = m_behaviour.useInternalHands;
		m_icc.p_weightEnabled = m_behaviour.weightEnabled;
		m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
		if (m_behaviour.contactMaterial != null)
		{
			m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
		}
		else
		{
			// Without a contact material, an empty id is written, so the property is always
			// assigned.
			m_icc.p_skeleton_material = "";
		}
		m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
	}

	public void ConfigureInNoPlayMode() {
		m_icc.p_name = GetSuperName();
		m_icc.morphological_parameters = m_behaviour.parameters.ComponentForResolve.ClientComponent;
		m_icc.p_startInNPose = m_behaviour.startInNPose;

		m_icc.p_useInternalHands = m_behaviour.useInternalHands;
		m_icc.p_weightEnabled = m_behaviour.weightEnabled;
		m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
		if (m_behaviour.contactMaterial != null)
		{
			m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
		}
		else
		{
			m_icc.p_skeleton_material = "";
		}
		// The parent and its resolve component may each be null, and either one yields a null
		// skeleton_parent.
		m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
	}

	public System.Collections.Generic.List<xde.client.IClientComponent> GetSubComponents() {
		return m_icc.getSubComponents();
	}

	public System.Collections.Generic.List<string> GetSubEntities() {
		return m_icc.getSubComponentsEntities();
	}
	
	public string GetSuperName() {
		// Appending the instance id keeps the name distinct per behaviour; for example, id 4210
		// gives "UpperBody4210".
		return "UpperBody" + m_behaviour.GetInstanceID();
	}
}
}
