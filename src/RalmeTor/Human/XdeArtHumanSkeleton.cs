/*
 * A Unity component for a full human skeleton built from a .hm calibration file. During Zenject
 * injection it registers itself with the injected UCArtHumanSkeleton, but only when enabled in the
 * hierarchy and when hmFile exists. The editor resolve path builds its own separate
 * UCArtHumanSkeleton instead. UpdateMorphologyAsync sends the file, body mass and hand flag
 * through the client component and then fetches the colliders again.
 */
using UnityEngine;
using RalmeTor.Human.Component;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human
{
    /// <summary>
    /// Human skeleton.
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde ArtHuman Skeleton")]
    public class XdeArtHumanSkeleton : XdeHumanoid, IXdeEditorBehaviour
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
        /// Passed unchanged to the morphology update.
        /// </summary>
        public bool useInternalHands = true;

        /// <summary>
        /// Skeleton, Humanoid and UnityComponent all read from this injected instance.
        /// </summary>
        [Zenject.Inject]
        UCArtHumanSkeleton m_component;

        internal UCArtHumanSkeleton ComponentForResolve => m_component_for_resolve;

        /// <summary>
        /// Overwritten with a new instance each time either resolve getter runs.
        /// </summary>
        UCArtHumanSkeleton m_component_for_resolve;

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCArtHumanSkeleton();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// Relies on GetComponentForResolve or GetSuperComponentForResolve having set the field
        /// first.
        /// </summary>
        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        [Zenject.Inject]
        void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                // A missing file or disabled object leaves m_component unregistered, with no error
                // raised.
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
            m_component_for_resolve = new UCArtHumanSkeleton();
            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            return new IXdeEditorBehaviour[0];
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset, which sets a Diffuse lit
        /// material and a mesh resolution of 20.
        /// </summary>
        public void Reset()
        {
            meshMaterial = new Material(xde.unity.utils.XdeShaderCompat.FindLit("Diffuse"));
            meshRes = 20;
        }
        /// <summary>
        /// File.Exists returns false for an empty or null path, so the default "" blocks
        /// registration.
        /// </summary>
        public bool CheckArtHumanCalibrationFile()
        {
            return System.IO.File.Exists(hmFile);
        }
        public override async System.Threading.Tasks.Task UpdateMorphologyAsync()
        {
            if (m_component != null && m_component.ClientComponent != null)
            {
                await m_component.ClientComponent.call_updateMorphologyAsync(hmFile, bodyMass, useInternalHands);

                // Colliders are fetched after the update so they match the new morphology.
                await FetchCollidersNetworkAsync();
            }
        }
    }
}
