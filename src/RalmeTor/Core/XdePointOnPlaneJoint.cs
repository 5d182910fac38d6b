using UnityEngine;
using RalmeTor.Core.Component;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Point-on-plane joint component for Unity.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Point On Plane Joint")]
    public class XdePointOnPlaneJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        UCPointOnPlaneJoint m_component;

        /// <summary>
        /// Configuration transform.<br/>
        /// If specified, the joint's axis on the 'parent' and 'child' bodies are derived from the
        /// configuration transform attached to them. In turn, these frames are user-specified relative
        /// to the 'parent' and 'child' local frames.
        /// 
        /// If no transform is specified for the 'child' frame, the 'child' frame is automatically
        /// created so that its origin is at the same location as the 'parent' frame and its x-axis
        /// is aligned with the specified plane axis.
        /// 
        /// If no transform is specified for the 'parent' frame, the 'parent' frame is set to the identity
        /// transformation.
        /// </summary>
        public Transform configurationTransform;

        /// <summary>
        /// References the translational position
        /// </summary>
        public Vector2 referencePosition = Vector2.zero;

        /// <summary>
        /// References the angular position
        /// </summary>
        public double referenceAngle = 0;

        /// <summary>
        /// Initial translational positions of the body
        /// </summary>
        public Vector2 initialPosition = Vector2.zero;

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
        public Vector3 initialRotVelocity = Vector3.zero;

        /// <summary>
        /// Specifies if damping is applied to the planar joint
        /// </summary>
        public bool useDamping = false;

        /// <summary>
        /// Damping value for linear joint motion
        /// </summary>
        public float linearDamping = 0;

        [Inject]
        void Register()
        {
            // Only components enabled in the hierarchy are registered with the backend component,
            // so inactive joints stay out of the simulation.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);

                Register(m_component);
            }
        }

        internal UCPointOnPlaneJoint Component => m_component;

        void Reset()
        {
            base.Reset();

            // The configuration transform defaults to this object's own transform when the
            // component is added or reset.
            configurationTransform = gameObject.transform;
        }

        public async Task<xde_types.vector_double> GetPositionAsync()
        {
            // With no injected component or no client component yet, the default vector is
            // returned without calling the backend.
            if (m_component != null && m_component.ClientComponent != null)
            {
                return await m_component.GetPosition();
            }
            else
            {
                return xde_types.xde_vector_double.default_value();
            }
        }

        public async Task SetPositionAsync(xde_types.vector_double value)
        {
            if (m_component == null)
            {
                return;
            }

            await m_component.SetPosition(value);
        }

        public async Task SetVelocityAsync(Vector2 tvel, Vector3 rotvel)
        {
            if (m_component == null)
            {
                return;
            }

            await m_component.SetVelocity(tvel, rotvel);
        }

        #region UC Component for editor function

        UCPointOnPlaneJoint m_component_for_resolve;

        internal UCPointOnPlaneJoint ComponentForResolve => m_component_for_resolve;

        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            // This throws if GetComponentForResolve has not been called first.
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // Every call makes a new resolve component and drops the one made before, so
            // ComponentForResolve always refers to the latest.
            m_component_for_resolve = new UCPointOnPlaneJoint();

            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        #endregion

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only an exact generic_joint_state is accepted; a null argument throws here, and any
            // other type returns false with all fields unchanged.
            if (o.GetType() == typeof(xde_types.core.generic_joint_state))
            {
                xde_types.core.generic_joint_state state = (xde_types.core.generic_joint_state)o;

                initialPosition = new Vector2((float)state.t_position.x, (float)state.t_position.y);
                // The backend state carries angles in radians while the inspector fields are in
                // degrees; e.g. r_position.x = 1.5708 becomes about 90.
                initialAngle = UnityEngine.Mathf.Rad2Deg * state.r_position.x;
                // The reference position and angle follow the loaded state, so a loaded pose is
                // also the rest pose.
                referencePosition = initialPosition;
                referenceAngle = initialAngle;

                if (apply_velocity)
                {
                    initialTransVelocity = new Vector2((float)state.t_velocity.x, (float)state.t_velocity.y);
                    Vector3 v = (Vector3)state.r_velocity;
                    // Each of the three components is scaled from rad/s to degree/s, matching the
                    // tooltip unit of initialRotVelocity.
                    initialRotVelocity = UnityEngine.Mathf.Rad2Deg * v;
                }
                else
                {
                    // Without velocity the initial velocities are zeroed, so values left from an
                    // earlier load or from edits are dropped.
                    initialTransVelocity = Vector2.zero;
                    initialRotVelocity = Vector3.zero;
                }

                return true;
            }

            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            var state = xde_types.core.xde_generic_joint_state.default_value();
            // The return value of ApplyState is ignored, and the caller gets the offset just past
            // this state so the next record can be read from the same buffer.
            var offset_out = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return offset_out;
        }

    }
}
