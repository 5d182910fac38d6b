/*
 * Snake-joint behaviour whose axis and two controlling hinge joints are set as public fields. When
 * enabled in the hierarchy, it registers itself with its injected UCSnakeJoint and then passes
 * that component to the base joint. For editor resolution it creates and registers a separate
 * UCSnakeJoint and returns that one's client component.
 */
using UnityEngine;
using RalmeTor.Core.Component;
using xde.client;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Couples two hinge joints so that their axes stay on a snake-like chain around an axis.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Snake Joint")]
    public class XdeSnakeJoint : XdeJoint, IXdeEditorBehaviour
    {
        [Inject]
        UCSnakeJoint m_component;

        public Vector3 axis = Vector3.up;
        /// <summary>
        /// This class never reads these two hinge references or axis itself; they are exposed for
        /// the UCSnakeJoint the behaviour registers with.
        /// </summary>
        public XdeHingeJoint firstControllingJoint;
        public XdeHingeJoint secondControllingJoint;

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
        UCSnakeJoint m_component_for_resolve;

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCSnakeJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// Returns the client component of the UCSnakeJoint last built by GetComponentForResolve,
        /// which must have been called before this.
        /// </summary>
        public override IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }
        #endregion
    }
}
