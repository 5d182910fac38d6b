using UnityEngine;
using System;
using System.Threading.Tasks;
using RalmeTor.Core.Component;
using xde;
using xde_types;

namespace RalmeTor.Core
{
    using xde_dry_friction_state = xde_types.core.xde_dry_friction_state;
    using dry_friction_state = xde_types.core.dry_friction_state;

    /*! \brief Behaviour to control the friction force of joints with one degree of freedom.
     * 
     * This component offers methods to control the configuration of the joint and to
     * read its forces and configuration. This class describes a friction model
     * with dry friction (large values for small speed).
     */
    [AddComponentMenu("XDE/Joints/Xde Joint Dry Friction Control")]
    public class XdeJointDryFrictionControl : XdeBehaviour, IXdeStateLoader
    {
        #region INTERNALS

#pragma warning disable 0108
        [Zenject.Inject]
        UCJointDryFrictionControl m_component;
#pragma warning restore 0108

        // Accessor for the generic component view
        public override IUnityComponent UnityComponent { get { return m_component; } }
        internal UCJointDryFrictionControl Component { get { return m_component; } }

        // When the simulation is playing, we must subscribe to callbacks
        [Zenject.Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);

            controlEnabled = enableOnStart;
        }

        /*! Automatically add missing components.
         */
        void Reset()
        {
            targetJoint = GetComponent<XdeUnitJoint>();
        }

        #endregion

        #region INSPECTOR

        /*! Joint to be controlled */
        public XdeUnitJoint targetJoint;

        public bool enableOnStart = true;

        /*! Maximum friction than can be exerted by this controller */
        [Tooltip("Maximum friction than can be exerted by this controller in N or N.m")]
        public double controlFrictionLimit;

        /*! Desired velocity */
        [Tooltip("Desired velocity [degrees/sec]")]
        public double desiredVelocity = 0;
         
        /*! AutoBrake mode */
        public bool autoBrakeMode = false;

        [HideInInspector]
        public double autoBrakeFrictionLimit = 0;

        #endregion

        #region PRIVATE ATTRIBUTES

        #endregion

        #region PUBLIC PROPERTIES

        /*! Read the status of the command server */
        private bool controlEnabled;
        public bool ControlEnabled { get { return controlEnabled; } }

        #endregion

        #region PUBLIC METHODS

        /*! Enable or disable the controller
         */
        public async void EnableControl(bool value) { await EnableControlAsync(value); }
        public async Task EnableControlAsync(bool value)
        {
            controlEnabled = value;
            if (m_component == null)
                return;
            // The control state is kept locally when no server component exists yet; it is pushed
            // when the component is created.
            if (m_component.Component == null)
                return;

            if (value)
                await m_component.EnableControl();
            else
                await m_component.DisableControl();
        }

        // Set the friction limit activated by the controller
        public async void SetFrictionLimit(double value) { await SetFrictionLimitAsync(value); }
        public async Task SetFrictionLimitAsync(double value)
        {
            if (m_component == null)
            {
                controlFrictionLimit = value;
                return;
            }
            if (m_component.Component == null)
            {
                controlFrictionLimit = value;
                return;
            }
            // The local limit is updated only when the server accepts the new value, so it stays
            // in sync with the server.
            if (await m_component.SetFrictionLimit(value))
                controlFrictionLimit = value;
        }

        /// Enable or disable auto break mode with custom limit
        public async void EnableAutoBrakeMode(bool value, double brakeLimit) { await EnableAutoBrakeModeAsync(value, brakeLimit); }
        public async Task EnableAutoBrakeModeAsync(bool value, double brakeLimit) 
        {
            if (m_component == null)
            {
                autoBrakeMode = value;
                autoBrakeFrictionLimit = brakeLimit;
                return;
            }
            if (m_component.Component == null)
            {
                autoBrakeMode = value;
                autoBrakeFrictionLimit = brakeLimit;
                return;
            }

            if (await m_component.EnableAutoBrake(value, brakeLimit))
            {
                autoBrakeMode = value;
                autoBrakeFrictionLimit = brakeLimit;
            }
        }

        // Get the force currently used by the controller
        public async Task<double> GetForceAsync()
        {
            if (m_component == null)
                return 0;
            if (m_component.Component == null)
                return 0;
            // Returns 0 when no server component exists, which cannot be told apart from a real
            // zero force.
            return await m_component.Component.call_getForceAsync();
        }

        // Write friction PID level
        public void WriteDesiredVelocity(double value)
        {
            desiredVelocity = value;
            // The value is written to the field first because Write sends the component's current
            // fields.
            m_component.Write();
        }
        
        /*
         * Import controller state
         */

        public bool ApplyState(System.Object o, bool apply_velocity)
        {
            if (o.GetType() == typeof(dry_friction_state))
            {
                dry_friction_state jds = (dry_friction_state)o;
                
                enableOnStart = jds.enabled;
                // The stored velocity is divided by the joint scale to convert it back into
                // inspector units.
                desiredVelocity = jds.desired_velocity / targetJoint.Scale;
                return true;
            }

            return false;
        }

        public Int32 ApplySerializedState(Byte[] src, Int32 offset, bool apply_velocity)
        {
            dry_friction_state state = new dry_friction_state();
            Int32 n = xde_dry_friction_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return n;
        }

        #endregion
    }
}
