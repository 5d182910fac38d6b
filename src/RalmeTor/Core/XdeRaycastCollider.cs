using UnityEngine;
using xde.collision;
using xde.core;
using xde_units;

namespace RalmeTor.Core
{
	/// <summary>
	/// A Raycast Collider is a generic raycastable geometry behaviour.
	/// Each instance should be attached to its own RigidBody.
	/// </summary>
	[RequireComponent(typeof(XdeMeshCollider))]
	[AddComponentMenu("XDE/Core/Xde Raycast Collider")]
	public class XdeRaycastCollider : XdeBehaviour
	{

		[Zenject.Inject]
		private RalmeTor.Core.Component.UCRaycastCollider m_component = null;

		/// <summary>Gets wrapped unity component of the corresponding client component.</summary>
		internal RalmeTor.Core.Component.UCRaycastCollider Component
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

		public XdeRigidBody rigidBody = null;

		public XdeRaycastScene raycastScene = null;

		/// <summary>
		/// Registration happens only when the behaviour is enabled in the hierarchy; an inactive
		/// collider gets no component.
		/// </summary>
		[Zenject.Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
		}

		/// <summary>
		/// Fills only the references that are empty and keeps ones set by hand; the first scene
		/// found is used, or null when none exists.
		/// </summary>
		public void Reset()
		{
			if(rigidBody == null)
            {
				rigidBody = GetComponent<XdeRigidBody>();
            }

			if (raycastScene == null)
            {
				raycastScene = FindAnyObjectByType<XdeRaycastScene>();
            }
		}
	}
}
