/*
 * Binds a parametric hand skeleton to its injected UCParametricHand for runtime use, while editor
 * resolution builds its own freshly registered instances. The hand parameters are the sole resolve
 * dependency. A morphology update goes parameters first, then the client rebuild, then a collider
 * refetch.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Hand
{
    using Component;
    using Device;

    using XdeSharedClient;

    [AddComponentMenu("XDE/Hand/Xde Parametric Hand")]
    public class XdeParametricHand : XdeSkeleton, IXdeEditorBehaviour
    {

        [Inject]
        private UCParametricHand m_component;
        /// <summary>
        /// Separate from the injected m_component; both GetComponentForResolve and
        /// GetSuperComponentForResolve overwrite it with a new registered instance.
        /// </summary>
        private UCParametricHand m_component_for_resolve;
        internal UCParametricHand ComponentForResolve { get { return this.m_component_for_resolve; } }
        public IUnityEditorComponent GetComponentForResolve()
        {
            this.m_component_for_resolve = new UCParametricHand();
            this.m_component_for_resolve.RegisterBehaviour(this);
            return this.m_component_for_resolve;
        }
        /// <summary>
        /// Reads from the last instance created by either resolve method, which must therefore have
        /// run before this call.
        /// </summary>
        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return this.m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            // Only a behaviour enabled in the hierarchy at injection time registers with its
            // component.
            if (XdeBehaviour.EnabledInHierarchy(this))
                this.m_component.RegisterBehaviour(this);
        }

        public XdeHandParameters parameters;

        public override xde.client.core.Skeleton Skeleton { get { return m_component.skeleton_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }
        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            this.m_component_for_resolve = new UCParametricHand();
            this.m_component_for_resolve.RegisterBehaviour(this);
            return this.m_component_for_resolve;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            return new RalmeTor.Core.IXdeEditorBehaviour[] {
                this.parameters
            };
        }

        /// <summary>
        /// Editor defaults: the parameters from the same GameObject, a new lit material and a mesh
        /// resolution of 20.
        /// </summary>
        public void Reset()
        {
            parameters = GetComponent<XdeHandParameters>();
            meshMaterial = new Material(xde.unity.utils.XdeShaderCompat.FindLit());
            meshRes = 20;
        }

        public override async Task UpdateMorphologyAsync()
        {
            if(m_component != null && m_component.ClientComponent != null)
            {
                // Order matters: the parameters reach the client before the morphology rebuild,
                // and the colliders are fetched only after it. parameters is used without a null
                // check.
                await parameters.Component.UpdateParamsAsync();
                await m_component.ClientComponent.call_updateMorphologyAsync();
                await base.FetchCollidersNetworkAsync();
            }
        }
    }
}
