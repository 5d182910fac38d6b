/*
 * Mirrors a PD coupling between two XDE rigid bodies on the injected UCInternalPDCoupling
 * component. The inspector fields hold the two attachment offsets and the stiffness and damping
 * gains. Each setter first stores its value on the behaviour and then awaits the matching
 * component call. The async void wrappers start the Task version without returning it to the
 * caller. Saved state is a single boolean that sets enableOnStart.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using RalmeTor.Core.Component;
using UnityEngine.Serialization;
using xde.unity.math;
using xde;
using xde_types;

namespace RalmeTor.Core
{
    /// <summary>
    /// A general internal PD coupling between 2 bodies.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Internal PD Coupling")]
    public class XdeInternalPDcoupling : XdeBehaviour, IXdeStateLoader
    {
        #region INTERNALS

#pragma warning disable 0108
        [Zenject.Inject]
        UCInternalPDCoupling m_component;
#pragma warning restore 0108

        // When the simulation is playing, we must subscribe to callbacks
        [Zenject.Inject]
        void Register()
        {
            // Bind the identifier of the internal object instance to its client component if relevant
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);

            // couplingEnabled starts from enableOnStart and afterwards changes only through
            // EnableCouplingAsync; it records the last requested value and is never read back from
            // the component.
            couplingEnabled = enableOnStart;
        }

        // Accessor for internal server component
        internal UCInternalPDCoupling Component
        {
            get { return m_component; }
        }

        // Accessor for the generic component view
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        // Automatically add missing components
        void Reset()
        {
            // Only body 1 is filled in, and only when empty, using the XdeRigidBody on this
            // GameObject; body 2 is left for the user to assign.
            if (targetRigidBody1 == null)
            {
                targetRigidBody1 = GetComponent<XdeRigidBody>();
            }
        }

        #endregion

        #region INSPECTOR
        /// <summary>
        /// Data serialized under the name "offset" still loads into H_1c_1 through
        /// FormerlySerializedAs.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("offset")]
        [Tooltip("position of spring end relative to body1")]
        public Displacement H_1c_1 = Displacement.identity;

        [Tooltip("position of spring end relative to body2")]
        public Displacement H_2c_2 = Displacement.identity;

        public XdeRigidBody targetRigidBody1;
        public XdeRigidBody targetRigidBody2;

        [Tooltip("Rotation stiffness")]
        public double kr;

        [Tooltip("Translation stiffness")]
        public double kt;

        [Tooltip("Rotation damping")]
        public double br;

        [Tooltip("Translation damping")]
        public double bt;

        [HideInInspector]
        [SerializeField]
        public bool enableOnStart = true;

        #endregion

        #region PUBLIC PROPERTIES

        // Internal status of coupling control
        private bool couplingEnabled;

        // Returns true if the PD actuator is on
        public bool CouplingEnabled { get { return couplingEnabled; } }

        #endregion

        #region PUBLIC METHODS

        public async void EnableCoupling(bool value) { await EnableCouplingAsync(value); }

        public async Task EnableCouplingAsync(bool value)
        {
            // The flag changes before the await, so CouplingEnabled already reports the new value
            // while the component call is pending, and keeps it even if that call throws.
            couplingEnabled = value;

            if (value)
                await m_component.EnableCoupling();
            else
                await m_component.DisableCoupling();
        }

        public async void SetOffsets(Displacement offset1, Displacement offset2)
        {
            // The awaits run in sequence: the body 2 offset is sent only after the body 1 call
            // completes, and an exception in the first call skips the second.
            await SetOffsetBody1Async(offset1);
            await SetOffsetBody2Async(offset2);
        }

        public async void SetOffsetBody1(Displacement offset) { await SetOffsetBody1Async(offset); }

        public async Task SetOffsetBody1Async(Displacement offset)
        {
            H_1c_1 = offset;
            // The field keeps the offset exactly as passed; only the copy sent to the component
            // goes through Displacementd.CastAndNormalize.
            await m_component.SetOffset1(Displacementd.CastAndNormalize(H_1c_1));
        }

        public async void SetOffsetBody2(Displacement offset) { await SetOffsetBody2Async(offset); }

        public async Task SetOffsetBody2Async(Displacement offset)
        {
            H_2c_2 = offset;
            await m_component.SetOffset2(Displacementd.CastAndNormalize(H_2c_2));
        }

        public async void SetGains(double kt, double kr, double bt, double br) { await SetGainsAsync(kt, kr, bt, br); }

        /// <summary>
        /// The parameter order is kt, kr, bt, br, which differs from the field declaration order
        /// kr, kt, br, bt, so call sites must follow the parameter list.
        /// </summary>
        public async Task SetGainsAsync(double kt, double kr, double bt, double br)
        {
            this.kt = kt;
            this.kr = kr;
            this.bt = bt;
            this.br = br;

            // Without an injected component, only the local fields change.
            if (m_component != null)
                await m_component.SetGains(kt, kr, bt, br);
        }
        
        public bool ApplyState(System.Object o, bool apply_velocity)
        {
            // Only a boxed bool is accepted, and it sets enableOnStart rather than the live
            // coupling; apply_velocity is ignored, and any other type returns false with nothing
            // changed.
            if (o.GetType() == typeof(System.Boolean)) //enableOnStart
            {
                enableOnStart = (bool)o;
                return true;
            }

            return false;
        }

        public Int32 ApplySerializedState(Byte[] src, Int32 offset, bool apply_velocity)
        {
            bool value = false;
            // The value from xde_bool.deserialize is returned unchanged, and the result of
            // ApplyState is dropped.
            Int32 n = xde_bool.deserialize(src, ref value, offset);
            ApplyState(value, apply_velocity);
            return n;
        }

        #endregion
    }
}
