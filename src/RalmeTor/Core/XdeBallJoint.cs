/*
 * Ball joint behaviour that holds the joint's editable setup: the center in
 * configurationTransform's space, damping and initial velocity. It registers an injected
 * UCBallJoint after injection and forwards position, velocity and damping changes to it. When no
 * client is connected, setters update the local fields directly; otherwise they update them only
 * after the client accepts the change. Saved joint states can be applied to initialVelocity either
 * as objects or from a byte buffer.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde_types.common;
using xde_types.core;
using RalmeTor.Core.Component;

using static RalmeTor.Core.Component.UCExtensions;
using static xde.unity.math.Vector3d;
using xde.unity.math;

using UUID = RalmeTor.Core.UUID;
using static RalmeTor.Core.Component.UCError;
using xde;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Ball Joint")]
    public class XdeBallJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        private UCBallJoint m_component;

        [Tooltip("Joint center is specified in this transform's space")]
        public Transform configurationTransform;

        public bool useDamping = true;

        public Vector3 center;

        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis;

        [Tooltip("[degree/s]")]
        public Vector3 initialVelocity;
        public double rotationDamping = 0f;



        private UCBallJoint m_component_for_resolve;

        [Inject]
        void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                Register(m_component);
            }
        }

        internal UCBallJoint Component { get => m_component; }

        public override bool IsAlwaysReduced()
        {
            return false;
        }

        /// <summary>
        /// The joint counts as having reduced features only when a nonzero rotation damping is set.
        /// </summary>
        public override bool HasReducedFeatures()
        {
            return rotationDamping != 0;
        }

        private new void Reset()
        {            
            base.Reset();

            // Reset puts the configuration frame on this GameObject, so center defaults to its
            // local coordinates.
            configurationTransform = gameObject.transform;
        }

        public async Task<Quaternion> GetPositionAsync()
        {
            // Identity is returned when the component or its client is absent.
            Quaternion position = Quaternion.identity;
            if (m_component != null && m_component.ClientComponent != null)
            {
                position = await m_component.GetPosition();
            }
            return position;
        }

        public async void SetPosition(Quaternion value)
        {
            await SetPositionAsync(value);
        }

        public async Task SetPositionAsync(Quaternion value)
        {
            await m_component.SetPosition(xde.unity.math.Quaterniond.CastAndNormalize(value));
        }

        public async void SetVelocities(Vector3 value)
        {
            await SetVelocitiesAsync(value);
        }

        public async Task SetVelocitiesAsync(Vector3 value)
        {
            await m_component.SetVelocities(value);
        }

        public async Task<bool> SetUseDampingAsync(bool enabled)
        {
            // Offline the flag is just stored. Online it is stored only when the client call
            // returns true, and false is returned otherwise.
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

        public async void SetDamping(double value)
        {
            await SetDampingAsync(value);
        }

        public async Task SetDampingAsync(double value)
        {
            // Damping follows the same rule, but here success means the client call returned 0; on
            // any other result the field is kept and nothing is reported.
            if (!HasComponent)
            {
                rotationDamping = (float)value;
            }
            else if (await m_component.ClientComponent.call_setDampingAsync(value) == 0)
            {
                rotationDamping = (float)value;
            }
        }

        bool HasComponent
        {
            // Connected means both the injected component and its client component exist.
            get { return Component != null && Component.ClientComponent != null; }
        }
     
        internal UCBallJoint ComponentForResolve { get => m_component_for_resolve; }

        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCBallJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only an object whose runtime type is exactly ball_joint_state is applied; anything
            // else returns false and leaves initialVelocity unchanged.
            if (o.GetType() == typeof(ball_joint_state))
            {
                ball_joint_state state = (ball_joint_state)o;
                if (apply_velocity)
                {
                    var velocity = (Vector3)state.velocity;
                    // State velocity is converted from radians to degrees per second to match
                    // initialVelocity: (π, 0, 0) becomes (180, 0, 0).
                    initialVelocity = velocity * Mathf.Rad2Deg;
                }
                else
                {
                    // Without velocity the joint restarts at rest rather than keeping the old
                    // initial velocity.
                    initialVelocity = Vector3.zero;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            ball_joint_state state = xde_ball_joint_state.default_value();
            // Deserializes starting at offset and returns the number of bytes consumed, so a
            // caller can step through a buffer of consecutive states; the result of ApplyState is
            // not used.
            int nbBytes = xde_ball_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return nbBytes;
        }

    }
}
