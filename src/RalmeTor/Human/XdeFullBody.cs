/*
 * A Unity component for a full human body whose shape comes from an XdeMorphologicalParameters
 * component rather than a calibration file. Injection registers it with the injected UCFullBody
 * whenever it is enabled in the hierarchy. The editor resolve getters create their own UCFullBody
 * and report the parameters component as the only dependency. UpdateMorphologyAsync pushes the
 * parameters first, then asks the client to rebuild the morphology, then fetches the colliders
 * again.
 */
using System;
using UnityEngine;
using Zenject;
using xde.unity.utils;
using RalmeTor.Human.Component;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human
{
    /// <summary>
    /// Full human body.
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde FullBody")]
    public class XdeFullBody : XdeHumanoid, IXdeEditorBehaviour
    {
        /// <summary>
        /// Reset fills this from the same GameObject. It is listed as a dependency and pushed
        /// before each morphology update.
        /// </summary>
        public XdeMorphologicalParameters parameters;

        /// <summary>
        /// Use internal finger phalange or external phalange.
        /// </summary>
        public bool useInternalHands = true;

        [Inject]
        UCFullBody m_component;

        internal UCFullBody ComponentForResolve => m_component_for_resolve;

        /// <summary>
        /// Set to a new UCFullBody on each resolve call, separate from the injected m_component.
        /// </summary>
        UCFullBody m_component_for_resolve;
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCFullBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            // Needs a resolve getter to have run first to set the field.
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            // Unlike the calibration-file variants, there is no file check before registering.
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        public override xde.client.core.Skeleton Skeleton { get => m_component.skeleton_component; }
        public override xde.client.core.Humanoid Humanoid { get => m_component.humanoid_component; }
        public override IUnityComponent UnityComponent => m_component;

        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            m_component_for_resolve = new UCFullBody();
            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            // The array holds parameters even when it is null.
            return new IXdeEditorBehaviour[] { parameters };
        }

        public void Reset()
        {
            // GetComponent returns null when the GameObject has no XdeMorphologicalParameters.
            parameters = GetComponent<XdeMorphologicalParameters>();
            meshMaterial = new Material(XdeShaderCompat.FindLit("Diffuse"));
            meshRes = 20;
        }

        public override async System.Threading.Tasks.Task UpdateMorphologyAsync()
        {
            if (m_component != null && m_component.ClientComponent != null)
            {
                // Parameters are sent before the morphology call so the rebuild uses current
                // values. When parameters is null, this step is skipped.
                if (parameters != null)
                    await parameters.Component.UpdateParamsAsync();

                // Only useInternalHands is named, so every other argument keeps its default.
                await m_component.ClientComponent.call_updateMorphologyAsync(useInternalHands:useInternalHands);

                await FetchCollidersNetworkAsync();
            }
        }

    }
}
