/*
 * Links a Unity mesh collider behaviour to a physics-client collider component. On registration it
 * climbs the transform hierarchy to find the owning rigid body or parent collider, and it
 * registers with the manager only when one is found. Configure later copies that parent link, the
 * pose relative to the parent and the mesh-cleaning flags onto the client collider. UploadMesh
 * bakes the world scale into the Unity mesh, creates a named trimesh on the client and sends it
 * vertices plus either triangles or line edges. In the other direction, LoadSurfaceMesh and
 * BuildMesh fetch a surface mesh from the client and rebuild the Unity mesh that
 * ConfigureBehaviour created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.utils;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    using XdePhysics.utils;
    
    internal class UCMeshCollider : UnityComponent<global::xde.client.core.Collider, XdeMeshCollider>, IMeshComponent
    {
        /// <summary>
        /// Returns 0 while no behaviour or mesh is assigned, so it can be queried before
        /// registration.
        /// </summary>
        public int VertexCount
        {
            get
            {
                if (m_behaviour != null && m_behaviour.mesh != null) { return m_behaviour.mesh.vertexCount; }
                else { return 0; }
            }
        }

        /// <summary>
        /// Filled together by SearchParent: at most one of parentBody and parentCollider is
        /// non-null, and parentType says which one.
        /// </summary>
        private XdeRigidBody parentBody = null;
        private XdeMeshCollider parentCollider = null;        
        private ParentType parentType = ParentType.NONE;

        public enum ParentType { NONE, BODY, COLLIDER }

        /// <summary>
        /// Stores the behaviour and resolves its parent. With no manager the component is neither
        /// registered nor reported. With a manager but no parent, it logs an error and is skipped.
        /// </summary>
        public void RegisterBehaviour(XdeMeshCollider collider)
        {
            m_behaviour = collider;

            // SearchParent reads m_behaviour, so the behaviour must be assigned before this call.
            parentType = SearchParent(out parentBody, out parentCollider, m_behaviour.transform);            

            if (m_manager != null)
            {
                if(parentType != ParentType.NONE) { m_manager.RegisterComponent(this); }
                else { Debug.LogError("XdeMeshCollider <"+m_behaviour.name+"> must have either have another collider or a rigidbody above it in the hierarchy. Skipping it", m_behaviour); }                
            }
        }

        public override void Create()
        {
            base.Create();

            // Only a rigid-body parent is flagged as composite; a collider parent is left
            // untouched here.
            if (parentBody != null) { parentBody.Body.hasComposite = true; }
        }

        /// <summary>
        /// Makes sure the GameObject has a MeshFilter and a MeshRenderer, then gives it a new empty
        /// Mesh that the filter and the behaviour's mesh field share. BuildMesh later fills that
        /// same mesh through the filter's sharedMesh. The behaviour is cast to XdeMeshCollider for
        /// the final assignment.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            // create mesh and renderer
            GameObject go = behaviour.gameObject;            
                        
            // Existing filter and renderer components are reused; they are only added when absent.
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf == null) { mf = go.AddComponent<MeshFilter>(); }

            MeshRenderer mr = go.GetComponent<MeshRenderer>();
            if(mr == null) { mr = go.AddComponent<MeshRenderer>(); }            

            Mesh m = new Mesh();
            mf.mesh = m;
            // The renderer gets a fresh material built on the lit "Diffuse" shader that
            // XdeShaderCompat finds.
            Material mat = new Material(XdeShaderCompat.FindLit("Diffuse"));
            mr.material = mat;

            (behaviour as XdeMeshCollider).mesh = m;
        }

        /// <summary>
        /// Asks the client collider for its surface mesh at resolution meshRes, then rebuilds the
        /// Unity mesh from the returned batch.
        /// </summary>
        public async Task LoadSurfaceMesh(XdeBehaviour behaviour, IClientComponent component, int meshRes)
        {
            var mb = await (component as global::xde.client.core.Collider).call_getSurfaceMeshAsync(meshRes);
            BuildMesh(behaviour, ref mb);
        }

        /// <summary>
        /// Converts a client mesh batch into Unity arrays and writes them into the behaviour's
        /// MeshFilter.sharedMesh. Any edges in the batch are ignored. It relies on a MeshFilter
        /// being present, which ConfigureBehaviour ensures.
        /// </summary>
        public void BuildMesh(XdeBehaviour behaviour, ref xde_types.mesh_batch batch)
        {
            Mesh m = behaviour.GetComponent<MeshFilter>().sharedMesh;

            // copy to unity format
            Vector3[] vertices = new Vector3[batch.vertices.Count];
            for (int i = 0; i < batch.vertices.Count; i++)
            {
                vertices[i] = (Vector3)batch.vertices[i];
            }

            // split the triangles to 1 long sequence
            int[] triangles = new int[batch.triangles.Count * 3];
            // Flattens each (i,j,k) triple into Unity's flat index array; for example
            // (0,1,2),(2,1,3) becomes [0,1,2,2,1,3].
            for (int i = 0; i < batch.triangles.Count; i++)
            {
                triangles[3 * i] = (int)batch.triangles[i].i;
                triangles[3 * i + 1] = (int)batch.triangles[i].j;
                triangles[3 * i + 2] = (int)batch.triangles[i].k;
            }

            m.name = behaviour.name;
            // Clearing first stops the old triangle indices from being checked against the new,
            // possibly shorter vertex array.
            m.Clear();
            // 16-bit indices reach only 65535, so a mesh with 70000 vertices switches to UInt32.
            // The format is set before the triangles are assigned.
            m.indexFormat = vertices.Length > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            m.vertices = vertices;
            m.triangles = triangles;
            // Only positions and indices are supplied, so bounds and normals are derived here.
            m.RecalculateBounds();
            m.RecalculateNormals();
        }

        /// <summary>
        /// Checks that submesh topologies agree, creates a trimesh on the client sized by the
        /// vertex, triangle and edge counts, then fills it with one batch. The create must finish
        /// first because the update needs the returned id. A null mesh uploads an empty trimesh.
        /// </summary>
        public async Task UploadMesh(XdeClient client)
        {
            // default behaviour - must be done first
            if (m_behaviour.mesh != null)
            {                
                // Every submesh must share submesh 0's topology, otherwise this throws. Triangles
                // are read from all submeshes through mesh.triangles, while edges come from
                // submesh 0 only.
                MeshTopology defaultTopology = m_behaviour.mesh.GetTopology(0);
                for (int i = 1; i < m_behaviour.mesh.subMeshCount; i++)
                {
                    if (m_behaviour.mesh.GetTopology(i) != defaultTopology) { throw new Exception("Mesh of "+m_behaviour.name+" have inconsistent topologies. Please make sure all the submesh have the same topology"); }
                }
            }

            // Scale is baked into the vertices; for example vertex (1,2,3) with lossyScale (2,2,2)
            // is sent as (2,4,6).
            Vector3 lossyScale = m_behaviour.transform.lossyScale;

            int n_vertices = (m_behaviour.mesh != null) ? m_behaviour.mesh.vertexCount : 0;
            // Topologies other than Triangles or Lines, such as Quads or Points, upload vertices
            // only.
            bool isTriangles = false;
            bool isEdges = false;
            if (m_behaviour.mesh != null)
            {
                if (m_behaviour.mesh.GetTopology(0) == MeshTopology.Triangles) { isTriangles = true; }
                else if(m_behaviour.mesh.GetTopology(0) == MeshTopology.Lines) { isEdges = true; }
            }
            int[] triangles = isTriangles ? m_behaviour.mesh.triangles : null;
            // Three indices per triangle, so 36 indices give 12 triangles; line topology likewise
            // uses two indices per edge.
            int n_triangles = isTriangles ? triangles.Length / 3 : 0;
            int[] edges = isEdges ? m_behaviour.mesh.GetIndices(0): null;
            int n_edges = isEdges ? edges.Length/2 : 0;

            // The id stays 0 until the client returns the new trimesh id.
            m_icc.p_trimesh_id = 0;
            // Derived from the Unity instance id, so each behaviour instance gets its own trimesh
            // name.
            m_icc.p_name = "composite_" + m_behaviour.GetInstanceID().ToString();

            // The counts given here must match the list sizes in the batch sent by the update
            // below.
            m_icc.p_trimesh_id = await client.CREATE_TRIMESHAsync(m_icc.p_name, n_vertices, n_triangles, n_edges);

            var batch = new xde_types.mesh_batch();
            batch.vertices = new XSMList<Vector3d>();
            batch.vertices.Capacity = n_vertices;
            if (m_behaviour.mesh != null)
            {
                var raw_vertices = m_behaviour.mesh.vertices;
                for (int i = 0; i < n_vertices; i++)
                {
                    batch.vertices.Add(Vector3.Scale(lossyScale, raw_vertices[i]));
                }
            }
            batch.edges = new XSMList<xde_types.fixed_vector2i>();
            batch.edges.Capacity = n_edges;
            // Edges are filled only for line topology, one index pair per edge.
            if (m_behaviour.mesh != null && m_behaviour.mesh.GetTopology(0) == MeshTopology.Lines)
            {                
                for (int i = 0; i < n_edges; i++)
                {
                    var e = new xde_types.fixed_vector2i();
                    e.i = (uint)edges[2 * i];
                    e.j = (uint)edges[2 * i + 1];
                    batch.edges.Add(e);
                }
            }
            batch.triangles = new XSMList<xde_types.fixed_vector3i>();
            batch.triangles.Capacity = n_triangles;
            if (m_behaviour.mesh != null && n_triangles > 0)
            {
                for (int i = 0; i < n_triangles; i++)
                {
                    var t = new xde_types.fixed_vector3i();
                    t.i = (uint)triangles[3 * i];
                    t.j = (uint)triangles[3 * i + 1];
                    t.k = (uint)triangles[3 * i + 2];
                    batch.triangles.Add(t);
                }                
            }

            // Sends the whole batch to the trimesh that was just created.
            await client.UPDATE_TRIMESHAsync(m_icc.p_trimesh_id, 0, 0, batch);
        }  

        /// <summary>
        /// Checks the behaviour's own GameObject for a rigid body first, then walks up through the
        /// ancestors. On each ancestor a rigid body takes priority over a mesh collider. A collider
        /// on the starting object is never chosen, so a collider cannot be its own parent. NONE is
        /// returned once the root is passed.
        /// </summary>
        public ParentType SearchParent(out XdeRigidBody pbody, out XdeMeshCollider pcollider, Transform t)
        {
            pbody = null;
            pcollider = null;
            XdeRigidBody eparent = m_behaviour.GetComponent<XdeRigidBody>();
            XdeMeshCollider cparent = null;
            if (eparent != null) { pbody = eparent; return ParentType.BODY; }

            while (t.parent != null)
            {
                t = t.parent;

                eparent = t.GetComponent<XdeRigidBody>();
                if(eparent != null) { pbody = eparent; return ParentType.BODY; }
                cparent = t.GetComponent<XdeMeshCollider>();
                if (cparent != null) { pcollider = cparent; return ParentType.COLLIDER; }
            }

            return ParentType.NONE;
        }

        /// <summary>
        /// Links the client collider to exactly one parent and clears the other link. It stores the
        /// pose as inverse(parent world) × own world; for a parent at x=1 and this object at x=3,
        /// with no rotation, the offset is x=2. When parentType is NONE, neither the link nor the
        /// pose is set.
        /// </summary>
        public override void Configure()
        {
            // configure component first
            if (parentType == ParentType.BODY)
            {
                m_icc.rigid_body = parentBody.Component;
                m_icc.parent_collider = null;
                var disp = Displacementd.FromTransformWorld(parentBody.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.transform);
                m_icc.p_position_to_parent = disp;
            }                
            else if(parentType == ParentType.COLLIDER)
            {
                m_icc.parent_collider = parentCollider.Component;
                m_icc.rigid_body = null;
                var disp = Displacementd.FromTransformWorld(parentCollider.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.transform);
                m_icc.p_position_to_parent = disp;
            }            

            m_manager.RegisterCollider(m_icc, m_behaviour);
            m_icc.p_dilation = m_behaviour.dilation; // must be before trimesh upload.

            // properties
            m_icc.p_remove_duplicated_vertices = m_behaviour.removeDuplicatedVertices; // must be before trimesh upload.
            m_icc.p_remove_duplicated_triangles = m_behaviour.removeDuplicatedTriangles; // must be before trimesh upload.
            m_icc.p_remove_flat_triangles = m_behaviour.removeFlatTriangles; // must be before trimesh upload.
            m_icc.p_remove_zero_length_edges = m_behaviour.removeZeroLengthEdges; // must be before trimesh upload.
            m_icc.p_remove_isolated_vertices = m_behaviour.removeIsolatedVertices; // must be before trimesh upload.
            m_icc.p_watertight_optimization = m_behaviour.watertightOptimization; // must be before trimesh upload.
        }

        /// <summary>
        /// Creates the collider straight on the client and flags the parent body found by the last
        /// SearchParent run. The mesh upload is awaited before this returns.
        /// </summary>
        public async Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (global::xde.client.core.Collider)client.CreateComponent(global::xde.client.core.Collider.Type);

            if (parentBody != null) { parentBody.ComponentForResolve.hasComposite = true; }

            await UploadMesh(client);
        }

        /// <summary>
        /// Does the same as Configure, but first re-runs SearchParent against the current hierarchy
        /// and resolves parents through GetClientComponentForResolve. It writes to m_icc, which
        /// CreateInNoPlayModeAsync assigns, and registration is skipped when there is no manager.
        /// </summary>
        public void ConfigureInNoPlayMode()
        {
            // configure component first
            parentType = SearchParent(out parentBody, out parentCollider, m_behaviour.transform);
            if (parentType == ParentType.BODY)
            {
                m_icc.rigid_body = parentBody.GetClientComponentForResolve() as RigidBody;
                m_icc.parent_collider = null;
                var disp = Displacementd.FromTransformWorld(parentBody.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.transform);
                m_icc.p_position_to_parent = disp;
            }
            else if (parentType == ParentType.COLLIDER)
            {
                m_icc.parent_collider =  parentCollider.GetClientComponentForResolve() as global::xde.client.core.Collider;
                m_icc.rigid_body = null;
                var disp = Displacementd.FromTransformWorld(parentCollider.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.transform);
                m_icc.p_position_to_parent = disp;
            }

            if (m_manager != null)
            {
                m_manager.RegisterCollider(m_icc, m_behaviour);
            }

            m_icc.p_dilation = m_behaviour.dilation; // must be before trimesh upload.

            // properties
            m_icc.p_remove_duplicated_vertices = m_behaviour.removeDuplicatedVertices; // must be before trimesh upload.
            m_icc.p_remove_duplicated_triangles = m_behaviour.removeDuplicatedTriangles; // must be before trimesh upload.
            m_icc.p_remove_flat_triangles = m_behaviour.removeFlatTriangles; // must be before trimesh upload.
            m_icc.p_remove_zero_length_edges = m_behaviour.removeZeroLengthEdges; // must be before trimesh upload.
            m_icc.p_remove_isolated_vertices = m_behaviour.removeIsolatedVertices; // must be before trimesh upload.
            m_icc.p_watertight_optimization = m_behaviour.watertightOptimization; // must be before trimesh upload.
        }
    }
}
