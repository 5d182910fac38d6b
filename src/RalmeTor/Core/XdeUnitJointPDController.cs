using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;
using xde.client.core;

namespace RalmeTor.Core
{
    /// <summary>
    /// Represent an XDE unit joint PD controller component
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Unit Joint PD Controller")]
    public class XdeUnitJointPDController : XdeBehaviour, IXdeStateLoader
    {
        /// <summary>
        /// Whether the PD controller should be enabled at start
        /// </summary>
        [HideInInspector]
        public bool enableOnStart = true;

        /// <summary>
        /// Filled by Zenject before the injected Register method runs; every null check below
        /// covers the case where injection did not happen.
        /// </summary>
        [Inject]
        private UCUnitJointPDController m_component;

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
        /// Initial desired position
        /// </summary>
        [HideInInspector] public double initialDesiredPosition;

        /// <summary>
        /// Local mirror of the last requested state; it is set before the engine call completes, so
        /// it can read true while enabling is still pending or has failed.
        /// </summary>
        private bool controlEnabled;

        internal UCUnitJointPDController Component => m_component;

        [Inject]
        void Register()
        {
            // Components disabled in the hierarchy are never registered, but controlEnabled still
            // takes the start value below.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
            // Seeds the reported state from enableOnStart, which ApplyState may have replaced with
            // a saved value.
            controlEnabled = enableOnStart;
        }

        // Menu item
        void Reset()
        {
            // Editor reset hook: defaults the target to a unit joint on the same GameObject, or
            // null if there is none.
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
            // Fire-and-forget wrapper; exceptions from the awaited task are not returned to the
            // caller.
            await EnableControlAsync(value);
        }

        /// <summary>
        /// Asynchrously enable the servo control.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task EnableControlAsync(bool value)
        {
            // Without an injected component nothing changes, not even controlFlag, so
            // ControlEnabled keeps its old value.
            if (m_component != null)
            {
                controlEnabled = value;
                if (value)
                {
                    // The flag is already updated before this await, so readers see the new value
                    // during the call.
                    await m_component.EnableControl();
                }
                else
                {
                    await m_component.DisableControl();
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
            // With no component the desired values are dropped entirely rather than stored for
            // later.
            if (m_component != null)
            {
                this.desiredPosition = desiredPosition;
                this.desiredVelocity = desiredVelocity;
                // The engine component takes no arguments here, so the fields must be assigned
                // before this call.
                m_component.Write();
            }
        }

        /// <summary>
        /// Set gains (synchronous version).
        /// </summary>
        /// <param name="proportionalGain"></param>
        /// <param name="derivedGain"></param>
        public async void SetGains(double proportionalGain, double derivedGain)
        {
            await SetGainsAsync(proportionalGain, derivedGain);
        }

        /// <summary>
        /// Set gains (asynchronous version).
        /// </summary>
        /// <param name="proportionalGain"></param>
        /// <param name="derivedGain"></param>
        public async Task SetGainsAsync(double proportionalGain, double derivedGain)
        {
            // Unlike Write, the gains are stored even without a component, so they can be applied
            // later.
            this.proportionalGain = proportionalGain;
            this.derivedGain = derivedGain;
            if (m_component != null)
            {
                await m_component.SetGains(this.proportionalGain, this.derivedGain);

            }
        }

        /// <summary>
        /// Write a desired position value.
        /// </summary>
        /// <param name="value"></param>
        public void WriteDesiredPosition(double value)
        {
            // Keeps the current desired velocity; only the position changes.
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
        public void SetProportionalGain(double value)
        {
            // Fire-and-forget through the async void SetGains; callers cannot await completion or
            // catch errors.
            SetGains(value, derivedGain);
        }

        /// <summary>
        /// Set the derived gain value.
        /// </summary>
        /// <param name="value"></param>
        public void SetDerivedGain(double value)
        {
            SetGains(proportionalGain, value);
        }

        /// <summary>
        /// Apply unit joint PD state
        /// </summary>
        /// <param name="o"></param>
        /// <param name="apply_velocity"></param>
        /// <returns></returns>
        public bool ApplyState(object o, bool apply_velocity)
        {
            // Exact type match only; a null o throws here, and a subclass would not match.
            if (o.GetType() == typeof(xde_types.core.unit_joint_PD_state))
            {
                if (targetJoint == null)
                {
                    // The state is reported as applied but ignored, since scaling needs the target
                    // joint.
                    return true;
                }

                var _state = (xde_types.core.unit_joint_PD_state)o;

                enableOnStart = _state.enabled;
                // Saved values are divided by the joint scale; for example a stored 0.5 with Scale
                // 2 becomes 0.25. A Scale of zero would give infinity or NaN.
                desiredPosition = _state.desired_position / targetJoint.Scale;
                desiredVelocity = _state.desired_velocity / targetJoint.Scale;
                // Gains are copied unscaled, unlike positions and velocities.
                proportionalGain = _state.Kp;
                derivedGain = _state.Kd;
                initialDesiredPosition = _state.initial_desired_position / targetJoint.Scale;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Apply serialized unit joint PD state
        /// </summary>
        /// <param name="src"></param>
        /// <param name="offset"></param>
        /// <param name="apply_velocity"></param>
        /// <returns></returns>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            var _state = xde_types.core.xde_unit_joint_PD_state.default_value();
            var _res = xde_types.core.xde_unit_joint_PD_state.deserialize(src, ref _state, offset);
            // The bool result is ignored; the returned value is the deserializer's result, used by
            // the caller as the next offset.
            ApplyState(_state, apply_velocity);
            return _res;
        }
    }
}
