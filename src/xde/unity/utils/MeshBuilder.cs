/*
 * Turns batch data into Unity meshes, and copies or transforms existing meshes. Build fills one
 * writable MeshData with float positions and 32-bit triangle indices in a single submesh, then
 * applies it to a new Mesh and recalculates bounds and normals. CopyVector3Job and FlattenIndexJob
 * do their work in a plain loop on the calling thread through their own Run. Transform copies the
 * input mesh, then moves its vertices in place with a scheduled parallel job.
 */
using Collider = UnityEngine.Collider; // resolves Collider CS0104 ambiguity with Xde.Core.Xde.Core.Collider

using UnityEngine;
using UnityEngine.Rendering;
using System;

using Unity.Collections;
using Unity.Jobs;

using xde.unity.math;
using xde.unity.geom;

using http_types = xde_types.http;
using geo_types = xde_types.geometry;
using mb_types = xde_types.mesh_batch;
using mesh_triangle = xde_types.fixed_vector3i;

using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;


namespace xde.unity.utils
{
    public static class MeshBuilder
    {

		/// <summary>
		/// The input is duplicated as a new mesh asset with Object.Instantiate.
		/// </summary>
		public static Mesh Copy(Mesh input){
			if(input == null){
				throw new System.ArgumentNullException("xde.unity.utils.MeshBuilder.Build() batch is null");
			}  
			// Instantiate returns a separate mesh object, so later changes to it leave the input
			// untouched.
			return UnityEngine.Object.Instantiate(input);
		}

        public static Mesh Build(mb_types batch){


            if(batch == null){
                throw new System.ArgumentNullException("xde.unity.utils.MeshBuilder.Build() batch is null");
            }   
            
            //the method that uses MeshData API and Write Only buffers
            Mesh.MeshDataArray mda = Mesh.AllocateWritableMeshData(1);
            // The writable data is released by ApplyAndDisposeWritableMeshData once it has been
            // filled.
            Mesh.MeshData md = mda[0];

            //allocate output buffers  
		    
            int vCount = batch.vertices.Count;
            int tCount = batch.triangles.Count;
            // Each triangle holds three indices, so the flat index buffer has 3*tCount entries.
            int iCount = 3*tCount;
            
            
            
            // The single stream holds positions only, as three floats each; normals are computed
            // afterwards from the geometry.
            md.SetVertexBufferParams(vCount,
                          new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0)
                          );
            


            //fill vertex data


            NativeArray<Vector3> pcd = md.GetVertexData<Vector3>(stream: 0);
            // Each double-precision vertex is narrowed to float as it is copied.
            CopyVector3Job vtxJob = new CopyVector3Job(){input = batch.vertices.Data, output = pcd};
            
            vtxJob.Run(vCount);


            // 32-bit indices allow more than 65535 vertices.
            md.SetIndexBufferParams(iCount, IndexFormat.UInt32);

            NativeArray<uint> tris = md.GetIndexData<uint>();
            FlattenIndexJob tjob = new FlattenIndexJob(){input = batch.triangles.Data, output = tris};
            
            tjob.Run(tCount);


            md.subMeshCount = 1;
            // One submesh covers the whole index range as a triangle list.
            md.SetSubMesh(0, new SubMeshDescriptor(0, iCount, MeshTopology.Triangles));

            
            Mesh mesh = new Mesh();

            //apply builder state to mesh
            Mesh.ApplyAndDisposeWritableMeshData(mda, mesh);

            mesh.RecalculateBounds();

            mesh.RecalculateNormals();

            return mesh;
        }



        public static Mesh Transform(Mesh input, Matrix4x4 transform){
            if(input == null){
				throw new System.ArgumentNullException("xde.unity.utils.MeshBuilder.Build() batch is null");
			}  

            //first copy the mesh
            Mesh output = Copy(input);
            // Only the copy is transformed; the caller's mesh is left unchanged.
            ApplyTransform(output, transform);
            return output;
        }

        public static void ApplyTransform(Mesh mesh, Matrix4x4 transform){
            // The vertex array is copied into a TempJob buffer. MultiplyPoint applies the full
            // affine transform, including translation. Complete blocks until every batch of 1024
            // vertices has finished, before the results are written back and the buffer is
            // disposed.
            NativeArray<Vector3> vertices = new NativeArray<Vector3>(mesh.vertices, Allocator.TempJob);
            TransformVertexInplaceJob job = new TransformVertexInplaceJob(){vertices = vertices, transform = transform};
            int count = vertices.Length;
            int batchSize = 1024;

            JobHandle handle = job.Schedule(count, batchSize);
            handle.Complete();

            mesh.SetVertices(vertices);
            vertices.Dispose();

            mesh.RecalculateBounds();
            // Normals are recomputed from the moved positions, not rotated.
            mesh.RecalculateNormals();
        }

        private struct CopyVector3Job  {
            
            [ReadOnly]
            public Vector3d[] input;
            [WriteOnly]
            public NativeArray<Vector3> output;

            public void Execute(int index)
            {
                output[index] = (Vector3)input[index];
            }
            public void Run(int count){
                for(int i = 0; i < count; i++){
                    Execute(i);
                }
            }
        }

        /// <summary>
        /// Out-of-place variant: each index reads one input vertex and writes its transformed point
        /// to the same index of the output.
        /// </summary>
        private struct TransformVertexJob : IJobParallelFor
        {
            [ReadOnly]
            public NativeArray<Vector3> input;
            [WriteOnly]
            public NativeArray<Vector3> output;
            public Matrix4x4 transform;

	        public void Execute(int vertex_index)
	        {
		        output[vertex_index] = transform.MultiplyPoint(input[vertex_index]);
	        }
        }

        private struct TransformVertexInplaceJob : IJobParallelFor
        {
            public NativeArray<Vector3> vertices;
            public Matrix4x4 transform;

	        public void Execute(int vertex_index)
	        {
		        // Each index reads and writes only its own element, so parallel batches never
		        // overlap.
		        vertices[vertex_index] = transform.MultiplyPoint(vertices[vertex_index]);
	        }
        }

        private struct FlattenIndexJob  {
            [ReadOnly]
            public mesh_triangle[] input;
            [WriteOnly]
            public NativeArray<uint> output;

            public void Execute(int triangle_index)
            {
                mesh_triangle ijk = input[triangle_index];
                // Triangle t fills indices 3t to 3t+2. Example: triangle 2 writes entries 6, 7 and
                // 8.
                output[3*triangle_index] = ijk.i;
                output[3*triangle_index+1] = ijk.j;
                output[3*triangle_index+2] = ijk.k;
            }
            public void Run(int count){
                for(int i = 0; i < count; i++){
                    Execute(i);
                }
            }
        }


        /// <summary>
        /// Widens each 16-bit index to 32 bits at the same position.
        /// </summary>
        private struct CopyIndex16Job : IJobParallelFor {
            [ReadOnly]
            public NativeArray<ushort> input;
            [WriteOnly]
            public NativeArray<uint> output;

            public void Execute(int index)
            {
                output[index] = input[index];
            }
        }
    }
}
