using UnityEngine;
using RalmeTor.Core.Component;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Point-on-line joint component for Unity.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Point On Line Joint")]
    public class XdePointOnLineJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        UCPointOnLineJoint m_component;

        /// <summary>
        /// Configuration transform.<br/>
        /// If specified, the local x-axis of the 'parent' frame is attached to the 'parent' body and
        /// user-specified relative to the 'parent' local frame.
        ///
        /// Otherwise, if the 'configurationTransform' is not specified, the axis joint is specified
        /// in the local frame of body 'parent'.
        /// 
        /// If no transform is specified for the 'child' frame, the 'child' frame is automatically
        /// created so that its origin is at the same location as the 'parent' frame and its z-axis
        /// is aligned with the specified plane normal.
        /// 
        /// If no transform is specified for the 'parent' frame, the 'parent' frame is set to the identity
        /// transformation.
        /// </summary>
        [Tooltip("Joint axis is specified in this transform's space")]
        public Transform configurationTransform;

        /// <summary>
        /// Joint direction axis
        /// </summary>
        public Vector3 axis = Vector3.right;

        /// <summary>
        /// Joint center
        /// </summary>
        public Vector3 center = new Vector3();

        /// <summary>
        /// Select this toggle to change this joint's center and axis using the 'Ctrl' key plus the left
        /// mouse button in the scene view (disable it when you're done).
        /// </summary>
        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis = false;

        /// <summary>
        /// References the positional offset
        /// </summary>
        public double referencePosition = 0;

        /// <summary>
        /// Initial positional offset of the body
        /// </summary>
        public double initialPosition = 0;

        /// <summary>
        /// Initial translational velocity
        /// </summary>
        public double initialTransVelocity = 0;

        /// <summary>
        /// Initial rotational velocity of the body (in [degree/s])
        /// </summary>
        [Tooltip("[degree/s]")]
        public Vector3 initialRotVelocity = Vector3.zero;

        /// <summary>
        /// Specifies if damping is applied to the point-on-line joint
        /// </summary>
        public bool useDamping = false;

        /// <summary>
        /// Damping value for translational joint motion
        /// </summary>
        public float translationDamping = 0;

        /// <summary>
        /// The prismatic limits are hidden from the inspector; minimum -1 and maximum 1 are the
        /// defaults, each enabled by its own flag.
        /// </summary>
        [HideInInspector]
        public bool useMinPrismatic = false;
        [HideInInspector]
        public double minValuePrismatic = -1;

        [HideInInspector]
        public bool useMaxPrismatic = false;
        [HideInInspector]
        public double maxValuePrismatic = 1;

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

        internal UCPointOnLineJoint Component => m_component;

        void Reset()
        {
            base.Reset();

            configurationTransform = gameObject.transform;
        }

        public async Task<xde_types.core.generic_joint_position> GetPositionAsync()
        {
            // Both the injected component and its client component must exist; otherwise a default
            // position is returned without a backend call.
            if (m_component != null && m_component.ClientComponent != null)
            {
                return await m_component.GetPosition();
            }
            else
            {
                return xde_types.core.xde_generic_joint_position.default_value();
            }
        }

        public async Task SetPositionAsync(double tpos, Quaternion rpos)
        {
            if (m_component == null)
            {
                return;
            }

            await m_component.SetPosition(tpos, rpos);
        }

        public async Task SetVelocityAsync(double tvel, Vector3 rvel)
        {
            if (m_component == null)
            {
                return;
            }

            await m_component.SetVelocity(tvel, rvel);
        }

        #region UC Component for editor function

        UCPointOnLineJoint m_component_for_resolve;

        internal UCPointOnLineJoint ComponentForResolve => m_component_for_resolve;

        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // Each call replaces the previous resolve component.
            m_component_for_resolve = new UCPointOnLineJoint();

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

                // Only the x component of the translational state is used; the line joint has one
                // translational coordinate.
                initialPosition = state.t_position.x;
                // The reference position follows the loaded position, so the loaded pose becomes
                // the rest pose.
                referencePosition = initialPosition;

                if (apply_velocity)
                {
                    // Only the translational velocity is loaded; initialRotVelocity is never
                    // changed by a state load, whatever apply_velocity is.
                    initialTransVelocity = state.t_velocity.x;
                }
                else
                {
                    // Without velocity the translational velocity is zeroed so an earlier value
                    // does not survive the load.
                    initialTransVelocity = 0d;
                }

                return true;
            }

            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            var state = xde_types.core.xde_generic_joint_state.default_value();
            // The caller gets the offset just past this state so the next record can be read from
            // the same buffer.
            var offset_out = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return offset_out;
        }

    }
}
