using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using xde;

namespace RalmeTor.Core
{
	/// <summary>
	/// A rectangular joint is a two-axis translation constraint.
	/// Positions and velocities of the joint are given as 2D vectors.
	/// </summary>
	[AddComponentMenu("XDE/Joints/Xde Rectangular Joint")]
	public class XdeRectangularJoint : XdeJoint, IXdeStateLoader
		, IXdeEditorBehaviour	// Object is resolvable
	{
		[Zenject.Inject]
		private RalmeTor.Core.Component.UCRectangularJoint m_component = null;

		/// <summary>Joint axis is specified in this transform's space.</summary>
		public UnityEngine.Transform configurationTransform = null;


		/// <summary>Joint position that corresponds to the current configuration.</summary>
		public Vector2 referencePosition = Vector2.zero;

		/// <summary>Position at startup</summary>
		public Vector2 initialPosition = Vector2.zero;

		/// <summary>Initial velocity along joint axis.</summary>
		public Vector2 initialVelocity = Vector2.zero;

		/// <summary>Whether to use viscous damping.</summary>
		[HideInInspector]
		public bool useDamping = false;

		/// <summary>The viscous damping coefficent.</summary>
		[HideInInspector]
		public Vector2 linearDamping = new Vector2(0, 0);

		/// <summary>This variable is obsolete. Please use <see cref="linearDamping"/> instead.<para/></summary>
		[FormerlySerializedAs("linearDamping")]
		[System.Obsolete("Use linearDamping instead")]
		[HideInInspector]
		public float oldLinearDamping = 0;

		/// <summary>Whether to use dry friction.</summary>
		[HideInInspector]
		public bool useDryFriction = false;

		/// <summary>The dry friction coefficien</summary>
		[HideInInspector]
		public Vector2 linearFriction = new Vector2(0, 0);

		[Zenject.Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
				base.Register(m_component);
			}
		}

		/// <summary>Gets wrapped unity component of the corresponding client component.</summary>
		internal RalmeTor.Core.Component.UCRectangularJoint Component
		{
			get
			{
				return m_component;
			}
		}

        #region UNITY MESSAGES
		void Reset()
		{
			base.Reset();

			// By default, the joint is configured in the space of its own transform.
			configurationTransform = gameObject.transform;
		}
        #endregion UNITY MESSAGES

		/// <summary>
		/// Get joint postion. Position is in meters.
		/// </summary>
		/// <remarks>Returns zero if no client component is reachable.</remarks>
		public async Task<Vector2> GetPositionAsync()
		{
			// Returns zero rather than waiting when no client component exists yet.
			return m_component != null && m_component.ClientComponent != null ? await m_component.GetPosition() : Vector2.zero;
		}

		/// <summary>
		/// Set a new joint position. Position is expressed in meters for positional joints, and in radians for angular joints.
		/// <para>Except during configuring phase, this methods will do nothing.</para>
		/// </summary>
		/// <param name="value">The new joint position.</param>
		public async Task SetPositionAsync(Vector2 value)
		{
			if (m_component == null)
				return;
			await m_component.SetPosition(value);
		}

		/// <summary>
		/// Set joint velocity along the joint axis. Velocity is expressed in m/s for positional joints, and in rad/s for angular joints.
		/// </summary>
		/// <remarks>
		/// It's preferred to call this method during the configuring phase. 
		/// While in this phase, you can set the velocity with values expressed in SI units 
		/// (m/s for linear velocity or rad/s angular velocity).
		/// During the run phase, these calls are likely to be ignored.
		/// </remarks>
		/// <param name="value">The joint velocity.</param>
		public async Task SetVelocityAsync(Vector2 value)
		{
			if (m_component == null)
				return;
			await m_component.SetVelocity(value);
		}

		public async Task<bool> SetUseDampingAsync(bool enabled)
		{
			if (!HasComponent)
			{
				useDamping = enabled;
			}
			else
			{
				// Set state to wrapped object. If this one fail, do not keep this
				// new state.
				if (!await m_component.ClientComponent.call_setUseDampingAsync(enabled))
				{
					return false;
				}

				useDamping = enabled;
			}
			return true;
		}

		/// <summary>
		/// The local value is stored when there is no component, or when the component returns 0;
		/// any other result keeps the old value.
		/// </summary>
		public async Task SetDampingAsync(Vector2 linDamping)
		{
			if (HasComponent)
			{
				if (await m_component.SetDampingAsync(linDamping) != 0)
				{
					return;
				}
			}

			linearDamping = linDamping;
		}

		public async Task SetDryFrictionAsync(Vector2 linFriction)
		{
			if (HasComponent)
			{
				if (await m_component.SetDryFrictionAsync(linFriction) != 0)
				{
					return;
				}
			}

			linearFriction = linFriction;
		}

		/// <summary>
		/// A client component is reachable.
		/// </summary>
		bool HasComponent
		{
			get
			{
				return (Component != null && Component.ClientComponent != null);
			}
		}



		/// <summary>Gets wrapped unity component of the corresponding client component.</summary>
		internal RalmeTor.Core.Component.UCRectangularJoint ComponentForResolve
		{
			get
			{
				return m_component_for_resolve;
			}
		}

		private RalmeTor.Core.Component.UCRectangularJoint m_component_for_resolve = null;

		public override xde.client.IClientComponent GetClientComponentForResolve()
		{
			return m_component_for_resolve.ClientComponent;
		}

		public RalmeTor.Core.Component.IUnityEditorComponent GetComponentForResolve()
		{
			m_component_for_resolve = new RalmeTor.Core.Component.UCRectangularJoint();
			m_component_for_resolve.RegisterBehaviour(this);
			return m_component_for_resolve;
		}

		#region STATE LOADING

		/// <inheritdoc/>
		/// <remarks>
		/// State must be of type <see cref="xde_types.core.generic_joint_state"/>
		/// </remarks>
		public bool ApplyState(object o, bool apply_velocity)
		{
			if (o.GetType() == typeof(xde_types.core.generic_joint_state))
			{
				xde_types.core.generic_joint_state state = (xde_types.core.generic_joint_state)o;
				// Narrowed from double to float; the reference position is set to the same loaded
				// value.
				initialPosition =
					new UnityEngine.Vector2((float)state.t_position.x,
							(float)state.t_position.y); ;
				referencePosition = initialPosition;

				if (apply_velocity)
				{
					initialVelocity =
						new UnityEngine.Vector2((float)state.t_velocity.x,
							(float)state.t_velocity.y);
				}
				else
				{
					// if state is loaded from file, we can't restore the initial
					// velocity: reset it to 0
					initialVelocity = UnityEngine.Vector2.zero;
				}

				return true;
			}

			return false;
		}

		/// <inheritdoc/>
		/// <remarks>
		/// State must be of type <see cref="xde_types.core.generic_joint_state"/>
		/// </remarks>
		public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
		{
			// Starts from the type's default value so fields the deserializer does not write still
			// hold defined values.
			xde_types.core.generic_joint_state s =
				xde_types.core.xde_generic_joint_state.default_value();
			int i = xde_types.core.xde_generic_joint_state.deserialize(src, ref s, offset);
			ApplyState(s, apply_velocity);
			return i;
		}

		#endregion STATE LOADING
	}
}
