using System;
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.unity.math;
using xde.unity.utils;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("")]
    [Obsolete("Use XdeSweptVolume instead", false)]
    public class XdeBeamSweptVolume : XdeBehaviour
    {
        [Inject]
        private UCBeamSweptVolume m_component;

        public XdeCircularBeam beam;

        public float voxelRes = 0.01f;
        public bool interpolateTrajectory = true;
        private bool m_isRecording;
        private bool m_hasRecord;

        /// <summary>
        ///  Is the trajectory being recorded ?
        /// </summary>
        public bool IsRecording { get { return m_isRecording; } }
        /// <summary>
        /// Was a trajectory recorded (or is one being recorded)?
        /// </summary>
        public bool HasRecord { get { return m_hasRecord; } }

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        private bool HasComponent
        {
            get { 
                // The client component exists only once physics has started.
                return m_component?.ClientComponent != null;
            }
        }
        
        [Inject]
        void Register()
        {
            if (!EnabledInHierarchy(this))
                return;

            m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// Synchronously set the beam
        /// </summary>
        /// <param name="p_beam"></param>
        public async void SetBeam(XdeCircularBeam p_beam)
        {
           await SetBeamAsync(p_beam);
        }


        /// <summary>
        /// Set the observed beam.
        /// If called at runtime, replace the observed beam of the sweping volume
        /// </summary>
        /// <param name="p_beam">The new beam to observe</param>
        public async Task SetBeamAsync(XdeCircularBeam p_beam)
        {
            // Before injection the beam field is set directly; afterwards only when the physics
            // side accepts the new beam.
            if (m_component == null || await m_component.SetBeam(p_beam))
                beam = p_beam;
        }

        /// <summary>
        /// Start recording the trajectory of the beam
        /// </summary>
        /// <param name="append">If true, add the new recording to the former one, do not erase it.</param>
        public async void LaunchTrajectoryRecording(bool append)
        {
            await LaunchTrajectoryRecordingAsync(append);
        }

        /// <summary>
        /// Asynchronously Start recording the trajectory of the beam
        /// </summary>
        /// <param name="append">If true, add the new recording to the former one, do not erase it.</param>
        public async Task LaunchTrajectoryRecordingAsync(bool append)
        {
            m_isRecording = HasComponent && await m_component.StartTrajectoryRecording(append);
            // A failed start also clears HasRecord, even if an earlier record existed.
            m_hasRecord = m_isRecording;
            if (!m_isRecording)
            {
                if (!HasComponent)
                    Debug.LogError("Physics not started");
                else
                    Debug.LogError("Unable to start the trajectory recording : is the beam set ?");
            }
                

        }

        /// <summary>
        /// Stop recording the trajectory of the beam
        /// </summary>
        public async void StopTrajectoryRecording()
        {
            await StopTrajectoryRecordingAsync();
        }

        /// <summary>
        /// Aynchronously stop recording the trajectory of the beam
        /// </summary>
        public async Task StopTrajectoryRecordingAsync()
        {
            // No HasComponent check here, unlike starting or computing.
            await m_component.StopTrajectoryRecording();
            m_isRecording = false;
        }



        /// <summary>
        /// Asynchronously Compute the trajectory swept volume of the beams and return the corresponding mesh.
        /// </summary>
        /// <returns></returns>
        public async Task<Mesh> ComputeTrajectorySweptVolumeMeshAsync()
        {
            if(!HasComponent)
            {
                Debug.LogError("Physics not started", this);
                return null;
            }

            await m_component.ComputeTrajectorySweptVolume();
            var mesh = await m_component.LoadSweptVolumeMesh();
            // Named after this GameObject so the mesh is identifiable among assets.
            mesh.name = name;
            return mesh;
        }

        /// <summary>
        /// Asynchronously Compute the trajectory swept volume of the beam and display its mesh locally.
        /// </summary>
        /// <returns></returns>
        public async Task ComputeTrajectorySweptVolumeAsync()
        {
            if (!HasComponent)
            {
                Debug.LogError("Physics not started",this);
                return;
            }

            var renderer = GetComponent<XdeBeamSweptVolumeRenderer>();
            if(renderer == null)
                renderer = gameObject.AddComponent<XdeBeamSweptVolumeRenderer>();
            
            var mesh = await ComputeTrajectorySweptVolumeMeshAsync();
            // The computed mesh is in world space, so the renderer converts it to local.
            renderer?.SetSweptVolume(mesh, true);
        }
    }
}
