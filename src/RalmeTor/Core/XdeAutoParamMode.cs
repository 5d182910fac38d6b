/*
 * Joint behaviour backed by an injected UCAutoParamMode. It registers itself with that component
 * after injection and forwards position and velocity commands to the component's client. A second,
 * separately built component serves resolve requests.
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
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Auto Param Mode")]
    public class XdeAutoParamMode : XdeJoint, IXdeEditorBehaviour
    {
        [Inject]
        private UCAutoParamMode m_component;

        private UCAutoParamMode m_component_for_resolve;

        public override IUnityComponent UnityComponent => m_component;


        /// <summary>
        /// Zenject calls [Inject] methods after injecting fields, so m_component is already set
        /// here; objects disabled in the hierarchy are left unregistered.
        /// </summary>
        [Inject]
        void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                Register(m_component);
            }
        }

        internal UCAutoParamMode Component { get => m_component;}

        public new void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// This async void wrapper is for callers that cannot await, such as Unity events; its
        /// exceptions cannot be caught by the caller.
        /// </summary>
        public async void SetPosition(Displacement value)
        {
            await SetPositionAsync(value);
        }

        public async Task SetPositionAsync(Displacement value)
        {
            // Commands are dropped silently when no component was injected.
            if (m_component != null)
            {
                await m_component.ClientComponent.call_setPositionAsync(Displacementd.CastAndNormalize(value));
            }
        }

        public async void SetVelocity(Twist value)
        {
            await SetVelocityAsync(value);
        }

        public async Task SetVelocityAsync(Twist value)
        {
            if (m_component != null)
            {
                await m_component.ClientComponent.call_setVelocityAsync(value);
            }
        }

        internal UCAutoParamMode ComponentForResolve { get => m_component_for_resolve; }

        /// <summary>
        /// Reads the component built by GetComponentForResolve, so that method has to run first.
        /// </summary>
        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCAutoParamMode();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
    }
}
