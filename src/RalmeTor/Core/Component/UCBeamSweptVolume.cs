/*
 * Configures a swept-volume component for a circular beam and wraps remote calls that record a
 * trajectory, compute the swept volume from it and fetch the result as a Unity mesh. A typical
 * order is to start recording, stop, compute, then call LoadSweptVolumeMesh. Every wrapper
 * tolerates a missing m_icc: the bool ones return false, compute does nothing and the mesh load
 * returns null.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client.core;
using xde.core;
using xde.unity.math;
using xde.unity.utils;

using XdeNetwork;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    using xbs = xde_types.core.beam_curvatures;
    using xbsc = xde_types.core.xde_beam_curvatures;

    internal class UCBeamSweptVolume : UnityComponent<SweptVolume, XdeBeamSweptVolume>
    {
        public override void Configure()
        {
            m_icc.p_interpolate_trajectory = m_behaviour.interpolateTrajectory;
            m_icc.p_voxel_res = m_behaviour.voxelRes;
            // A missing beam leaves body null; Configure only logs a warning and carries on.
            m_icc.body = m_behaviour.beam?.Component;
            if(m_icc.body is null)
            {
                Debug.LogWarning("Invalid BeamSweptVolume beam");
            }
        }

         public async Task<bool> SetBeam(XdeCircularBeam beam)
         {
            // Returns false without a remote call when m_icc is missing; otherwise it returns the
            // client's answer.
            bool rep = m_icc != null;
            if (rep) rep = await m_icc.call_set_targetAsync(beam.Component.getId());
            return rep;
         }

         public async Task<bool> StartTrajectoryRecording(bool append)
         {
            bool rep = m_icc != null;
            if (rep) rep = await m_icc.call_start_recordingAsync(append);
            return rep;
         }

         public async Task<bool> StopTrajectoryRecording()
         {
            bool rep = m_icc != null;
            if (rep) rep = await m_icc.call_stop_recordingAsync();
            return rep;
         }

         public async Task ComputeTrajectorySweptVolume()
         {
            // Uses the voxel resolution from the behaviour, not an argument.
            if (m_icc != null) await m_icc.call_computeFromTrajectoryAsync(m_behaviour.voxelRes);
         }

         public async Task<Mesh> LoadSweptVolumeMesh()
         {
            if (m_icc == null) {return null; }
            return MeshBuilder.Build(await m_icc.call_getSweptVolumeMeshAsync());
         }
    }
}
