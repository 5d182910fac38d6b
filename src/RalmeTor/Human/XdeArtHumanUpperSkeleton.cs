/*
 * A Unity component for a human upper skeleton calibrated from a .hm file. Injection registers it
 * with the injected UCArtHumanUpperSkeleton only if it is enabled in the hierarchy and hmFile
 * exists on disk. The editor resolve getters instead create and register a fresh
 * UCArtHumanUpperSkeleton kept in m_component_for_resolve. Morphology updates go through the
 * injected component's client and are followed by a collider refetch.
 */
using System.IO;
using UnityEngine;
using Zenject;
using xde.unity.utils;

using RalmeTor.Human.Component;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human
{
    /// <summary>
    /// Human upper skeleton.
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde ArtHuman Upper Skeleton")]
    public class XdeArtHumanUpperSkeleton : XdeHumanoid, IXdeEditorBehaviour
    {
        /// <summary>
        /// Path of the .hm calibration file.
        /// </summary>
        public string hmFile = "";

        /// <summary>
        /// Mass of the body.
        /// </summary>
        public double bodyMass = 70;

        /// <summary>
        /// Sent together with hmFile and bodyMass on each morphology update.
        /// </summary>
        public bool useInternalHands = true;

        /// <summary>
        /// The Skeleton, Humanoid and UnityComponent overrides below read from this instance.
        /// </summary>
        [Inject]
        UCArtHumanUpperSkeleton m_component;

        internal UCArtHumanUpperSkeleton ComponentForResolve => m_component_for_resolve;

        /// <summary>
        /// Replaced by a new instance on every call to either resolve getter.
        /// </summary>
        UCArtHumanUpperSkeleton m_component_for_resolve;

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCArtHumanUpperSkeleton();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// Uses whatever the last resolve getter stored, so one of them must run first.
        /// </summary>
        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            // The calibration file is checked only for enabled objects, and a failed check just
            // skips registration.
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                if (CheckArtHumanCalibrationFile())
                {
                    m_component.RegisterBehaviour(this);
                }
            }
        }

        public override xde.client.core.Skeleton Skeleton { get => m_component.skeleton_component; }
        public override xde.client.core.Humanoid Humanoid { get => m_component.humanoid_component; }
        public override IUnityComponent UnityComponent => m_component;

        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            m_component_for_resolve = new UCArtHumanUpperSkeleton();
            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            // Reports no dependencies, so resolving this component needs no other behaviour.
            return new IXdeEditorBehaviour[0];
        }

        public void Reset()
        {
            meshMaterial = new Material(XdeShaderCompat.FindLit("Diffuse"));
            meshRes = 20;
        }

        /// <summary>
        /// A relative path is resolved against the process's current directory.
        /// </summary>
        public bool CheckArtHumanCalibrationFile()
        {
            return System.IO.File.Exists(hmFile);
        }
        
        public override async System.Threading.Tasks.Task UpdateMorphologyAsync()
        {
            // Does nothing when there is no component or client yet.
            if (m_component != null && m_component.ClientComponent != null)
            {
                await m_component.ClientComponent.call_updateMorphologyAsync(hmFile, bodyMass, useInternalHands);

                await FetchCollidersNetworkAsync();
            }
        }
    }
}
