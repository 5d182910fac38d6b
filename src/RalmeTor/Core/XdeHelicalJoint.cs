/*
 * Unity behaviour for a helical joint, whose rotation is tied to linear travel by lead, backed by
 * an injected UCHelicalJoint. Angles in the inspector fields are degrees, and Scale supplies the
 * degree-to-radian factor. Each Set and Weld method works in two modes. With no live client
 * component, it only edits the serialized fields, which serve as the start configuration. With
 * one, it forwards to the component and updates the fields according to the result. A separate
 * component built by GetComponentForResolve serves the editor's resolve step, and ApplyState
 * writes a saved unit_joint_state back into the start fields in degrees.
 */
using System.Threading.Tasks;

using UnityEngine;
using UnityGinger;
using Zenject;
using xde_types.core;
using RalmeTor.Core.Component;
using xde.client;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Helical Joint")]
    public class XdeHelicalJoint : XdeUnitJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        /// <summary>
        /// Injected by Zenject; may be null, which HasComponent and the position and velocity
        /// setters check.
        /// </summary>
        [Inject]
        UCHelicalJoint m_component;
        internal UCHelicalJoint Component { get { return m_component; } }

        [Tooltip("Helical center and axis are specified in this transform's space.")]
        public Transform configurationTransform;

        public Vector3 center;

        public Vector3 axis = Vector3.right;

        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis;

        [Tooltip("[degree]")]
        public double referenceAngle;
        [Tooltip("[degree]")]
        public double initialAngle;
        [Tooltip("[degree/s]")]
        public double initialVelocity;
        [Tooltip("[mm/round] linear travel for a 360° rotation")]
        public double lead;

        /// <summary>
        /// Reads the resolve component, which stays null until GetComponentForResolve has run.
        /// </summary>
        public override xde.client.IClientComponent GetClientComponentForResolve() {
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
        /// Example: 90 degrees times Deg2Rad is about 1.5708 radians.
        /// </summary>
        public override float Scale { // Degree to Radian conversion
            get { return Mathf.Deg2Rad; }
        }

        #region Unity
        [Inject]
        void Register() {
            if (EnabledInHierarchy(this)) {
                m_component.RegisterBehaviour(this);
                base.Register(m_component);
            }
            // Copied whether or not registration happened, so Welded has a consistent start value.
            welded = weldedAtStart;
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. Pointing
        /// configurationTransform at this object makes center and axis default to its local space.
        /// </summary>
        void Reset() {
            base.Reset();
            configurationTransform = gameObject.transform;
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
                // welded is updated before the component call and is kept even if Weld or Unweld
                // does not succeed.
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
        /// remote call returns true; otherwise the method returns false and leaves the flag as it
        /// was.
        /// </summary>
        public override async Task<bool> SetUseDampingAsync(bool enabled) {

            if(!HasComponent) {
                this.useDamping = enabled;
            }
            else if(await m_component.ClientComponent.call_setUseDampingAsync(enabled)) {
                this.useDamping = enabled;
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// A remote result of 0 counts as success; any other result leaves damping unchanged. The
        /// value is narrowed to float for storage.
        /// </summary>
        public override async Task SetDampingAsync(double value) {

            if(!HasComponent) {
                this.damping = (float) value;
            }
            else if(await (m_component.ClientComponent).call_setDampingAsync(value) == 0) {
                this.damping = (float) value;
            }
        }

        public override async Task SetDryFrictionAsync(double value)
        {
            // The local value is stored before, and regardless of, the remote call, whose result
            // is ignored.
            this.dryFriction = (float)value;
            if(HasComponent)
                await m_component.ClientComponent.call_setDryFrictionLimitAsync(value);
        }

        /// <summary>
        /// Marked obsolete with error set to true, so compiled calls to it are rejected; the body
        /// only logs.
        /// </summary>
        [System.Obsolete("Use XdeJointDryFrictionControl::SetFrictionLimit if you want to keep the legacy behaviour, or use SetDryFriction[Async] if you want to change the dryFriction of this joint.", true)]
        public override async Task SetDryFrictionLimitAsync(double value)
        {
            Debug.LogError("The method XdeHelicalJoint::SetDryFrictionLimitAsync is obsolete." +
                            "Use XdeJointDryFrictionControl::SetFrictionLimit if you want to keep the legacy behaviour, or use SetDryFriction[Async] if you want to change the dryFriction of this joint.", this);
            // Awaits an already completed task so the async method contains an await.
            await Task.FromResult(0);
        }

        /// <summary>
        /// Offline, b is true and the flag takes the requested value. Online, a refused call stores
        /// the opposite: SetUseMinAsync(true) failing leaves useMin false.
        /// </summary>
        public override async Task<bool> SetUseMinAsync(bool value) {

            bool b = !HasComponent;
            if(!b) b = await m_component.SetUseMin(value);
            useMin = b? value : !value;
            return b;
        }

        /// <summary>
        /// minValue changes only offline or when the component accepts the new limit.
        /// </summary>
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

        internal UCHelicalJoint ComponentForResolve { get { return m_component_for_resolve; } }

        #region ClientComponentLoader
        // Component Loader (track editor's modifications :one time job)
        private UCHelicalJoint m_component_for_resolve;
        /// <summary>
        /// Each call builds a new component that replaces the previous one, and registers this
        /// behaviour with it.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve() {
            m_component_for_resolve = new UCHelicalJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// Only an object of exactly type unit_joint_state is applied; anything else returns false.
        /// Example: a position of π rad sets both referenceAngle and initialAngle to 180 degrees.
        /// Velocity is converted the same way, or zeroed when apply_velocity is false.
        /// </summary>
        public bool ApplyState(object o, bool apply_velocity) {
            if(o.GetType() == typeof(unit_joint_state)) {
                var st = (unit_joint_state)o;

                this.weldedAtStart = st.welded;

                this.referenceAngle = st.position * Mathf.Rad2Deg;

                if(apply_velocity)
                    this.initialVelocity = st.velocity * Mathf.Rad2Deg;
                else
                    this.initialVelocity = 0;
                this.initialAngle = st.position * Mathf.Rad2Deg;

                return true;
            }
            else return false;
        }
        /// <summary>
        /// Deserializes from offset and returns the count reported by the deserializer. The bool
        /// returned by ApplyState is discarded.
        /// </summary>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
            unit_joint_state state = new unit_joint_state();
            int count = xde_unit_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return count;
        }
        #endregion
    }
}
