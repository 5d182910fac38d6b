using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using xde.client;
using xde.unity.math;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Leaves the child body free in space (six degrees of freedom) relative to its parent.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Free Joint")]
    public class XdeFreeJoint : XdeJoint, IXdeEditorBehaviour
    {
        [Inject]
        UCFreeJoint m_component;

        [Tooltip("Initial velocity of the child body")]
        public Twist velocity;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                base.Register(m_component);
            }
        }

        void Reset()
        {
            base.Reset();
        }

        private bool HasComponent => m_component != null && m_component.ClientComponent != null;

        /// <summary>
        /// Moves the child body to this pose in the simulation frame; before the simulation runs
        /// the transform is moved instead.
        /// </summary>
        public async Task SetPositionAsync(Displacement value)
        {
            if (HasComponent)
                await m_component.ClientComponent.call_setPositionAsync(Displacementd.CastAndNormalize(value));
            else if (ChildBody != null)
                value.ToTransformWorld(ChildBody.transform);
        }

        #region UC Component for editor function
        UCFreeJoint m_component_for_resolve;

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCFreeJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public override IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }
        #endregion
    }
}
