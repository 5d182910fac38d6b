using UnityEngine;
using System;
using RalmeTor.Core.Component;
using xde_types;
using xde;
using System.Threading.Tasks;

namespace RalmeTor.Core
{
    /*! \brief Behaviour for the line on plane joint (i.e. self aligning) with 2 transitive and 2 rotational degrees of freedom.
     * 
     * \remark This joint maintains a line defined with respect to body 1 parallel to the X axis of body 2.
     */
    [AddComponentMenu("XDE/Joints/Xde Line On Plane Joint")]
    public class XdeLineOnPlaneJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        #region INTERNALS

#pragma warning disable 0108
        [Zenject.Inject]
        UCLineOnPlaneJoint m_component;
#pragma warning restore 0108

        // Associated config view
        public Transform configurationTransform;

        [Zenject.Inject]
        void Register()
        {
            // Bind the identifier of the internal object instance to its client component if relevant
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);

                // Also stores the component as the base joint component, so Joint and
                // JointComponent work.
                Register(m_component);
            }
        }

        // Accessor for internal server and client components
        internal UCLineOnPlaneJoint Component { get { return m_component; } }

        // Automatically add missing components
        void Reset()
        {
            base.Reset();
            // By default the configuration view is this object's own transform.
            configurationTransform = gameObject.transform;
        }
        #endregion

        #region INSPECTOR ATTRIBUTES

        public Vector2 referencePositions = Vector2.zero;
        public Vector2 referenceAngles = Vector2.zero;

        public Vector2 initialPositions = Vector2.zero;

        public Vector2 initialAngles = Vector2.zero;

        public Vector2 initialTransVelocity = Vector2.zero;

        [Tooltip("[degree/s]")]
        public Vector2 initialRotVelocity = Vector2.zero;

        /*! Line angle with respect to the X axis of the frame of body 2. */
        [Tooltip("angle of the line on the plane frame, in degrees")]
        public float lineAngleOnPlane = 0.0f;

        /*! Flag to enable the damper of velocities. */
        public bool useDamping;

        /*! Linear damping coefficient to dampen translational velocities. */
        public float linearDamping = 0.0f;

        /*! Angular damping coefficient to dampen angular velocities. */
        public float angularDamping = 0.0f;

        #endregion

        #region RALMETOR INTERNALS

        public async Task<Vector4> GetPositionAsync()
        {
            if (m_component == null)
                return Vector4.zero;
            // Returns zero, the same as a real zero configuration, when the client is not
            // connected.
            if (m_component.ClientComponent == null)
                return Vector4.zero;

            return await m_component.GetPosition();
        }

        public async Task SetPositionAsync(Vector2 tpos, Vector2 rotpos)
        {
            if (m_component == null)
                return;

            await m_component.SetPosition(tpos, rotpos);
        }

        public async Task SetVelocityAsync(Vector2 tvel, Vector2 rotvel)
        {
            if (m_component == null)
                return;

            await m_component.SetVelocity(tvel, rotvel);
        }

        // Transient component created for inspector purpose (ghost)
        // to resolve the editor joint attributes.

        UCLineOnPlaneJoint m_component_for_resolve;
        internal UCLineOnPlaneJoint ComponentForResolve { get { return m_component_for_resolve; } }
        override public xde.client.IClientComponent GetClientComponentForResolve() { return m_component_for_resolve.ClientComponent; }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // A fresh ghost component is built on every call, replacing any previous one.
            m_component_for_resolve = new UCLineOnPlaneJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public bool ApplyState(System.Object o, bool apply_velocity)
        {
            if (o.GetType() == typeof(xde_types.core.generic_joint_state))
            {
                xde_types.core.generic_joint_state state = (xde_types.core.generic_joint_state)o;
                initialPositions = new Vector2 ((float)state.t_position.x, (float)state.t_position.y);
                // The state is in radians, while the inspector fields are in degrees.
                initialAngles = Mathf.Rad2Deg * new Vector2((float)state.r_position.x, (float)state.r_position.y);

                // The loaded configuration also becomes the reference, so no spring offset is
                // introduced.
                referencePositions = initialPositions;
                referenceAngles = initialAngles;

                if (apply_velocity)
                {
                    initialTransVelocity = new Vector2((float)state.t_velocity.x, (float)state.t_velocity.y);
                    initialRotVelocity = Mathf.Rad2Deg * new Vector2((float)state.r_velocity.x, (float)state.r_velocity.y);
                }
                else
                {
                    // Velocities are cleared when not applied so that stale values from a previous
                    // state are not kept.
                    initialTransVelocity = Vector2.zero;
                    initialRotVelocity = Vector2.zero;
                }

                return true;
            }

            return false;
        }

        public Int32 ApplySerializedState(Byte[] src, Int32 offset, bool apply_velocity)
        {
            xde_types.core.generic_joint_state state = xde_types.core.xde_generic_joint_state.default_value();
            Int32 n = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return n;
        }
        #endregion
    }
}
