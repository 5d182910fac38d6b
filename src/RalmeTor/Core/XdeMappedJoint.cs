/*
 * Models a joint whose position is an affine function of another single-DOF joint's position: the
 * controlling value times scale, times a unit factor, plus offset. MinValue, MaxValue and
 * InitialValue apply that formula to the controlling joint's own limits and start value, and
 * ConversionCoeff supplies the degree/radian factor when the two joint kinds differ. The setters
 * store each value on this behaviour and, if an injected UCMappedJoint is present, forward it
 * there and keep the offset that comes back. The state loaders write a deserialized double into
 * referencePosition.
 */
using UnityEngine;
using RalmeTor.Core.Component;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Mapped kinematic single-DOF joint component for Unity.
    /// A mapped joint is a transformation from the position of an existing joint to a set of new degrees-of-freedom.
    /// This implementation supports affine position functions with additional scale and offset fields.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Mapped Joint")]
    public class XdeMappedJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        /// <summary>
        /// Injected by Zenject; the setters still check it for null and fall back to purely local
        /// updates.
        /// </summary>
        [Inject]
        UCMappedJoint m_component;

        /// <summary>
        /// Joint axis (in configuration transform space).
        /// </summary>
        public Vector3 axis = Vector3.right;

        /// <summary>
        /// Joint scaling factor.
        /// </summary>
        public float scale = 1;

        /// <summary>
        /// Mapped joint type: translational or rotational
        /// </summary>
        public xde_types.core.mapped_joint_type mappedType;

        /// <summary>
        /// Controlling joint (ie the joint whose position will be mapped by this joint).
        /// </summary>
        public XdeUnitJoint controllingJoint;

        /// <summary>
        /// Configuration transform attached to the controlled body.
        /// </summary>
        [Tooltip("Joint center and axis are specified in this transform's space.")]
        public Transform configurationTransform;

        /// <summary>
        /// Joint position center
        /// </summary>
        public Vector3 center = new Vector3();

        /// <summary>
        /// Select this toggle to change this joint's center and axis using the 'Ctrl' key plus the left
        /// mouse button in the scene view (disable it when you're done).
        /// </summary>
        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis = false;

        /// <summary>
        /// References the offset value
        /// </summary>
        public float offset = 0;
        public float referencePosition = 0;

        /// <summary>
        /// Registration only happens when the behaviour is enabled in the hierarchy, so a disabled
        /// joint is never handed to the component; the component learns about this behaviour before
        /// the base Register receives it.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);

                Register(m_component);
            }
        }

        internal UCMappedJoint Component => m_component;

        /// <summary>
        /// Defaults the configuration transform to this object's own transform, so center and axis
        /// are read in local space until the user changes it.
        /// </summary>
        void Reset()
        {
            base.Reset();

            configurationTransform = gameObject.transform;
        }

        #region Lower Boundary/Upper Boundary/Initial Value fields

        public float MinValue
        {
            get
            {
                // Without a controlling joint this returns 0, not offset.
                if (controllingJoint == null)
                {
                    return 0;
                }

                // Stays 0 for controlling joints that are none of the three handled types, so the
                // result then reduces to offset.
                float val = 0;
                if (controllingJoint as XdePrismaticJoint != null)
                {
                    XdePrismaticJoint controllingPrismaticJoint = controllingJoint as XdePrismaticJoint;
                    // A negative scale reverses the range, so the controlling maximum becomes the
                    // lower bound; e.g. hinge range [-30, 90], scale -2, translational mapping: 90
                    // * -2 * Deg2Rad ≈ -3.14, plus offset.
                    val = scale >= 0 ? controllingPrismaticJoint.minValue : controllingPrismaticJoint.maxValue;
                }
                else if (controllingJoint as XdeHingeJoint != null)
                {
                    XdeHingeJoint controllingHingeJoint = controllingJoint as XdeHingeJoint;
                    val = scale >= 0 ? controllingHingeJoint.minValue : controllingHingeJoint.maxValue;
                }
                else if (controllingJoint as XdeHelicalJoint != null)
                {
                    XdeHelicalJoint controllingHelicalJoint = controllingJoint as XdeHelicalJoint;
                    val = scale >= 0 ? controllingHelicalJoint.minValue : controllingHelicalJoint.maxValue;
                }

                return val * scale * ConversionCoeff + offset;
            }
        }

        public float MaxValue
        {
            get
            {
                if (controllingJoint == null)
                {
                    return 0;
                }

                float val = 0;
                if (controllingJoint as XdePrismaticJoint != null)
                {
                    XdePrismaticJoint controllingPrismaticJoint = controllingJoint as XdePrismaticJoint;
                    // Mirror of MinValue: with the same hinge [-30, 90] and scale -2, the bound
                    // comes from -30, giving -30 * -2 * Deg2Rad ≈ 1.05, plus offset.
                    val = scale >= 0 ? controllingPrismaticJoint.maxValue : controllingPrismaticJoint.minValue;
                }
                else if (controllingJoint as XdeHingeJoint != null)
                {
                    XdeHingeJoint controllingHingeJoint = controllingJoint as XdeHingeJoint;
                    val = scale >= 0 ? controllingHingeJoint.maxValue : controllingHingeJoint.minValue;
                }
                else if (controllingJoint as XdeHelicalJoint != null)
                {
                    XdeHelicalJoint controllingHelicalJoint = controllingJoint as XdeHelicalJoint;
                    val = scale >= 0 ? controllingHelicalJoint.maxValue : controllingHelicalJoint.minValue;
                }

                return val * scale * ConversionCoeff + offset;
            }
        }

        public float InitialValue
        {
            get
            {
                if (controllingJoint == null)
                {
                    return 0;
                }

                // A single start value needs no min/max swap; prismatic joints supply
                // initialPosition, hinge and helical joints initialAngle.
                double val = 0;
                if (controllingJoint as XdePrismaticJoint != null)
                {
                    val = (controllingJoint as XdePrismaticJoint).initialPosition;
                }
                else if (controllingJoint as XdeHingeJoint != null)
                {
                    val = (controllingJoint as XdeHingeJoint).initialAngle;
                }
                else if (controllingJoint as XdeHelicalJoint != null)
                {
                    val = (controllingJoint as XdeHelicalJoint).initialAngle;
                }

                // E.g. prismatic initialPosition 0.5, scale 2, rotational mapping: 0.5 * 2 *
                // Rad2Deg ≈ 57.3, plus offset.
                return (float)val * scale * ConversionCoeff + offset;
            }
        }

        /// <summary>
        /// Conversion constant between rad and deg
        /// </summary>
        public float ConversionCoeff
        {
            get
            {
                float ret = 1;
                // Only mixed kinds get a factor: rotational output from a prismatic input
                // multiplies by Rad2Deg, translational output from a hinge or helical input
                // multiplies by Deg2Rad; every other pairing uses 1.
                if (mappedType == xde_types.core.mapped_joint_type.mj_rotational
                    && controllingJoint as XdePrismaticJoint != null)
                {
                    ret = UnityEngine.Mathf.Rad2Deg;
                }
                else if (mappedType == xde_types.core.mapped_joint_type.mj_translational
                    && controllingJoint as XdeHingeJoint != null)
                {
                    ret = UnityEngine.Mathf.Deg2Rad;
                }
                else if (mappedType == xde_types.core.mapped_joint_type.mj_translational
                    && controllingJoint as XdeHelicalJoint != null)
                {
                    ret = UnityEngine.Mathf.Deg2Rad;
                }

                return ret;
            }
        }

        #endregion

        #region xde::MappedJoint property GET/SET methods

        /// <summary>
        /// Set the component's controlling joint [asynchronously]
        /// </summary>
        /// <param name="controllingJoint"></param>
        /// <returns></returns>
        public async void SetControllingJoint(XdeUnitJoint controllingJoint)
        {
            // Fire-and-forget wrapper: the caller cannot await it, so it cannot see the success
            // flag or catch the argument exceptions thrown by the async version.
            await SetControllingJointAsync(controllingJoint);
        }

        /// <summary>
        /// Set the component's controlling joint [asynchronously]
        /// </summary>
        /// <param name="controllingJoint"></param>
        /// <returns></returns>
        public async Task<bool> SetControllingJointAsync(XdeUnitJoint controllingJoint)
        {
            // Both checks run before any field changes, so a rejected joint leaves the current
            // mapping untouched.
            if (controllingJoint == null)
            {
                throw new System.ArgumentNullException(name + ": A mapped joint cannot be controlled by a null joint");
            }
            if (!XdeBehaviour.EnabledInHierarchy(controllingJoint))
            {
                throw new System.ArgumentException(name + ": A mapped joint cannot be controlled by an inactive joint");
            }

            if (m_component != null)
            {
                var ret = await m_component.SetControllingJointAsync(controllingJoint);

                // The component reports success as first == 1 and returns the recomputed offset in
                // second; on failure neither controllingJoint nor offset changes.
                var success = ret.first == 1;
                if (success)
                {
                    this.controllingJoint = controllingJoint;
                    this.offset = (float)ret.second;
                }
                return success;
            }
            else
            {
                // Without a component the joint is stored unconditionally and offset is left as it
                // was.
                this.controllingJoint = controllingJoint;
                return true;
            }
        }

        /// <summary>
        /// Set the component's scale [asynchronously]
        /// </summary>
        /// <param name="newScale"></param>
        /// <returns></returns>
        public async void SetScale(float newScale)
        {
            await SetScaleAsync(newScale);
        }

        /// <summary>
        /// Set the component's scale [asynchronously]
        /// </summary>
        /// <param name="newScale"></param>
        /// <returns></returns>
        public async Task SetScaleAsync(float newScale)
        {
            // Scale is stored before the call, so it changes even when no client component exists;
            // offset is then replaced by the value the component returns.
            this.scale = newScale;
            // Unlike the other two setters, this also requires ClientComponent, so without it
            // offset is not recomputed.
            if (m_component != null && m_component.ClientComponent != null)
            {
                var ret = await m_component.SetScaleAsync(scale);
                this.offset = (float)ret;
            }
        }

        /// <summary>
        /// Set the component's offset [asynchronously]
        /// </summary>
        /// <param name="newOffset"></param>
        /// <returns></returns>
        public async void SetOffset(float newOffset)
        {
            await SetOffsetAsync(newOffset);
        }

        /// <summary>
        /// Set the component's offset [asynchronously]
        /// </summary>
        /// <param name="newOffset"></param>
        /// <returns></returns>
        public async Task SetOffsetAsync(float newOffset)
        {
            // Stored locally first; whatever the component does with it, the local value stays the
            // new one.
            this.offset = newOffset;
            if (m_component != null)
            {
                await m_component.SetOffsetAsync(offset);
            }
        }
        #endregion

        #region UC Component for editor function

        /// <summary>
        /// Created only by GetComponentForResolve and null before that, so that method must be
        /// called before GetClientComponentForResolve.
        /// </summary>
        UCMappedJoint m_component_for_resolve;

        internal UCMappedJoint ComponentForResolve => m_component_for_resolve;

        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // Each call discards the previous instance and registers a fresh one with this
            // behaviour.
            m_component_for_resolve = new UCMappedJoint();

            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        #endregion

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Exact type match: only a boxed double is accepted; anything else returns false and
            // leaves referencePosition unchanged.
            if (o.GetType() == typeof(double))
            {
                var state = (double)o;

                // Rotational states are converted from radians to degrees; e.g. 1.5708 becomes
                // about 90. Translational states are stored as given.
                var coeff = mappedType == xde_types.core.mapped_joint_type.mj_rotational ? UnityEngine.Mathf.Rad2Deg : 1.0f;

                this.referencePosition = (float)state * coeff;

                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            double state = 0d;
            // Here offset is the byte position in src, not the mapping offset field; the returned
            // position lets the caller continue reading after this double, and ApplyState's result
            // is ignored.
            var offset_out = xde_types.xde_double.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return offset_out;
        }

    }
}
