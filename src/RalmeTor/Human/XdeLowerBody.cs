/*
 * Unity behaviour for a lower-body humanoid that hands the XdeHumanoid base the skeleton and
 * humanoid of an injected UCLowerBody component. At runtime injection fills m_component and then
 * calls Register; in the editor GetComponentForResolve or GetSuperComponentForResolve builds a
 * separate UCLowerBody kept in m_component_for_resolve. A morphology update first pushes the
 * sibling morphological parameters, then asks the client component to update the morphology, then
 * refetches colliders.
 */
using System;
using System.Threading.Tasks;

// ZENJECT
using Zenject;

// XSM
using xde.client;
using xde.client.core;

// XDE
using RalmeTor.Core;
using RalmeTor.Core.Component;

using RalmeTor.Human.Component;

namespace RalmeTor.Human {
    [UnityEngine.AddComponentMenu("XDE/Human/Xde LowerBody")]
    public class XdeLowerBody : XdeHumanoid, IXdeEditorBehaviour {     
        // component injected
        [Inject] private UCLowerBody m_component;

        // editor
        private UCLowerBody m_component_for_resolve;
        internal UCLowerBody ComponentForResolve {
            get { return m_component_for_resolve; }
        }

        public XdeMorphologicalParameters parameters;

        /// <summary>
        /// Builds a new resolve component on every call and overwrites the field also written by
        /// GetSuperComponentForResolve.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve() {
            m_component_for_resolve = new UCLowerBody ();
            m_component_for_resolve.RegisterBehaviour (this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// Returns the client component of the last built resolve component; throws
        /// NullReferenceException if neither resolve method has run yet.
        /// </summary>
        public IClientComponent GetClientComponentForResolve() {
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        private void Register () {
            // Objects disabled in the hierarchy never register with the injected component.
            if (EnabledInHierarchy (this)) {
                m_component.RegisterBehaviour (this);
            }
        }

        public override xde.client.core.Skeleton Skeleton {
            get { return m_component.skeleton_component; }
        }

        public override xde.client.core.Humanoid Humanoid {
            get { return m_component.humanoid_component; }
        }

        public override IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public override IUnitySuperComponent GetSuperComponentForResolve() {
            m_component_for_resolve = new UCLowerBody ();
            m_component_for_resolve.RegisterBehaviour (this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// The only dependency is the parameters behaviour, which may be null if Reset found no
        /// sibling.
        /// </summary>
        public override IXdeEditorBehaviour[] GetDependenciesForResolve() {
            return new IXdeEditorBehaviour[] { parameters };
        }

        public void Reset () {
            // GetComponent returns null when the GameObject has no XdeMorphologicalParameters.
            parameters = GetComponent<XdeMorphologicalParameters> ();
            meshMaterial = new UnityEngine.Material (xde.unity.utils.XdeShaderCompat.FindLit ("Diffuse"));
            meshRes = 20;
        }

        public async override Task UpdateMorphologyAsync () {
            // Does nothing without a connected client component; parameters are pushed before the
            // morphology call so the update sees current values.
            if (null != m_component && null != m_component.ClientComponent) {
                if (null != parameters)
                    await parameters.Component.UpdateParamsAsync ();
                await m_component.ClientComponent.call_updateMorphologyAsync ();
                await FetchCollidersNetworkAsync ();
            }
        }
    }
}
