/*
 * Unity behaviour for a hinge joint backed by an injected UCHingeJoint, with angles in degrees and
 * Scale giving the radian factor. The start configuration lives in serialized fields: limits,
 * damping, weld flag and tolerance overrides. The Set and Weld methods either only edit those
 * fields while no client component is live, or forward to the component and update the fields
 * according to its answer. A separate component from GetComponentForResolve serves the editor's
 * resolve step. ApplyState turns a saved unit_joint_state in radians back into the degree start
 * fields.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;
using UnityGinger;
using Zenject;
using xde_types.core;
using RalmeTor.Core.Component;
using xde.client;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Hinge Joint")]
    public class XdeHingeJoint : XdeUnitJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        /// <summary>
        /// Injected by Zenject; may be null, which HasComponent and the position and velocity
        /// setters check.
        /// </summary>
        [Inject]
        UCHingeJoint m_component;
        internal UCHingeJoint Component { get { return m_component; } }

        [Tooltip("Hinge center and axis are specified in this transform's space.")]
        public Transform configurationTransform; // anonymous transform

        public Vector3 center; // No default value: user must initialize

        public Vector3 axis = Vector3.right;

        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis;

        public double referenceAngle;
        public double initialAngle;
        [Tooltip("[degree/s]")]
        public double initialVelocity;

		/// <summary>
		/// Reports false, so the joint is never treated as reduced unconditionally.
		/// </summary>
		public override bool IsAlwaysReduced() {
			return false;
		}

		/// <summary>
		/// True as soon as any limit, damping or friction option is on. For example, useMax alone
		/// is enough.
		/// </summary>
		public override bool HasReducedFeatures() {
			return useMin || useMax || useDamping || useFriction || useDryFriction;
		}

		/// <summary>
		/// Reads the resolve component, which stays null until GetComponentForResolve has run.
		/// </summary>
		public override IClientComponent GetClientComponentForResolve()  {
            return m_component_for_resolve.ClientComponent;
        }

        #region UnityInspector
        [HideInInspector]
        public bool useMin; // serializer auxiliary
        [HideInInspector]
        public bool useMax; // serializer auxiliary
        [HideInInspector]
        public float minValue = -180f;
        [HideInInspector]
        public float maxValue = 180f;
        [HideInInspector]
        public bool useDamping;
        [HideInInspector]
        public float damping;
        [HideInInspector][System.Obsolete("use useDryFriction", false)]
        public bool useFriction;
        [HideInInspector][System.Obsolete("use dryFriction", false)]
        public float friction;

        /// <summary>
        /// Copied into welded by Register. Welded reports it, and WeldAsync edits it, while there
        /// is no client component.
        /// </summary>
        public bool weldedAtStart = false;

        [HideInInspector]
        [Tooltip("use a different upper limit tolerance than scene default")]
        public bool useSpecificMaxTolerance = false;

        [HideInInspector]
        [Tooltip("upper limit error tolerance in distance/angle units")]
        public float specificMaxTolerance = 0.0001f;

        [HideInInspector]
        [Tooltip("use a different lower limit tolerance than scene default")]
        public bool useSpecificMinTolerance = false;

        [HideInInspector]
        [Tooltip("lower limit error tolerance in distance/angle units")]
        public float specificMinTolerance = 0.0001f;

        [HideInInspector]
        [Tooltip("use a different weld tolerance than scene default")]
        public bool useSpecificWeldTolerance = false;

        [HideInInspector]
        [Tooltip("weld error tolerance in distance/angle units")]
        public float specificWeldTolerance = 0.0001f;

        [HideInInspector]
        [Tooltip("use a different friction tolerance than scene default")]
        public bool useSpecificFrictionTolerance = false;

        [HideInInspector]
        [Tooltip("friction error tolerance in velocity units")]
        public float specificFrictionTolerance = 0.01f;
        #endregion

        #region State
        /// <summary>
        /// Runtime weld state, used by Welded once a client component exists.
        /// </summary>
        private bool welded;
        #endregion

        /// <summary>
        /// Example: 45 degrees times Deg2Rad is about 0.785 radians.
        /// </summary>
        public override float Scale // Degree to Radian conversion
        {
            get { return Mathf.Deg2Rad; }
        }

        #region Unity
        [Inject]
        void Register() {

            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                base.Register(m_component);
            }

            // Copied whether or not registration happened, so Welded starts from the serialized
            // value.
            welded = weldedAtStart;
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; the hinge is then
        /// configured in this object's own space.
        /// </summary>
        void Reset() {
            base.Reset();
            configurationTransform = gameObject.transform;
        }

        /// <summary>
        /// Only defers to the base class's OnDisable handling.
        /// </summary>
        void OnDisable() {
            base.OnDisable();
        }
        #endregion

        #region Joint Control
        public override bool Welded
        {
            get
            {
                if (!HasComponent)
                    return weldedAtStart;
                return welded;
            }
        }

        public override async Task WeldAsync(bool value)
        {
            if(!HasComponent)
                weldedAtStart = value;
            else
            {
                // welded is set before the component call and is kept whatever Weld or Unweld
                // does.
                welded = value;
                if (value)
                    await m_component.Weld();
                else
                    await m_component.Unweld();
            }
        }

        /// <summary>
        /// Without an injected component the call does nothing; the value is forwarded unchanged.
        /// </summary>
        public override async Task SetPositionAsync(double value) {

            if(m_component == null)
                return;

            await m_component.SetPosition(value);
        }

        public override async Task SetVelocityAsync(double value) {

            if(m_component == null)
                return;

            await m_component.SetVelocity(value);
        }

        /// <summary>
        /// Offline, the flag is stored and true is returned. Online, it is stored only when the
        /// remote call returns true; otherwise the result is false and the flag is unchanged.
        /// </summary>
        public override async Task<bool> SetUseDampingAsync(bool enabled) {

            if(!HasComponent) {
                useDamping = enabled;
            }
            else if(await m_component.ClientComponent.call_setUseDampingAsync(enabled)) {
                useDamping = enabled;
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// A remote result of 0 counts as success; any other result keeps the old damping. The
        /// value is narrowed to float.
        /// </summary>
        public override async Task SetDampingAsync(double value) {

            if(!HasComponent) {
                damping = (float) value;
            }
            else if(await (m_component.ClientComponent).call_setDampingAsync(value) == 0) {
                damping = (float) value;
            }
        }

        public override async Task SetDryFrictionAsync(double value)
        {
            // Stored locally first, regardless of the remote call, whose result is ignored.
            dryFriction = (float)value;
            if(HasComponent)
                await m_component.ClientComponent.call_setDryFrictionLimitAsync(value);
        }

        /// <summary>
        /// Obsolete with error set to true, so compiled calls are rejected; the body only logs an
        /// error.
        /// </summary>
        [System.Obsolete("Use XdeJointDryFrictionControl::SetFrictionLimit if you want to keep the legacy behaviour, or use SetDryFriction[Async] if you want to change the dryFriction of this joint.", true)]
        public override async Task SetDryFrictionLimitAsync(double value)
        {
            Debug.LogError("The method XdeHelicalJoint::SetDryFrictionLimitAsync is obsolete. Use XdeJointDryFrictionControl::SetFrictionLimit if you want to keep the legacy behaviour, or use SetDryFriction[Async] if you want to change the dryFriction of this joint.", this);
            await Task.FromResult(0);
        }

        /// <summary>
        /// A refused remote call stores the opposite of the request: SetUseMinAsync(false) failing
        /// leaves useMin true. Offline, the request is stored and true is returned.
        /// </summary>
        public override async Task<bool> SetUseMinAsync(bool value) {

            bool b = !HasComponent;
            if(!b) b = await m_component.SetUseMin(value);
            useMin = b? value : !value;
            return b;
        }

        public override async Task<bool> SetMinValueAsync(float value) {

            bool b = !HasComponent;
            if(!b) b = await m_component.SetMinValue(value);
            if(b) minValue = value;
            return b;
        }

        public override async Task<bool> SetUseMaxAsync(bool value) {

            bool b = !HasComponent;
            if(!b) b = await m_component.SetUseMax(value);
            useMax = b? value : !value;
            return b;
        }

        /// <summary>
        /// maxValue changes only offline or when the component accepts the new limit.
        /// </summary>
        public override async Task<bool> SetMaxValueAsync(float value) {

            bool b = !HasComponent;
            if(!b) b = await m_component.SetMaxValue(value);
            if(b) maxValue = value;
            return b;
        }

        /// <summary>
        /// True only when both the injected component and its client component exist.
        /// </summary>
        private bool HasComponent { get { return Component != null && Component.ClientComponent != null; } }
        #endregion

        internal UCHingeJoint ComponentForResolve { get { return m_component_for_resolve; } }

        #region ClientComponentLoader
        // Component Loader (track editor's modifications :one time job)
        private UCHingeJoint m_component_for_resolve;
        /// <summary>
        /// Each call builds and registers a new resolve component, replacing any earlier one.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve() {
            m_component_for_resolve = new UCHingeJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// Only an object of exactly type unit_joint_state is applied; otherwise the result is
        /// false. Example: a position of π/2 rad gives 90 degrees for both angles, and a velocity
        /// of 1 rad/s gives about 57.3 degrees/s unless apply_velocity is false.
        /// </summary>
        public bool ApplyState(object o, bool apply_velocity) {
            if(o.GetType() == typeof(unit_joint_state)) {
                var st = (unit_joint_state)o;

                this.weldedAtStart = st.welded;

                referenceAngle = Mathf.Rad2Deg * st.position;
                this.initialAngle = Mathf.Rad2Deg * st.position;
				if(apply_velocity)
                    this.initialVelocity = Mathf.Rad2Deg * st.velocity;
				else
					this.initialVelocity = 0;

                return true;
            }
            else return false;
        }

        /// <summary>
        /// Returns the count reported by the deserializer, read from offset; ApplyState's result is
        /// not checked.
        /// </summary>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
            unit_joint_state state = new unit_joint_state();
            int count = xde_unit_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return count;
        }
        #endregion
    }
} // namespace RalmeTor.Core
