using System;
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.unity.math;
using xde.client.core;
using xde_types;
using Zenject;
using Component = RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Spring-damper from this body to a target: kt and bt act on translation, kr and br on
    /// rotation.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Cartesian PD Coupling")]
    public class XdeCartesianPDcoupling : XdeBehaviour, IXdeStateLoader, IXdePermissionUser
    {
        [Inject]
        private Component.UCCartesianPDCoupling m_component;

        /// <summary>
        /// Field defaults are the gains used until SetGains is called.
        /// </summary>
        public double kr = 50;
        public double kt = 300;
        public double br = 10;
        public double bt = 100;
        public XdeRigidBody targetRigidBody;
        public Transform H_ic_0_t0;
        public Transform H_jc_0_t0;
        public Transform H_ref;
        [HideInInspector] public double maxLinearVelocity;
        [HideInInspector] public double maxAngularVelocity;
        [HideInInspector] public bool saturationEnabled;
        [HideInInspector] public double linearSaturationThreshold;
        [HideInInspector] public double angularSaturationThreshold;
        [HideInInspector] public bool enableOnStart = true;
        private IXdePermissionFilter permissionFilter;

        [HideInInspector, Obsolete]
        public string clientId = "";
        bool couplingEnabled;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);

            // Set even when the behaviour is disabled, so CouplingEnabled reflects enableOnStart
            // from injection on.
            couplingEnabled = enableOnStart;
        }

        internal Component.UCCartesianPDCoupling Component
        {
            get { return m_component; }
        }

        public override Component.IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        void Awake()
        {
            UpdatePermission();
        }

        void Reset()
        {
            if (targetRigidBody == null)
                targetRigidBody = GetComponent<XdeRigidBody>();
        }

        public bool CheckPermission()
        {
            bool permission = true;
            if (permissionFilter != null)
                permission = permissionFilter.HasPermission();

            return permission;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        void Update()
        {
            // Pushes the current target frame every frame; without it, changes to H_ref would not
            // reach the physics.
            if (m_component != null)
                m_component.Write();
        }

        /// <summary>
        /// Test if coupling is enabled.
        /// </summary>
        public bool CouplingEnabled
        {
            get { return couplingEnabled; }
        }
        
        /// <summary>
        /// Synchronously enable or disable coupling.
        /// </summary>
        public async void EnableCoupling(bool value)
        {
            await EnableCouplingAsync(value);
        }

        /// <summary>
        /// Enable or disable coupling.
        /// </summary>
        public async Task EnableCouplingAsync(bool value)
        {
            // Before injection nothing is stored, so the flag keeps its start value.
            if (m_component == null)
                return;

            couplingEnabled = value;
            if (value)
            {
                await m_component.EnableCoupling();
            }
            else
            {
                await m_component.DisableCoupling();
            }
        }

        /// <summary>
        /// Set the target rigid body of the coupling.
        /// </summary>
        /// <param name="target">Target rigid body.</param>
        public async Task SetTargetAsync(XdeRigidBody target)
        {
            // Without a component the target is stored directly; with one, only if the component
            // accepts it.
            bool updateTarget = m_component == null;

            if (!updateTarget)
                updateTarget = await m_component.SetTarget(target);
            
            if (updateTarget)
                targetRigidBody = target;
        }

        /// <summary>
        /// Synchronously defines the gains for coupling computation.
        /// </summary>
        public async void SetGains(double kt, double kr, double bt, double br)
        {
            await SetGainsAsync(kt, kr, bt, br);
        }
        
        /// <summary>
        /// Define the gains for coupling computation.
        /// </summary>
        public async Task SetGainsAsync(double kt, double kr, double bt, double br)
        {
            // Gains are stored first so they persist even when physics has not started.
            this.kt = kt;
            this.kr = kr;
            this.bt = bt;
            this.br = br;
            if (m_component == null)
                return;

            await m_component.SetGains(kt, kr, bt, br);
        }

        /// <summary>
        /// Set the value of the target reference frame that should be tracked by
        /// the coupling.
        /// </summary>
        /// <param name="value">H_ref value</param>
        public async Task SetH_refAsync(Transform value)
        {
            H_ref = value;
            if (m_component == null)
                return;

            await  m_component.SetH_ref(value);
        }

        /// <summary>
        /// Synchronously set the passed transform as the new value of H_ic_i.
        /// The position of this transform in the H_ic_i constraint execution frame.
        /// </summary>
        /// <param name="t">New value of H_ic_i</param>
        public async void SetH_ic_i(Transform t)
        {
            await SetH_ic_iAsync(t);
        }


        /// <summary>
        /// Set the passed transform as the new value of H_ic_i.
        /// The position of this transform in the H_ic_i constraint execution frame.
        /// </summary>
        /// <param name="t">New value of H_ic_i</param>
        public async Task SetH_ic_iAsync(Transform t)
        {
            if (m_component != null)
                await m_component.SetH_ic_i(t);
        }

        /// <summary>
        /// Synchronously set the passed transform as the new value of H_jc_j.
        /// The position of this transform in the H_jc_j constraint execution frame.
        /// </summary>
        /// <param name="t">New value of H_jc_j.</param>
        public async void SetH_jc_j(Transform t)
        {
            await SetH_jc_jAsync(t);
        }


        /// <summary>
        /// Set the passed transform as the new value of H_jc_j.
        /// The position of this transform in the H_jc_j constraint execution frame.
        /// </summary>
        /// <param name="t">New value of H_jc_j.</param>
        public async Task SetH_jc_jAsync(Transform t)
        {
            if (m_component != null)
                await m_component.SetH_jc_j(t);
        }

        /// <summary>
        /// Update the value of H_ref without a synchronization.
        /// </summary>
        public void WriteDesiredValue(Transform value)
        {
            H_ref = value;
            if (m_component != null)
                m_component.Write();
        }


        /// <summary>
        /// The saved state is only the enabled flag, applied at start; velocity is ignored.
        /// </summary>
        public bool ApplyState(object o, bool apply_velocity)
        {
            if (o.GetType() == typeof(bool))
            {
                enableOnStart = (bool) o;
                return true;
            }

            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            bool state = false;
            int bytesRead = xde_bool.deserialize(src, ref state,  offset);

            ApplyState(state, apply_velocity);

            return bytesRead;
        }
    }
}
