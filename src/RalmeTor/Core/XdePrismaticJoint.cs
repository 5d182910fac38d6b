using System;
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde_types.core;


namespace RalmeTor.Core
{

	/// <summary>
	/// A <a href="https://en.wikipedia.org/wiki/Prismatic_joint">prismatic joint</a> (or translational joint, or sliding joint)
	/// is a one-axis unilateral translation constraint in Cartesian coordinates.
	/// You can specify the sliding direction (or <b>anchor</b> in physical engines jargon) in the <see cref="axis"/> field.
	/// Note that the actual sliding direction may be relative to a body referential (in particular, if <see cref="configurationTransform"/> is attached to a body).
	/// </summary>
	[AddComponentMenu("XDE/Joints/Xde Prismatic Joint")]
	public class XdePrismaticJoint : XdeUnitJoint, IXdeStateLoader 
		, IXdeEditorBehaviour	// Object is resolvable
	{
		[Zenject.Inject]
		private RalmeTor.Core.Component.UCPrismaticJoint m_component = null;

		/// <summary>Joint axis is specified in this transform's space.</summary>
		[Tooltip("Joint axis is specified in this transform's space.")]
		public Transform configurationTransform = null;

		/// <summary>Joint center (gizmo only)</summary>
		[Tooltip("Joint center (gizmo only)")]
		public Vector3 center = new Vector3();

		/// <summary>Specifies joint axis unit vector, in the space of <see cref="configurationTransform"/>.</summary>
		public Vector3 axis = Vector3.right;

		/// <summary>Gets component scale (always 1).</summary>
		public override float Scale { get { return 1.0f; } }

		/// <summary>Inspector button to pick the joint axis.</summary>
		[InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
		public bool pickAxis;

		/// <summary>Joint position that corresponds to the current configuration.</summary>
		[Tooltip("Joint position that corresponds to the current configuration")]
		public double referencePosition = 0.0;

		/// <summary>Position at startup</summary>
		[Tooltip("Position at startup")]
		public double initialPosition;

		/// <summary>Initial velocity along joint axis.</summary>
		public double initialVelocity;

		/// <summary>Whether to limit the negative limit of joint position.</summary>
		[HideInInspector]
		public bool useMin = false;

		/// <summary>Whether to limit the positive limit of joint position.</summary>
		[HideInInspector]
		public bool useMax = false;

		/// <summary>Negative limit.</summary>
		[HideInInspector]
		public float minValue = -1.0f;

		/// <summary>Positive limit.</summary>
		[HideInInspector]
		public float maxValue = 1.0f;

		/// <summary>Whether to use viscous damping.</summary>
		[HideInInspector]
		public bool useDamping = false;

		/// <summary>The viscous damping coefficent.</summary>
		[HideInInspector]
		public float damping = 0;

		/// <summary>This variable is obsolete. Please use <see cref="XdePrismaticJoint.useDryFriction"/> instead.<para/></summary>
		[Obsolete("use useDryFriction", false)]
		[HideInInspector]
		public bool useFriction = false;

		/// <summary>This variable is obsolete. Please use <see cref="XdePrismaticJoint.dryFriction"/> instead.<para/></summary>
		[Obsolete("use dryFriction", false)]
		[HideInInspector]
		public float friction = 0;

		private bool welded;

		/// <summary>Whether to weld joint when the joint starts.</summary>
		public bool weldedAtStart = false;

		/// <summary>
		/// Runs after injection; welded starts from weldedAtStart whether or not the behaviour is
		/// registered.
		/// </summary>
		[Zenject.Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
				base.Register(m_component);
			}

			// Set the default start value
			welded = weldedAtStart;
		}

		/// <summary>Gets wrapped unity component of the corresponding client component.</summary>
		internal RalmeTor.Core.Component.UCPrismaticJoint Component
		{
			get
			{
				return m_component;
			}
		}


		/// <summary>
		/// Determine whether reduction is strictly required
		/// in order to fully represent the current configuration of the
		/// Xde Behaviour.
		/// </summary>
		/// <returns>Whether reduction is required or not.</returns>
		public override bool IsAlwaysReduced()
		{
			return false;
		}

		/// <summary>
		/// Determine whether the Xde Behaviour supports a reduced
		/// representation in addition to the (always) fully represented
		/// constraint.
		/// </summary>
		/// <returns>Whether the joint has reduced features or not.
		/// Such features are not strictly required
		/// to represent the constraint from the physical point of view.
		/// </returns>
		public override bool HasReducedFeatures()
		{
			// True if any optional feature such as limits, damping or friction is on, even though
			// IsAlwaysReduced is false.
			return useMin || useMax || useDamping || useFriction || useDryFriction;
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
        /// Return whether the joint is welded or not.
        /// If no client component is reachable, return <see cref="weldedAtStart"/>.
        /// </summary>
        public override bool Welded
		{
			get
			{
				// Reads weldedAtStart while no client component exists, so a weld requested before
				// startup is reported back.
				if (!HasComponent)
				{
					// If we can't access wrapped component, we use a "remember me" approach.
					return weldedAtStart;
				}

				return welded;
			}
		}

		/// <summary>
		/// The local flag is set before the remote call, so it is kept even if Weld or Unweld
		/// fails.
		/// </summary>
		public override async Task WeldAsync(bool value)
		{
			if (!HasComponent)
			{
				// Call to set state will fail if the simulation is paused & the component is not instantiated.
				// We remember the desired state and use it when hand-shaking with wrapped component.
				weldedAtStart = value;
			}
			else
            {
				// Keep the state locally.
				welded = value;

				if (value)
				{
					await m_component.Weld();
				}
				else
				{
					await m_component.Unweld();
				}
            }
		}

		public override async Task SetPositionAsync(double value)
		{
			if (m_component == null)
				return;
			await m_component.SetPosition(value);
		}

		public override async Task SetVelocityAsync(double value)
		{
			if (m_component == null)
				return;
			await m_component.SetVelocity(value);
		}		

		/// <summary>
		/// With no component, the value is stored for startup; with one, it is stored only when the
		/// remote call succeeds.
		/// </summary>
		public override async Task<bool> SetUseDampingAsync(bool enabled)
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

		public override async Task SetDampingAsync(double value)
		{
			if (!HasComponent)
			{
				damping = (float)value;
				return;
			}
			else
			{
				// A nonzero result is taken as failure and leaves the local damping unchanged.
				if (await m_component.ClientComponent.call_setDampingAsync(value) != 0) {
					return;
				}
			}

			damping = (float)value;
		}

		/// <summary>
		/// Unlike damping, the local value is always updated, whatever the remote call returns.
		/// </summary>
		public override async Task SetDryFrictionAsync(double value)
        {
			dryFriction = (float)value;
			if (HasComponent)
			{
				await m_component.ClientComponent.call_setDryFrictionLimitAsync(value);
			}
		}

		[Obsolete("Use XdeJointDryFrictionControl::SetFrictionLimit if you want to keep the legacy behaviour, or use SetDryFriction[Async] if you want to change the dryFriction of this joint.", true)]
		public override async Task SetDryFrictionLimitAsync(double value)
		{
			Debug.LogError("The method XdePrismaticJoint::SetDryFrictionLimitAsync is obsolete. Use XdeJointDryFrictionControl::SetFrictionLimit if you want to keep the legacy behaviour, or use SetDryFriction[Async] if you want to change the dryFriction of this joint.", this);
			await Task.FromResult(0);
		}

		public override async Task<bool> SetUseMinAsync(bool value)
		{
			bool ok = !HasComponent || await m_component.SetUseMin(value);
			// On failure the stored flag becomes the opposite of the request, not its earlier
			// value.
			useMin = ok ? value : !value;
			return ok;
		}

		public override async Task<bool> SetMinValueAsync(float value)
		{
			bool ok = !HasComponent || await m_component.SetMinValue(value);
			// The limit is kept only if the component accepted it, or if there is no component
			// yet.
			if (ok) minValue = value;
			return ok;
		}

		public override async Task<bool> SetUseMaxAsync(bool value)
		{
			bool ok = !HasComponent || await m_component.SetUseMax(value);
			useMax = ok ? value : !value;
			return ok;
		}

		public override async Task<bool> SetMaxValueAsync(float value)
		{
			bool ok = !HasComponent || await m_component.SetMaxValue(value);			
			if (ok) maxValue = value;
			return ok;
		}

		/// <summary>
		/// A client component is reachable.
		/// </summary>
		bool HasComponent
		{
			// Needs both the Unity wrapper and its client component; the wrapper can exist before
			// the client does.
			get
            {
				return (Component != null && Component.ClientComponent != null);
            }
		}

		[HideInInspector]
		[Tooltip("upper limit error tolerance in distance/angle units")]
		public float specificMaxTolerance = 0.0001f;

		[HideInInspector]
		[Tooltip("lower limit error tolerance in distance/angle units")]
		public float specificMinTolerance = 0.0001f;

		[HideInInspector]
		[Tooltip("weld error tolerance in distance/angle units")]
		public float specificWeldTolerance = 0.0001f;

		[HideInInspector]
		[Tooltip("friction error tolerance in velocity units")]
		public float specificFrictionTolerance = 0.01f;

		[HideInInspector]
		[Tooltip("use a different upper limit tolerance than scene default")]
		public bool useSpecificMaxTolerance = false;

		[HideInInspector]
		[Tooltip("use a different lower limit tolerance than scene default")]
		public bool useSpecificMinTolerance = false;

		[HideInInspector]
		[Tooltip("use a different weld tolerance than scene default")]
		public bool useSpecificWeldTolerance = false;

		[HideInInspector]
		[Tooltip("use a different friction tolerance than scene default")]
		public bool useSpecificFrictionTolerance = false;


		/// <summary>Gets wrapped unity component of the corresponding client component.</summary>
		internal RalmeTor.Core.Component.UCPrismaticJoint ComponentForResolve
		{
			get
			{
				return m_component_for_resolve;
			}
		}


		private RalmeTor.Core.Component.UCPrismaticJoint m_component_for_resolve = null;

		/// <summary>
		/// Throws NullReferenceException if GetComponentForResolve has not been called first.
		/// </summary>
		public override xde.client.IClientComponent GetClientComponentForResolve()
        {
			return m_component_for_resolve.ClientComponent;
        }

		/// <summary>
		/// Builds a new wrapper on every call, replacing the previous one; it is separate from the
		/// injected m_component.
		/// </summary>
		public RalmeTor.Core.Component.IUnityEditorComponent GetComponentForResolve()
		{
			m_component_for_resolve = new RalmeTor.Core.Component.UCPrismaticJoint();
			m_component_for_resolve.RegisterBehaviour(this);
			return m_component_for_resolve;
		}

		#region STATE LOADING

		/// <inheritdoc/>
		/// <remarks>
		/// State must be of type <see cref="xde_types.core.unit_joint_state"/>
		/// </remarks>
		public bool ApplyState(object o, bool apply_velocity)
		{
			// The type must match exactly; subclasses or boxed lookalikes are rejected.
			if (o.GetType() == typeof(xde_types.core.unit_joint_state))
			{
				xde_types.core.unit_joint_state state = (xde_types.core.unit_joint_state)o;
				// Writes startup fields only, so the state takes effect the next time the joint is
				// initialized.
				weldedAtStart = state.welded;
				referencePosition = state.position;

				if (apply_velocity)
				{
					initialVelocity = state.velocity;
				}
				else
				{
					// if state is loaded from file, we can't restore the initial
					// velocity: reset it to 0
					initialVelocity = 0;
				}

				initialPosition = state.position;

				return true;
			}

			return false;
		}

		/// <inheritdoc/>
		/// <remarks>
		/// State must be of type <see cref="xde_types.core.unit_joint_state"/>
		/// </remarks>
		public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
		{
			// Returns the read offset so the caller can continue with the next serialized state in
			// the same buffer.
			xde_types.core.unit_joint_state s = new xde_types.core.unit_joint_state();
			int i = xde_types.core.xde_unit_joint_state.deserialize(src, ref s, offset);
			ApplyState(s, apply_velocity);
			return i;
		}

		#endregion STATE LOADING
	}
}
