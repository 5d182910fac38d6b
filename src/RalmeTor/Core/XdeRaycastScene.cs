using UnityEngine;
using xde.collision;
using xde.core;
using xde_units;

namespace RalmeTor.Core
{
	/// <summary>
	/// A Raycast Scene is a container for Raycast Collider objects
	/// </summary>
	[AddComponentMenu("XDE/Core/Xde Raycast Scene")]
	public class XdeRaycastScene : XdeBehaviour
	{

		[Zenject.Inject]
		private RalmeTor.Core.Component.UCRaycastScene m_component = null;

		/// <summary>Gets wrapped unity component of the corresponding client component.</summary>
		internal RalmeTor.Core.Component.UCRaycastScene Component
		{
			get
			{
				return m_component;
			}
		}
		

		public override RalmeTor.Core.Component.IUnityComponent UnityComponent
		{
			get
			{
				return m_component;
			}
		}

		/// <summary>
		/// Called by Zenject after injection; a disabled scene is never registered with its
		/// component.
		/// </summary>
		[Zenject.Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
		}

		public void Reset()
		{
		}
	}
}
