using UnityEngine;
using UnityEngine.Serialization;
using RalmeTor.Core.Component;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Planar joint component for Unity.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Planar Joint")]
    public class XdePlanarJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        UCPlanarJoint m_component;

        /// <summary>
        /// Configuration transform.<br/>
        /// If specified, the x-axis and translational offset of the 'parent' frame are attached to the 'parent' body,
        /// and are user-specified relative to the 'parent' local frame.
        ///
        /// Otherwise, if the 'configurationTransform' is not specified, the x-axis and joint default translation
        /// in 'parent' body local frame are fixed to [1,0,0] and [0,0,0], respectively.
        /// 
        /// If no transform is specified for the 'child' frame, the 'child' frame is automatically
        /// created so that its origin is at the same location as the 'parent' frame and its z-axis
        /// is aligned with the specified plane normal.
        /// 
        /// If no transform is specified for the 'parent' frame, the 'parent' frame is set to the identity
        /// transformation.
        /// </summary>
        [FormerlySerializedAs("planarFrame")]
        public Transform configurationTransform;

        /// <summary>
        /// Vector normal to the plane
        /// </summary>
        [Tooltip("Vector normal to the plane")]
        public Vector3 axis = Vector3.up;

        /// <summary>
        /// Joint center
        /// </summary>
        [Tooltip("Joint center")]
        public Vector3 center = new Vector3();

        /// <summary>
        /// Select this toggle to change this joint's center and axis using the 'Ctrl' key plus the left
        /// mouse button in the scene view (disable it when you're done).
        /// </summary>
        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis = false;

        /// <summary>
        /// References the translational position
        /// </summary>
        public Vector2 referencePositions = Vector2.zero;

        /// <summary>
        /// References the angular position
        /// </summary>
        public double referenceAngle = 0;

        /// <summary>
        /// Initial translational positions of the body
        /// </summary>
        public Vector2 initialPositions = Vector2.zero;

        /// <summary>
        /// Initial angular position of the body
        /// </summary>
        public double initialAngle = 0;

        /// <summary>
        /// Initial translational velocity
        /// </summary>
        public Vector2 initialTransVelocity = Vector2.zero;

        /// <summary>
        /// Initial rotational velocity of the body (in [degree/s])
        /// </summary>
        [Tooltip("[degree/s]")]
        public double initialRotVelocity = 0;

        /// <summary>
        /// Specifies if damping is applied to the planar joint
        /// </summary>
        [HideInInspector]
        public bool useDamping = false;

        /// <summary>
        /// Damping value for linear joint motion
        /// </summary>
        public Vector2 linearDamping = Vector2.zero;
        /// <summary>
        /// This field keeps data serialized under the old float name linearDamping, which is now a
        /// Vector2.
        /// </summary>
        [FormerlySerializedAs("linearDamping")]
        [System.Obsolete("Use linearDamping instead")]
        [HideInInspector]
        public float oldLinearDamping = 0;

        /// <summary>
        /// Damping value for angular joint motion
        /// </summary>
        [HideInInspector]
        public float angularDamping = 0;

        /// <summary>
        /// Specifies if dry friction is applied to the planar joint
        /// </summary>
        [HideInInspector]
        public bool useDryFriction = false;

        /// <summary>
        /// Dry friction value for linear joint motion
        /// </summary>
        [HideInInspector]
        public Vector2 linearFriction = Vector2.zero;

        /// <summary>
        /// Dry friction value for angular joint motion
        /// </summary>
        [HideInInspector]
        public float angularFriction = 0;

        [Inject]
        void Register()
        {
            // Inactive joints are never registered with the backend component.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);

                Register(m_component);
            }
        }

        internal UCPlanarJoint Component => m_component;

        void Reset()
        {
            base.Reset();

            configurationTransform = gameObject.transform;
        }

        #region xde::Body property GET/SET methods

        /// <summary>
        /// Get the component's transformation [asynchronously].
        /// </summary>
        public async Task<Vector3> GetPositionsAsync()
        {
            UnityEngine.Vector3 ret;
            // Without a live client component the position is reported as zero.
            if (m_component != null && m_component.ClientComponent != null)
            {
                ret = await m_component.GetPosition();
            }
            else
            {
                ret = Vector3.zero;
            }

            return ret;
        }

        /// <summary>
        /// Set the component's translational position [asynchronously].
        /// </summary>
        /// <param name="value"></param>
        public async Task SetPositionAsync(Vector3 value)
        {
            if (m_component == null)
            {
                return;
            }

            await m_component.SetPosition(value);
        }

        /// <summary>
        /// Set the component's velocity [asynchronously]
        /// </summary>
        /// <param name="value"></param>
        public async Task SetVelocityAsync(Vector3 value)
        {
            if (m_component == null)
            {
                return;
            }

            await m_component.SetVelocity(value);
        }

        /// <summary>
        /// Specifies if a damping should be applied to the body [asynchronously]
        /// </summary>
        /// <param name="enabled"></param>
        public async Task<bool> SetUseDampingAsync(bool enabled)
        {
            // Without a live client component only the local flag is set and true is returned;
            // with one, the flag changes only if the backend accepts it.
            if (!HasComponent)
            {
                useDamping = enabled;
            }
            else if (await m_component.ClientComponent.call_setUseDampingAsync(enabled))
            {
                useDamping = enabled;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set the component's damping [asynchronously].
        /// </summary>
        /// <param name="damping"></param>
        /// <returns></returns>
        public async Task SetDampingAsync(Vector3 damping)
        {
            if (HasComponent)
            {
                // A nonzero result means failure: the local damping fields are then left
                // unchanged. With no client component the values are stored locally only.
                if (await m_component.SetDampingAsync(damping) != 0)
                {
                    return;
                }
            }

            linearDamping.x = damping.x;
            linearDamping.y = damping.y;
            // The z component of the vector holds the angular value; x and y go to the two linear
            // axes.
            angularDamping = damping.z;
        }

        /// <summary>
        /// Set the component's dry friction [asynchronously].
        /// </summary>
        /// <param name="friction"></param>
        /// <returns></returns>
        public async Task SetDryFrictionAsync(Vector3 friction)
        {
            if (HasComponent)
            {
                // A nonzero result means failure and leaves the local friction fields unchanged;
                // with no client component the values are stored locally only.
                if (await m_component.SetDryFrictionAsync(friction) != 0)
                {
                    return;
                }
            }

            linearFriction.x = friction.x;
            linearFriction.y = friction.y;
            // As with damping, z is the angular part and x, y are the linear parts.
            angularFriction = friction.z;
        }
        #endregion

        /// <summary>
        /// True only when the injected component and its client component both exist.
        /// </summary>
        bool HasComponent => Component != null && Component.ClientComponent != null;

        #region UC Component for editor function

        UCPlanarJoint m_component_for_resolve;

        internal UCPlanarJoint ComponentForResolve => m_component_for_resolve;

        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // Each call replaces the previous resolve component.
            m_component_for_resolve = new UCPlanarJoint();

            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        #endregion

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only an exact generic_joint_state is accepted; a null argument throws, and any other
            // type returns false with no change.
            if (o.GetType() == typeof(xde_types.core.generic_joint_state))
            {
                xde_types.core.generic_joint_state state = (xde_types.core.generic_joint_state)o;

                initialPositions = new Vector2((float)state.t_position.x, (float)state.t_position.y);
                // The state angle is in radians and the field in degrees; 3.1416 becomes about
                // 180.
                initialAngle = UnityEngine.Mathf.Rad2Deg * state.r_position.x;
                // The reference values follow the loaded state, so the loaded pose is also the
                // rest pose.
                referencePositions = initialPositions;
                referenceAngle = initialAngle;

                if (apply_velocity)
                {
                    initialTransVelocity = new Vector2((float)state.t_velocity.x, (float)state.t_velocity.y);
                    // Only the x component of the rotational velocity is used, converted from
                    // rad/s to the degree/s shown in the tooltip.
                    initialRotVelocity = UnityEngine.Mathf.Rad2Deg * state.r_velocity.x;
                }
                else
                {
                    // Without velocity both initial velocities are zeroed, dropping any earlier
                    // values.
                    initialTransVelocity = Vector2.zero;
                    initialRotVelocity = 0;
                }

                return true;
            }

            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            var state = xde_types.core.xde_generic_joint_state.default_value();
            var offset_out = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
            // The caller gets the offset just past this state so the next record can be read from
            // the same buffer.
            ApplyState(state, apply_velocity);
            return offset_out;
        }

    }
}
