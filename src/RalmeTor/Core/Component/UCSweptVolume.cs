/*
 * Drives the server's swept-volume computation for a body and loads the result as a Unity mesh.
 * The same settings are sent whether or not the game is playing, and the component can be created
 * from a client outside play mode. Recording and computing are remote calls that do nothing when
 * the server component is absent. LoadSweptVolumeMesh pulls the latest computed volume into the
 * behaviour's mesh filter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Swept volume adapter: the server voxelizes the volume swept by the target body (or its
    /// chain of bodies) and sends it back as a mesh.
    /// </summary>
    internal class UCSweptVolume : UnityComponent<SweptVolume, XdeSweptVolume>
    {
        public override void Configure()
        {
            // Play mode uses the same settings as edit mode.
            ConfigureInNoPlayMode();
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            // Creation is synchronous; the completed task only fits the async calling pattern.
            m_icc = (SweptVolume)client.CreateComponent(SweptVolume.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            m_icc.p_voxel_res = m_behaviour.voxelRes;
            m_icc.p_only_consider_target = m_behaviour.onlyConsiderTopPart;
            m_icc.p_interpolate_trajectory = m_behaviour.interpolateTrajectory;
            m_icc.m_body_id = BodyId(m_behaviour.target);
        }

        private static long BodyId(XdeBody body)
        {
            IClientComponent c = body != null ? body.UnityComponent?.ICComponent : null;
            // Outside play mode a body has no running component, so its editor client component
            // supplies the id. With neither, the id is -1.
            if (c == null && body is IXdeEditorBehaviour editorBody)
                c = editorBody.GetClientComponentForResolve();
            return c != null ? c.getId() : -1;
        }

        public async Task ComputeSweptVolume(float voxelRes, bool onlyConsiderTarget)
        {
            if (m_icc != null)
                await m_icc.call_computeAsync(voxelRes, onlyConsiderTarget);
        }

        public async Task ComputeTrajectorySweptVolume(float voxelRes, bool onlyConsiderTarget)
        {
            if (m_icc != null)
                await m_icc.call_computeFromTrajectoryAsync(voxelRes, onlyConsiderTarget);
        }

        public async Task<bool> StartTrajectoryRecording(bool append)
        {
            return m_icc != null && await m_icc.call_start_recordingAsync(append);
        }

        public async Task StopTrajectoryRecording()
        {
            if (m_icc != null)
                await m_icc.call_stop_recordingAsync();
        }

        public async Task<bool> SetTarget(XdeBody body)
        {
            return m_icc != null && await m_icc.call_set_targetAsync(BodyId(body));
        }

        /// <summary>
        /// Replaces the mesh of the behaviour's filter with the volume computed last.
        /// </summary>
        public async Task LoadSweptVolumeMesh()
        {
            if (m_icc == null)
                return;
            xde_types.mesh_batch batch = await m_icc.call_getSweptVolumeMeshAsync();
            var vertices = new Vector3[batch.vertices.Count];
            for (int i = 0; i < vertices.Length; i++)
                vertices[i] = (Vector3)batch.vertices[i];
            // Each server triangle provides three consecutive indices. For example, triangle 2
            // fills entries 6, 7 and 8.
            var triangles = new int[batch.triangles.Count * 3];
            for (int i = 0; i < batch.triangles.Count; i++)
            {
                triangles[3 * i] = (int)batch.triangles[i].i;
                triangles[3 * i + 1] = (int)batch.triangles[i].j;
                triangles[3 * i + 2] = (int)batch.triangles[i].k;
            }
            Mesh mesh = m_behaviour.sweptVolumeMeshFilter.sharedMesh;
            if (mesh == null)
                m_behaviour.sweptVolumeMeshFilter.sharedMesh = mesh = new Mesh();
            mesh.name = m_behaviour.meshName;
            // Clear comes before assigning the new arrays, so old triangles never point past a
            // shorter new vertex array.
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
        }

        /// <summary>
        /// Nothing is copied back from the server component to the behaviour.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map) { }
    }
}
