/*
 * Holds a joint's translational settings as Vector3 values: reference and initial position,
 * initial velocity, damping and dry friction. Reads and writes go to the injected UCCubicJoint
 * only when it has a live client component. The setters for the damping flag, damping and friction
 * change the local fields only when there is no client component or the remote call succeeds, so
 * the fields track accepted values. A separate resolve component is created on demand. ApplyState
 * and ApplySerializedState load a generic_joint_state into the initial and reference fields.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using Zenject;

using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Cubic Joint")]
    public class XdeCubicJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        //
        // member variable related to serialized fields have the same name
        // as the serialized field to ease binding
        //

        [Inject] // automatic resolve
        UCCubicJoint m_component;

        public Transform configurationTransform;
        public Vector3 referencePosition = Vector3.zero;
        public Vector3 initialPosition = Vector3.zero;
        public Vector3 initialVelocity = Vector3.zero;

        [HideInInspector]
        public Vector3 linearDamping = Vector3.zero;
        [HideInInspector]
        public bool useDamping;

        /// <summary>
        /// FormerlySerializedAs maps data saved under the old name linearDamping, when it was a
        /// float, onto this field.
        /// </summary>
        [HideInInspector]
        [System.Obsolete("Use linearDamping instead"), UnityEngine.Serialization.FormerlySerializedAs("linearDamping")]
        public float                 oldLinearDamping;

        [HideInInspector]
        public bool				useDryFriction;
		[HideInInspector]
        public Vector3				linearFriction;
        // PRIVATE METHODS
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                // This behaviour is registered with its own component first, and the component is
                // then handed to the base joint registration.
                base.Register(m_component);
            }
        }
        internal UCCubicJoint Component => m_component;
        UCCubicJoint m_component_for_resolve;

        void Reset()
        {
            base.Reset();

            // also set configuration point of origin to current position
            configurationTransform = gameObject.transform;
        }

        public async Task<Vector3> GetPositionAsync()
        {
            // With no component, or before a client component exists, the method returns
            // Vector3.zero instead of querying.
            if (m_component != null && m_component.ClientComponent != null)
            {
                return await m_component.GetPosition();
            }
            return Vector3.zero;
        }

        public async Task SetPositionAsync(Vector3 value)
        {
            if (m_component == null) { return; }
            await m_component.SetPosition(value);
        }

        public async Task SetVelocityAsync(Vector3 value)
        {
            if (m_component == null) { return; }
            await m_component.SetVelocity(value);
        }

        /// <summary>
        /// Returns false only when a live client rejects the change. Without a client, the flag is
        /// stored locally and true is returned.
        /// </summary>
        public async Task<bool> SetUseDampingAsync(bool enabled)
        {
            if (!HasComponent)
            {
                useDamping = enabled;
            }
            else
            {
                if (await m_component.ClientComponent.call_setUseDampingAsync(enabled))
                {
                    useDamping = enabled;
                }
                else { return false; }
            }
            return true;
        }

        public async Task SetDampingAsync(Vector3 linDamping)
        {
            if (HasComponent)
            {
                // A non-zero result counts as failure, so linearDamping keeps its previous value.
                // With no client, the value is stored locally.
                if (await m_component.SetDampingAsync(linDamping) != 0) { return; }
            }
            linearDamping = linDamping;
        }

		public async Task SetDryFrictionAsync(Vector3 linFriction)
        {
			if (HasComponent)
			{
                if (await m_component.SetDryFrictionAsync(linFriction) != 0) { return; }
            }
            linearFriction = linFriction;
        }

        private bool HasComponent { get { return Component != null && Component.ClientComponent != null; } }

        internal UCCubicJoint 				ComponentForResolve { 	get { return m_component_for_resolve; } }
        /// <summary>
        /// This reads m_component_for_resolve, so GetComponentForResolve must have been called
        /// first.
        /// </summary>
        public override xde.client.IClientComponent GetClientComponentForResolve() { return m_component_for_resolve.ClientComponent; }
        public IUnityEditorComponent                GetComponentForResolve()
        {
            // Each call creates a fresh UCCubicJoint that replaces the previous resolve component.
            m_component_for_resolve = new UCCubicJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only an exact generic_joint_state type is accepted. Any other object returns false
            // and leaves every field untouched.
            if (o.GetType() == typeof(xde_types.core.generic_joint_state))
            {
                var state = (xde_types.core.generic_joint_state)o;

                initialPosition = (Vector3)state.t_position;
                // The reference position is set to the loaded position, so both start from the
                // same point.
                referencePosition = initialPosition;

                // When velocity is not applied, the initial velocity is cleared rather than left
                // at its old value.
                if (apply_velocity) { initialVelocity = (Vector3)state.t_velocity; }
                else { initialVelocity = Vector3.zero; }

                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            xde_types.core.generic_joint_state state = xde_types.core.xde_generic_joint_state.default_value();
            // The deserialize result is returned unchanged, and the bool from ApplyState is
            // ignored.
            int res = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return res;
        }
    }
}
