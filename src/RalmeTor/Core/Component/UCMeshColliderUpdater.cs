/*
 * Pushes new geometry from Unity into an existing mesh collider through a ColliderUpdater client
 * component. Configure links the updater to the behaviour's mesh collider. The Set* methods send
 * the mesh through an awaited call, while the Write* methods use write_mesh and do not wait on the
 * client. Both routes build the batch in CreateBatch and then store the mesh on the collider
 * behaviour. The "transformed" variants express the filter's vertices in the frame of the rigid
 * body above the collider; the plain variants apply only the collider's world scale.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde_types;
using xde.unity.utils;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    using XdePhysics.utils;
    using xde.client.core.property;

    internal class UCMeshColliderUpdater : UnityComponent<ColliderUpdater, XdeMeshColliderUpdater>
    {
        public override void Configure()
        {
            // A missing collider is logged, but configuration still goes ahead with a null
            // collider link.
            if (m_behaviour.meshCollider == null) { Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour); }
            m_icc.collider = (m_behaviour.meshCollider != null) ? m_behaviour.meshCollider.Component : null;
            m_icc.p_async = m_behaviour.asyncMode;
        }

        /// <summary>
        /// The vertices are scaled by the filter's lossyScale and then moved by inverse(body world)
        /// × filter world. A null filter sends an empty batch, which clears the mesh.
        /// GetComponentInParent must find an XdeRigidBody on the collider or one of its ancestors.
        /// </summary>
        public async Task SetTransformedMeshAsync(MeshFilter mf)
        {
            if (m_behaviour.meshCollider != null)
            {
                if (mf != null)
                {
                    await SetMeshAsync(mf.sharedMesh, Displacement.FromTransformWorld(m_behaviour.meshCollider.GetComponentInParent<XdeRigidBody>().transform).inverse * Displacement.FromTransformWorld(mf.transform), mf.transform.lossyScale);
                    // The behaviour's mesh is replaced only after the client call has completed.
                    m_behaviour.meshCollider.mesh = mf.sharedMesh;
                }
                else
                {
                    await SetMeshAsync(null, Displacement.identity, Vector3.one);
                    m_behaviour.meshCollider.mesh = null;
                }
            }
            else { Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour); }
        }

        /// <summary>
        /// Applies the collider's own world scale with no displacement, so the mesh is taken as
        /// already being in the collider's frame.
        /// </summary>
        public async Task SetMeshAsync(Mesh m)
        {
            if (m_behaviour.meshCollider != null)
            {
                Vector3 scale = m_behaviour.meshCollider.transform.lossyScale;
                await SetMeshAsync(m, Displacement.identity, scale);
                m_behaviour.meshCollider.mesh = m;
            }
            else { Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour); }
        }

        private async Task SetMeshAsync(Mesh m, Displacement disp, Vector3 scale)
        {
            if (m_behaviour.meshCollider == null) { Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour); return; }
            var batch = CreateBatch(m, disp, scale);
            await m_icc.call_set_meshAsync(batch);
        }

        /// <summary>
        /// Mirrors SetTransformedMeshAsync, but through the non-awaited write path, so the
        /// behaviour's mesh changes immediately.
        /// </summary>
        public void WriteTransformedMesh(MeshFilter mf)
        {
            if (m_behaviour.meshCollider != null)
            {
                if (mf != null)
                {
                    WriteMesh(mf.sharedMesh, Displacement.FromTransformWorld(m_behaviour.meshCollider.GetComponentInParent<XdeRigidBody>().transform).inverse * Displacement.FromTransformWorld(mf.transform), mf.transform.lossyScale);
                    m_behaviour.meshCollider.mesh = mf.sharedMesh;
                }
                else
                {
                    WriteMesh(null, Displacement.identity, Vector3.one);
                    m_behaviour.meshCollider.mesh = null;
                }
            }
            else { Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour); }
        }

        public void WriteMesh(Mesh m)
        {
            if (m_behaviour.meshCollider != null)
            {
                Vector3 scale = m_behaviour.meshCollider.transform.lossyScale;
                WriteMesh(m, Displacement.identity, scale);
                m_behaviour.meshCollider.mesh = m;
            }
            else { Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour); }
        }

        private void WriteMesh(Mesh m, Displacement disp, Vector3 scale)
        {
            if (m_behaviour.meshCollider == null) { Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour); return; }
            var batch = CreateBatch(m, disp, scale);
            m_icc.write_mesh(batch, false);
        }

        /// <summary>
        /// Each vertex is scaled and then displaced; for example vertex (1,0,0) with scale (2,1,1)
        /// and a pure translation of (0,0,5) becomes (2,0,5). Triangles are sent only when submesh
        /// 0 uses triangle topology, and edges are always empty. A null mesh yields all-empty
        /// lists.
        /// </summary>
        private mesh_batch CreateBatch(Mesh m, Displacement disp, Vector3 scale)
        {
            var batch = new mesh_batch();

            // copy to unity format
            int n_vertices = (m != null) ? m.vertexCount : 0;
            batch.vertices = new XSMList<Vector3d>() { Capacity = n_vertices };
            if (n_vertices > 0)
            {
                var vertices = m.vertices;
                for (int i = 0; i < n_vertices; i++)
                {
                    batch.vertices.Add(disp * Vector3.Scale(scale, vertices[i]));
                }
            }
            batch.edges = new XSMList<xde_types.fixed_vector2i>();
            batch.triangles = new XSMList<xde_types.fixed_vector3i>();
            if (m != null && m.GetTopology(0) == MeshTopology.Triangles)
            {
                int n_triangles = m.triangles.Length / 3;
                batch.triangles.Capacity = n_triangles;
                if (n_triangles > 0)
                {
                    var triangles = m.triangles;
                    for(int i = 0; i < n_triangles; i++)
                    {
                        var t = new xde_types.fixed_vector3i();
                        t.i = (uint)triangles[3 * i];
                        t.j = (uint)triangles[3 * i + 1];
                        t.k = (uint)triangles[3 * i + 2];
                        batch.triangles.Add(t);
                    }
                }
            }

            return batch;
        }
    }
}
