using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;
using xde.client.core;

namespace RalmeTor.Core
{
    /// <summary>
    /// Represent an XDE unit joint PID controller component
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Unit Joint PID Controller")]
    public class XdeUnitJointPIDController : XdeBehaviour, IXdeStateLoader
    {
        /// <summary>
        /// Whether the PID controller should be enabled at start
        /// </summary>
        [HideInInspector]
        public bool enableOnStart = true;

        /// <summary>
        /// Injected by Zenject; all methods below guard against it being null except
        /// GetIntegralTermAsync, which throws.
        /// </summary>
        [Inject]
        private UCUnitJointPIDController m_component;

        /// <summary>
        /// returns the associeted engine Unity component
        /// </summary>
        public override IUnityComponent UnityComponent => m_component;

        /// <summary>
        /// Targeted unit joint
        /// </summary>
        public XdeUnitJoint targetJoint;

        /// <summary>
        /// Control mode
        /// </summary>
        [HideInInspector] public xde_types.core.coupling_mode mode;

        /// <summary>
        /// Desired position
        /// </summary>
        [HideInInspector] public double desiredPosition;

        /// <summary>
        /// Desired velocity
        /// </summary>
        [HideInInspector] public double desiredVelocity;


        /// <summary>
        /// Proportional gain
        /// </summary>
        [HideInInspector] public double proportionalGain;

        /// <summary>
        /// Derived gain
        /// </summary>
        [HideInInspector] public double derivedGain;

        /// <summary>
        /// Enable integral control
        /// </summary>
        [HideInInspector] public bool enableIntegralControl;

        /// <summary>
        /// Integral gain
        /// </summary>
        [HideInInspector] public double integralGain;

        /// <summary>
        /// Initial integral term
        /// </summary>
        [HideInInspector] public double initialIntegralTerm;

        /// <summary>
        /// Enable the integral term's lower bound
        /// </summary>
        [HideInInspector] public bool enableIntegralTermLowerBound;

        /// <summary>
        /// Integral term's lower bound
        /// </summary>
        [HideInInspector] public double integralTermLowerBound;

        /// <summary>
        /// Enable the integral term's upper bound
        /// </summary>
        [HideInInspector] public bool enableIntegralTermUpperBound;

        /// <summary>
        /// Integral term's upper bound
        /// </summary>
        [HideInInspector] public double integralTermUpperBound;

        /// <summary>
        /// Initial desired position
        /// </summary>
        [HideInInspector] public double initialDesiredPosition;

        /// <summary>
        /// Last requested enable state; it is updated before the engine call completes.
        /// </summary>
        private bool controlEnabled;

        internal UCUnitJointPIDController Component => m_component;
        [Inject]
        void Register()
        {
            // Only active components register with the engine component, while the enable flag is
            // seeded from enableOnStart in every case.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
            controlEnabled = enableOnStart;
        }

        // Menu item
        void Reset()
        {
            targetJoint = GetComponent<XdeUnitJoint>();
        }

        /// <summary>
        /// Check if the control is enabled.
        /// </summary>
        /// <returns></returns>
        public bool ControlEnabled => controlEnabled;


        /// <summary>
        /// Enable the servo control.
        /// </summary>
        /// <param name="value"></param>
        public async void EnableControl(bool value)
        {
            // async void: exceptions from EnableControlAsync are not surfaced to the caller.
            await EnableControlAsync(value);
        }

        /// <summary>
        /// Asynchrously enable the PID control.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task EnableControlAsync(bool value)
        {
            if (m_component != null)
            {
                // With no component the request is ignored and the flag keeps its previous value.
                controlEnabled = value;
                if (value)
                {
                    await m_component.EnableControlAsync();
                }
                else
                {
                    await m_component.DisableControlAsync();
                }
            }
        }

        /// <summary>
        /// Write the desired position & velocity to the manipulator.
        /// </summary>
        /// <param name="desiredPosition"></param>
        /// <param name="desiredVelocity"></param>
        public void Write(double desiredPosition, double desiredVelocity)
        {
            // Fields are written only when a component exists, because Write reads them from this
            // behaviour.
            if (m_component != null)
            {
                this.desiredPosition = desiredPosition;
                this.desiredVelocity = desiredVelocity;
                m_component.Write();
            }
        }

        /// <summary>
        /// Set gains (synchronous version).
        /// </summary>
        /// <param name="proportionalGain"></param>
        /// <param name="derivedGain"></param>
        /// <param name="integralGain"></param>
        public async void SetGains(double proportionalGain, double derivedGain, double integralGain)
        {
            await SetGainsAsync(proportionalGain, derivedGain, integralGain);
        }

        /// <summary>
        /// Set gains (asynchronous version).
        /// </summary>
        /// <param name="proportionalGain"></param>
        /// <param name="derivedGain"></param>
        /// <param name="integralGain"></param>
        public async Task SetGainsAsync(double proportionalGain, double derivedGain, double integralGain)
        {
            // Gains are stored locally even without a component, so a later start can use them.
            this.proportionalGain = proportionalGain;
            this.derivedGain = derivedGain;
            this.integralGain = integralGain;
            if (m_component != null)
            {
                await m_component.SetGainsAsync(this.proportionalGain, this.derivedGain, this.integralGain);
            }
        }

