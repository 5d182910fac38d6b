/*
 * Upper-body humanoid behaviour. When enabled in the hierarchy, its injected UCUpperBody registers
 * it, and Skeleton, Humanoid and UnityComponent all read from that injected component. Editor
 * resolution builds a separate UCUpperBody; both resolve methods write the same field, so the last
 * call wins, and the morphological parameters are listed as its only dependency. A morphology
 * update pushes the parameters, asks the client component to rebuild, then re-reads colliders, in
 * that order.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Human.Component;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human
{
    /// <summary>
    /// Upper human body (the lower body's sibling), built from its morphological parameters.
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde UpperBody")]
    public class XdeUpperBody : XdeHumanoid, IXdeEditorBehaviour
    {
        public XdeMorphologicalParameters parameters;

        /// <summary>
        /// Use internal finger phalange or external phalange.
        /// </summary>
        public bool useInternalHands = true;

        [Inject]
        UCUpperBody m_component;

        UCUpperBody m_component_for_resolve;
        /// <summary>
        /// Null until GetComponentForResolve or GetSuperComponentForResolve has run; afterwards it
        /// is whichever of them ran last.
        /// </summary>
        internal UCUpperBody ComponentForResolve => m_component_for_resolve;

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCUpperBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /// <summary>
        /// These forward to the injected component, so they are only usable after Zenject has
        /// injected m_component.
        /// </summary>
        public override xde.client.core.Skeleton Skeleton { get => m_component.skeleton_component; }
        public override xde.client.core.Humanoid Humanoid { get => m_component.humanoid_component; }
        public override IUnityComponent UnityComponent => m_component;

        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            // Same construction as GetComponentForResolve. Each call replaces
            // m_component_for_resolve, so GetClientComponentForResolve then refers to this newest
            // one.
            m_component_for_resolve = new UCUpperBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            // parameters is whatever Reset or the inspector set. GetComponent gives null when the
            // GameObject has no XdeMorphologicalParameters, and the array then holds that null.
            return new IXdeEditorBehaviour[] { parameters };
        }

        public void Reset()
        {
            parameters = GetComponent<XdeMorphologicalParameters>();
            // Unity calls Reset when the component is added or reset in the editor. This sets a
            // Diffuse-based lit material and meshRes 20 as defaults.
            meshMaterial = new Material(xde.unity.utils.XdeShaderCompat.FindLit("Diffuse"));
            meshRes = 20;
        }

        /// <summary>
        /// Parameters first, then the morphology rebuilt from them, then the colliders fetched
        /// back; nothing happens without a client component.
        /// </summary>
        public override async Task UpdateMorphologyAsync()
        {
            if (m_component != null && m_component.ClientComponent != null)
            {
                // Without parameters the upload is skipped, but the morphology update and collider
                // fetch still run.
                if (parameters != null)
                    await parameters.Component.UpdateParamsAsync();
                // useInternalHands is read at call time, so changing it only takes effect on the
                // next update.
                await m_component.ClientComponent.call_updateMorphologyAsync(useInternalHands);
                await FetchCollidersNetworkAsync();
            }
        }
    }
}
