/*
 * Holds the settings of a joint with one rotation and one translation about a single axis, given
 * in configurationTransform's space. Angles are kept in degrees. Vector2 values passed to and from
 * the injected UCCylindricalJoint carry rotation in x and translation in y, as the damping and
 * friction setters show. Remote setters update the local fields only when there is no client
 * component or the call succeeds. ApplyState loads a generic_joint_state, converting its radians
 * to degrees for the angle and rotational velocity. A separate resolve component is built on
 * demand for GetClientComponentForResolve.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using Zenject;


using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Cylindrical Joint")]
    public class XdeCylindricalJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        //
        // member variable related to serialized fields have the same name
        // as the serialized field to ease binding
        //

        [Inject] // automatic resolve
        UCCylindricalJoint m_component;

        [UnityEngine.Tooltip("Joint axis is specified in this transform's space")]
        public Transform configurationTransform;
        public double referenceAngle;
        public double initialAngle;
        public double referencePosition;
        public double initialPosition;
        [UnityEngine.Tooltip("[degree/s]")]
        public double initialRotVelocity;
        public double initialTransVelocity;

        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis;

        /// <summary>
        /// The hinge limits default to -90 to 90 and the prismatic limits to -1 to 1. Each limit
        /// has its own use flag below.
        /// </summary>
        [HideInInspector]
        public double minValueHinge = -90.0;
        [HideInInspector]
        public double maxValueHinge = 90.0;
        [HideInInspector]
        public double minValuePrismatic = -1.0;
        [HideInInspector]
        public double maxValuePrismatic = 1.0;

        [HideInInspector]
        public bool useDamping;
        [HideInInspector]
        public float rotationDamping;
        [HideInInspector]
        public float translationDamping;

        [HideInInspector]
        public bool				useDryFriction;
		[HideInInspector]
		public float			rotationDryFriction;
		[HideInInspector]
		public float			translationDryFriction;

        [HideInInspector]
        public bool useMinHinge;
        [HideInInspector]
        public bool useMaxHinge;
        [HideInInspector]
        public bool useMinPrismatic;
        [HideInInspector]
        public bool useMaxPrismatic;

        public UnityEngine.Vector3 center = Vector3.zero;
        /// <summary>
        /// The axis defaults to the local X axis, and center defaults to the origin.
        /// </summary>
        public Vector3 axis = Vector3.right;

        // PRIVATE METHODS
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                // This behaviour is registered with its component first, and the component is then
                // passed to the base joint registration.
                base.Register(m_component);
            }
        }
        internal UCCylindricalJoint Component => m_component;
        UCCylindricalJoint m_component_for_resolve;

        void Reset()
        {
            base.Reset();

            // also set configuration point of origin to current position
            configurationTransform = gameObject.transform;
        }

        public async Task<Vector2> GetPositionAsync()
        {
            // Without a component or a client component, the method returns Vector2.zero instead
            // of querying.
            if (m_component != null && m_component.ClientComponent != null)
            {
                return await m_component.GetPosition();
            }
            return Vector2.zero;
        }

        public async Task SetPositionAsync(Vector2 value)
        {
            if (m_component == null) { return; }
            await m_component.SetPosition(value);
        }

        public async Task SetVelocityAsync(Vector2 value)
        {
            if (m_component == null) { return; }
            await m_component.SetVelocity(value);
        }

        /// <summary>
        /// Returns false only when a live client rejects the change. Otherwise the flag is stored
        /// and true is returned.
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

        public async Task SetDampingAsync(Vector2 value)
        {
            if (HasComponent)
            {
                // A non-zero result counts as failure and leaves both damping fields unchanged.
                if (await m_component.SetDampingAsync(value) != 0) { return; }
            }
            // value.x goes to rotation and value.y to translation; for example, (0.5, 2) sets
            // rotationDamping to 0.5 and translationDamping to 2.
            rotationDamping = value.x;
            translationDamping = value.y;
        }

		public async Task SetDryFrictionAsync(Vector2 value)
		{
			if (HasComponent)
			{
				// The same rule applies here: a non-zero result keeps the old friction values, x
				// for rotation and y for translation.
				if (await m_component.SetDryFrictionAsync(value) != 0) { return; }
			}
			rotationDryFriction = value.x;
			translationDryFriction = value.y;
		}

		private bool HasComponent { get { return Component != null && Component.ClientComponent != null; } }

        internal UCCylindricalJoint  ComponentForResolve { get { return m_component_for_resolve; } }
        /// <summary>
        /// GetComponentForResolve must run first, because that is where m_component_for_resolve is
        /// created.
        /// </summary>
        public override xde.client.IClientComponent GetClientComponentForResolve() { return m_component_for_resolve.ClientComponent; }
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCCylindricalJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only an exact generic_joint_state type is accepted. Other objects return false with
            // no field changed.
            if (o.GetType() == typeof(xde_types.core.generic_joint_state))
            {
                var state = (xde_types.core.generic_joint_state)o;

                initialPosition = state.t_position.x;
                // The state stores the angle in radians; for example, r_position.x = π/2 gives
                // initialAngle = 90.
                initialAngle = Mathf.Rad2Deg * state.r_position.x;
                referencePosition = initialPosition;
                referenceAngle = initialAngle;

                // When velocity is not applied, both initial velocities are reset to 0.
                if (apply_velocity)
                {
                    initialTransVelocity = state.t_velocity.x;
                    initialRotVelocity = Mathf.Rad2Deg * state.r_velocity.x;
                }
                else
                {
                    initialTransVelocity = 0;
                    initialRotVelocity = 0;
                }
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            xde_types.core.generic_joint_state state = xde_types.core.xde_generic_joint_state.default_value();
            // The deserialize result is returned as is, and the result of ApplyState is not
            // checked.
            int res = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return res;
        }
    }
}