        /// <summary>
        /// Pause the integral control (synchronous version).
        /// </summary>
        public async void PauseIntegralControl()
        {
            await PauseIntegralControlAsync();
        }

        /// <summary>
        /// Pause the integral control (asynchronous version).
        /// </summary>
        public async Task PauseIntegralControlAsync()
        {
            if (m_component != null)
            {
                await m_component.PauseIntegralControlAsync();
            }
        }

        /// <summary>
        /// Resume the integral control (synchronous version).
        /// </summary>
        public async void ResumeIntegralControl()
        {
            await ResumeIntegralControlAsync();
        }

        /// <summary>
        /// Resume the integral control (asynchronous version).
        /// </summary>
        public async Task ResumeIntegralControlAsync()
        {
            if (m_component != null)
            {
                await m_component.ResumeIntegralControlAsync();
            }
        }

        /// <summary>
        /// Get immediatly the integral term (asynchronous version).
        /// </summary>
        public async Task<double> GetIntegralTermAsync()
        {
            if (m_component != null)
            {
                return await m_component.GetIntegralTermAsync();
            }
            // This is the only accessor here that fails instead of silently doing nothing when the
            // component is missing.
            throw new Exception("component not set");
        }

        /// <summary>
        /// Reset the integral term (synchronous version).
        /// </summary>
        /// <param name="value">Initial value</param>
        public async void ResetIntegralTerm(double value)
        {
            await ResetIntegralTermAsync(value);
        }

        /// <summary>
        /// Reset the integral term (asynchronous version).
        /// </summary>
        /// <param name="value">Initial value</param>
        public async Task ResetIntegralTermAsync(double value)
        {
            if (m_component != null)
            {
                // The new integral term goes straight to the engine; initialIntegralTerm is not
                // updated.
                await m_component.ResetIntegralTermAsync(value);
            }
        }

        /// <summary>
        /// Write a desired position value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteDesiredPosition(double value)
        {
            Write(value, desiredVelocity);
        }

        /// <summary>
        /// Write a desired velocity value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteDesiredVelocity(double value)
        {
            Write(desiredPosition, value);
        }

        /// <summary>
        /// Set the propotional gain value.
        /// </summary>
        /// <param name="value"></param>
        public async void SetProportionalGain(double value)
        {
            await SetProportionalGainAsync(value);
        }

        /// <summary>
        /// Asynchronously set the propotional gain value.
        /// </summary>
        /// <param name="value"></param>
        public async Task SetProportionalGainAsync(double value)
        {
            // The other two gains are resent with their current values.
            await SetGainsAsync(value, derivedGain, integralGain);
        }

        /// <summary>
        /// Set the derived gain value.
        /// </summary>
        /// <param name="value"></param>
        public async void SetDerivedGain(double value)
        {
            await SetDerivedGainAsync(value);
        }

        /// <summary>
        /// Asynchronously set the derived gain value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetDerivedGainAsync(double value)
        {
            await SetGainsAsync(proportionalGain, value, integralGain);
        }

        /// <summary>
        /// Apply unit joint PID state
        /// </summary>
        /// <param name="o"></param>
        /// <param name="apply_velocity"></param>
        /// <returns></returns>
        public bool ApplyState(object o, bool apply_velocity)
        {
            // A null o throws a NullReferenceException; other types return false so another loader
            // can try.
            if (o.GetType() == typeof(xde_types.core.unit_joint_PID_state))
            {
                if (targetJoint == null)
                {
                    // Treated as handled without applying anything, because the scaling below
                    // needs the target joint.
                    return true;
                }

                var _state = (xde_types.core.unit_joint_PID_state)o;

                enableOnStart = _state.PD_state.enabled;
                // Same scaling as the PD controller: a stored 3 with Scale 1.5 gives 2.
                desiredPosition = _state.PD_state.desired_position / targetJoint.Scale;
                desiredVelocity = _state.PD_state.desired_velocity / targetJoint.Scale;
                proportionalGain = _state.PD_state.Kp;
                derivedGain = _state.PD_state.Kd;
                initialDesiredPosition = _state.PD_state.initial_desired_position / targetJoint.Scale;
                // Integral settings are copied unscaled; the bound fields are not part of this
                // state.
                enableIntegralControl = _state.enable_integral;
                integralGain = _state.Ki;
                initialIntegralTerm = _state.integral_term;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Apply serialized unit joint PID state
        /// </summary>
        /// <param name="src"></param>
        /// <param name="offset"></param>
        /// <param name="apply_velocity"></param>
        /// <returns></returns>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            var _state = xde_types.core.xde_unit_joint_PID_state.default_value();
            var _res = xde_types.core.xde_unit_joint_PID_state.deserialize(src, ref _state, offset);

            // The ApplyState result is discarded; the deserializer result is returned for offset
            // chaining.
            ApplyState(_state, apply_velocity);

            return _res;
        }
    }
}
