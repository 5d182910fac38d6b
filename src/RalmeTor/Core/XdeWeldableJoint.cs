using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;
using xde_types.core;
using System.Threading.Tasks;
using System.Collections;
using xde.unity;
using xde.unity.math;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core
{
    /// <summary>
    /// Represent an XDE weldable joint component
    /// </summary>


    [AddComponentMenu("XDE/Joints/Xde Weldable joint")]
    public class XdeWeldableJoint : XdeJoint, IXdeStateSaver, IXdeStateLoader, IXdeEditorBehaviour
    {
        /// <summary>
        /// Weld this joint at start
        /// </summary>
        public bool weldAtStart;

        /// <summary>
        /// use damping for forces resolution
        /// </summary>
        public bool useDamping;

        /// <summary>
        /// translation damping (<1: no response)
        /// </summary>
        public double translationDamping;

        /// <summary>
        /// rotation damping (<1: no response)
        /// </summary>
        public double rotationDamping;

        /// <summary>
        /// Specify an initial twist for the linked rigid body
        /// </summary>
        public Twist initialVelocity;

        /// <summary>
        /// Injected by Zenject; HasComponent also requires the client component to exist.
        /// </summary>
        [Inject]
        private UCWeldableJoint m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                // The base joint is registered only when this component is active in the
                // hierarchy.
                base.Register(m_component);
            }
        }

        internal UCWeldableJoint Component => m_component;

        /// <summary>
        /// Separate component created on demand by GetComponentForResolve, not the injected one.
        /// </summary>
        private UCWeldableJoint m_component_for_resolve;

        // Menu item
        void Reset()
        {
            base.Reset();
        }


        /// <summary>
        /// Weld a joint
        /// </summary>
        public async void Weld()
        {
            await WeldAsync();
        }
        /// <summary>
        /// Weld a joint asynchronously
        /// </summary>
        /// <returns></returns>
        public async Task<bool> WeldAsync()
        {
            if (HasComponent)
            {
                return await m_component.WeldAsync();
            }
            else
            {
                // Before the client component exists, welding only sets the start flag and reports
                // success.
                weldAtStart = true;
                return true;
            }
        }

        /// <summary>
        /// Weld joint Coroutine
        /// </summary>
        /// <returns></returns>
        public IEnumerator WeldCoroutine()
        {
            // No HasComponent guard, unlike UnweldCoroutine; this throws when the component is
            // missing.
            yield return m_component.ClientComponent.call_weldAsync();
        }

        /// <summary>
        /// Unweld a joint
        /// </summary>
        public async void Unweld()
        {
            await UnweldAsync();
        }

        /// <summary>
        /// Unweld a joint asynchronously
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UnweldAsync()
        {
            if (HasComponent)
            {
                return await m_component.UnweldAsync();
            }
            else
            {
                weldAtStart = false;
                return true;
            }
        }
        /// <summary>
        /// Unweld joint Coroutine
        /// </summary>
        /// <returns></returns>
        public IEnumerator UnweldCoroutine()
        {
            if (HasComponent)
            {
                yield return m_component.ClientComponent.call_unweldAsync();
            }
            // Yielded on both paths so the coroutine always produces a final value.
            yield return true;
        }

        /// <summary>
        /// Test if a joint is welded
        /// </summary>
        /// <returns></returns>
        public async Task<bool> WeldedAsync()
        {
            if (HasComponent)
            {
                return await m_component.WeldedAsync();
            }
            else
            {
                // Without a component, the requested start state stands in for the live state.
                return weldAtStart;
            }

        }


        /// <summary>
        /// reweld the joint (synchronous version).
        /// </summary>
        /// <param name="rb">Linked rigid body</param>
        public async void Reweld(XdeRigidBody rb)
        {
            await ReweldAsync(rb);
        }

        /// <summary>
        /// Reweld the joint (asynchronous version).
        /// </summary>
        /// <param name="rb">Linked rigid body</param>
        public async Task ReweldAsync(XdeRigidBody rb)
        {
            if (!HasComponent)
            {
                // Offline, the parent is taken at once; online, only after the engine confirms.
                parentBody = rb;
            }
            else if (await m_component.ReweldAsync(rb))
            {
                parentBody = rb;
            }
        }

        /// <summary>
        /// Reweld joint Coroutine
        /// </summary>
        /// <param name="rb"></param>
        /// <returns></returns>
        public IEnumerator ReweldCoroutine(XdeRigidBody rb)
        {
            // Needs a live component and a non-null rb with a component; there are no guards.
            yield return m_component.ClientComponent.call_reweldAsync(rb.Component.getId());
        }


        /// <summary>
        /// Set a new parent (synchronous version).
        /// </summary>
        /// <param name="rb">Joint parent</param>
        public async void SetParent(XdeRigidBody rb)
        {
            await SetParentAsync(rb);
        }

        /// <summary>
        /// Set a new parent (asynchronous version).
        /// </summary>
        /// <param name="rb">Joint parent</param>
        public async Task SetParentAsync(XdeRigidBody rb)
        {
            // Unlike ReweldAsync, SetParentAsync does nothing when there is no component.
            var _res = HasComponent;

            if (_res)
            {
                _res = await m_component.SetParentAsync(rb);
            }

            if (_res)
            {
                parentBody = rb;
            }
        }


        /// <summary>
        /// Set the weldable joint position in the simulation frame
        /// </summary>
        /// <param name="value"></param>
        public async void SetPosition(Displacement value)
        {
            await SetPositionAsync(value);
        }

        /// <summary>
        /// Asynchronously set the weldable joint position in the simulation frame
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetPositionAsync(Displacement value)
        {
            if (HasComponent)
            {
                // Converted to the double type and normalized before being sent.
                await m_component.ClientComponent.call_setPositionAsync(Displacementd.CastAndNormalize(value));
            }
        }

        /// <summary>
        /// Asynchronously set the weldable joint position in the simulation frame
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetPositionAsync(Displacementd value)
        {
            if (HasComponent)
            {
                await m_component.ClientComponent.call_setPositionAsync(value);
            }
        }

        /// <summary>
        /// Set the weldable joint position relative to its parent
        /// </summary>
        /// <param name="value"></param>
        public async void SetRelativePosition(Displacement value)
        {
            await SetRelativePositionAsync(value);
        }

        /// <summary>
        /// Asynchronously set the weldable joint position to its parent
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetRelativePositionAsync(Displacement value)
        {
            if (HasComponent)
            {
                await m_component.ClientComponent.call_setRelativePositionAsync(Displacementd.CastAndNormalize(value));
            }
        }

        /// <summary>
        /// Set the weldable joint velocity
        /// </summary>
        /// <param name="value"></param>
        public async void SetVelocity(Twist value)
        {
            await SetVelocityAsync(value);
        }

        /// <summary>
        /// Asynchronously set the weldable joint velocity
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetVelocityAsync(Twist value)
        {
            if (HasComponent)
            {
                await m_component.ClientComponent.call_setVelocityAsync(value);
            }
        }

        /// <summary>
        /// enable/disable the damping (synchronous version).
        /// </summary>
        /// <param name="value">enabled if value = true</param>
        public async void EnableDamping(bool value)
        {
            await EnableDampingAsync(value);
        }

        /// <summary>
        /// enable/disable the damping (asynchronous version).
        /// </summary>
        /// <param name="value">enabled if value = true</param>
        public async Task EnableDampingAsync(bool value)
        {
            // Offline, the flag is stored for later; online, it is stored only if the engine
            // accepts it.
            if (m_component != null && m_component.ClientComponent != null)
            {
                if (await m_component.ClientComponent.call_enableDampingAsync(value))
                {
                    useDamping = value;
                }
            }
            else
            {
                useDamping = value;
            }
        }

        /// <summary>
        /// Set the damping gains (synchronous version).
        /// </summary>
        /// <param name="translationDamping"></param>
        /// <param name="rotationDamping"></param>
        public async void SetDampingGains(double translationDamping, double rotationDamping)
        {
            await SetDampingGainsAsync(translationDamping, rotationDamping);
        }

        /// <summary>
        /// Set the damping gains (asynchronous version).
        /// </summary>
        /// <param name="translationDamping"></param>
        /// <param name="rotationDamping"></param>
        public async Task SetDampingGainsAsync(double translationDamping, double rotationDamping)
        {
            // Same pattern: stored directly offline, otherwise only after the engine confirms.
            if (m_component != null && m_component.ClientComponent != null)
            {
                if (await m_component.ClientComponent.call_setDampingGainsAsync(translationDamping,
                                                                                rotationDamping))
                {
                    this.translationDamping = translationDamping;
                    this.rotationDamping = rotationDamping;
                }
            }
            else
            {
                this.translationDamping = translationDamping;
                this.rotationDamping = rotationDamping;
            }
        }

        private bool HasComponent => m_component != null && m_component.ClientComponent != null;


        public bool ApplyState(object o, bool apply_velocity)
        {
            if (o.GetType() == typeof(weld_joint_state))
            {
                var _state = (weld_joint_state)o;

                weldAtStart = _state.welded;

                // Velocity is restored only when the caller asks for it; the welded flag is always
                // restored.
                if (apply_velocity)
                {
                    initialVelocity = _state.velocity;
                }

                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocities)
        {
            var _state = xde_weld_joint_state.default_value();
            var _res = xde_weld_joint_state.deserialize(src, ref _state, offset);
            ApplyState(_state, apply_velocities);
            return _res;
        }

        public byte[] SaveState()
        {
            // Zero means no parent, matching the check when loading; instance IDs only match
            // within the same running session.
            int bodyId = (parentBody != null) ? parentBody.GetInstanceID() : 0;
            // Buffer sized by the serializer for exactly one int.
            byte[] bytes = new byte[xde_types.xde_int.size(ref bodyId)];
            xde_types.xde_int.serialize(bytes, bodyId, 0);

            return bytes;

        }

        public int ApplySerializedUnityState(byte[] src, int offset, bool apply_velocity)
        {
            int bodyId = 0;
            var _res = xde_types.xde_int.deserialize(src, ref bodyId, offset);

            // A saved zero clears the parent.
            if (bodyId == 0)
            {
                parentBody = null;
            }
            else
            {
                // Linear search of every rigid body in the scene for the saved instance ID.
                var rbs = GameObject.FindObjectsByType<XdeRigidBody>(FindObjectsSortMode.None);
                foreach (var rb in rbs)
                {
                    if (rb.GetInstanceID() == bodyId)
                    {
                        parentBody = rb;
                        break;
                    }
                }
                // parentBody is not cleared before the search, so an earlier value stays in place
                // and this warning is skipped when there is no match.
                if (parentBody == null)
                {
                    Debug.LogWarning("Tried to find parent body of weldable joint when loading state but failed", this);
                }
            }

            // The deserializer result is returned even when no body matched.
            return _res;


        }

        internal UCWeldableJoint ComponentForResolve => m_component_for_resolve;

        public override IClientComponent GetClientComponentForResolve()
        {
            // Throws if GetComponentForResolve has not been called first.
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // A new component is created on every call, replacing the previous one.
            m_component_for_resolve = new UCWeldableJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
    }
}
