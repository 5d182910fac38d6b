/*
 * Fixed-joint behaviour that takes part in setup only when enabled in the hierarchy. After Zenject
 * injects its UCFixedJoint, it registers itself with that component and then hands the component
 * to the base joint. For editor resolution it builds a separate UCFixedJoint of its own and
 * exposes that one's client component.
 */
using UnityEngine;
using RalmeTor.Core.Component;
using xde.client;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Fixes the child body to its parent body (or to the world) where it stands at start.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Fixed Joint")]
    public class XdeFixedJoint : XdeJoint, IXdeEditorBehaviour
    {
        [Inject]
        UCFixedJoint m_component;

        [Tooltip("Solve the joint with Lagrange multipliers")]
        public bool useMultiplier = false;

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

        #region UC Component for editor function
        UCFixedJoint m_component_for_resolve;

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCFixedJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// Reads the component built by GetComponentForResolve, so that method has to run first.
        /// Until it does, m_component_for_resolve is null.
        /// </summary>
        public override IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }
        #endregion
    }
}
