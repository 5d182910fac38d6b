using System;
using System.Threading.Tasks;
using RalmeTor.Core.Component;


namespace RalmeTor.Human.Component {
	using xde.unity.math;
/// <summary>
/// Binds an ART-calibrated human skeleton (its .hm file and body mass) to its client component. The same client object serves as both the
/// skeleton and the humanoid view, so both properties return it.
/// </summary>
internal class UCArtHumanSkeleton : UnityComponent<xde.client.human.ARTHumanSkeleton, XdeArtHumanSkeleton>, IUnitySuperComponent {
	public xde.client.core.Skeleton skeleton_component {
		get { return m_icc; }
	}
	public xde.client.core.Humanoid humanoid_component {
		get { return m_icc; }
	}

	//CreateInNoPlayModeAsync
	public Task CreateInNoPlayModeAsync(xde.client.XdeClient client) {
		m_icc = (xde.client.human.ARTHumanSkeleton) client.CreateComponent(xde.client.human.ARTHumanSkeleton.Type);
		m_behaviour.FillSubComponentsForResolve(this);
		return Task.FromResult(0);
	}

	//Create
	public override void Create() {
		base.Create();
		// Sub-components are filled only after base creation, since they hang off the client
		// component it sets up.
		m_behaviour.FillSubComponents(this);
	}

	//Configure
	public override void Configure() {
		m_icc.p_name = GetSuperName();
		m_icc.p_arthuman_file = m_behaviour.hmFile;
		m_icc.p_body_mass = m_behaviour.bodyMass;
		m_icc.p_useInternalHands = m_behaviour.useInternalHands;
		ConfigureSkeleton();
		m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
	}

	/// <summary>
	/// Edit-mode counterpart of Configure: it reads the resolve-time components, which may be
	/// absent.
	/// </summary>
	public void ConfigureInNoPlayMode() {
		m_icc.p_name = GetSuperName();
		m_icc.p_arthuman_file = m_behaviour.hmFile;
		m_icc.p_body_mass = m_behaviour.bodyMass;
		m_icc.p_useInternalHands = m_behaviour.useInternalHands;
		ConfigureSkeleton();
		m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
	}

	private void ConfigureSkeleton() {
		m_icc.p_weightEnabled = m_behaviour.weightEnabled;
		m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
		// With no contact material, an empty id is sent rather than leaving an earlier value in
		// place.
		m_icc.p_skeleton_material = m_behaviour.contactMaterial != null ? m_behaviour.contactMaterial.Id : "";
	}

	public System.Collections.Generic.List<xde.client.IClientComponent> GetSubComponents() {
		return m_icc.getSubComponents();
	}

	public System.Collections.Generic.List<string> GetSubEntities() {
		return m_icc.getSubComponentsEntities();
	}

	public string GetSuperName() {
		// The instance id keeps names unique when several of them share a scene.
		return "ArtHumanSkeleton" + m_behaviour.GetInstanceID();
	}
}
}
