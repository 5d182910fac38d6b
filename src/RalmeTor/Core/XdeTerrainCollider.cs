/*
 * Builds collision meshes for a Unity Terrain at Awake. A chosen rectangle of the terrain is split
 * into a square grid of chunks. Each chunk samples terrain heights at the coarsest detail level
 * that stays within maxError. WeldChunks then bends the borders of finer chunks so they follow
 * their coarser neighbours' edges. The chunks are grouped into meshSubdivisions × meshSubdivisions
 * child objects, each carrying an XdeMeshCollider and, optionally, a renderer. All chunks live in
 * one row-major list, shared by GenerateChunks, WeldChunk and GenerateMeshes through GetChunk.
 * OnDrawGizmosSelected only outlines the selected region in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RalmeTor.Core
{
    
    /// <summary>
    /// A negative execution order makes this Awake, and so the collider generation, run before the
    /// Awake of scripts that use the default order.
    /// </summary>
    [DefaultExecutionOrder(-10)]
    public class XdeTerrainCollider : MonoBehaviour
    {
        [Tooltip("Terrain used for collider")]
        public Terrain terrain;

        /// <summary>
        /// Copied onto each generated XdeMeshCollider.
        /// </summary>
        [Tooltip("Dilation value to apply to generated Mesh Collider")]
        public double dilation;
        
        [Tooltip("Create a mesh renderer to visualize generated mesh")]
        public bool createRenderer;
        
        [Tooltip("Material to apply to renderer if used")]
        public Material material;

        /// <summary>
        /// Fractions of the terrain's size: the x and width fields span the terrain's X axis, and
        /// the y and height fields span its Z axis. The default covers the whole terrain.
        /// </summary>
        [Tooltip("Part of the terrain to physicalise")]
        public Rect colliderBounds = new Rect(0, 0, 1, 1);

        [Tooltip("Subdivision of collider into several meshes"), Range(1, 1000)]
        public int meshSubdivisions = 1;

        [Tooltip("Resolution of grid for each collider mesh"), Range(1, 1000)]
        public int meshResolution = 10;

        [Tooltip("Maximal subdivision level of a grid chunk"), Range(0, 20)]
        public int maxDepth = 5;

        /// <summary>
        /// The largest height difference allowed between a coarsened chunk and its full-detail
        /// samples before coarsening stops.
        /// </summary>
        [Tooltip("Maximum error allowed when lowering chunk detail level (meters)")]
        public float maxError = 1;
        
        /// <summary>
        /// Row-major, with index i + j * GridResolution, where i runs along X and j along Z.
        /// </summary>
        private List<TerrainChunk> chunks;

        /// <summary>
        /// Chunks per side of the whole collider region, since each mesh holds meshResolution - 1
        /// chunks per side. With meshResolution 10 and meshSubdivisions 2 this is 18 per side, 324
        /// chunks in all. A meshResolution of 1 gives zero chunks.
        /// </summary>
        public int GridResolution => (meshResolution - 1) * meshSubdivisions;

        /// <summary>
        /// Splits the XZ rectangle from b0 to b1 into equal chunks. Each chunk starts from 2 points
        /// per side, may refine up to maxDepth, and is sampled at once. Welding comes last because
        /// it reads the neighbours of every chunk.
        /// </summary>
        private void GenerateChunks(Vector3 b0, Vector3 b1)
        {
            int size = GridResolution;
            float stepX = (b1.x - b0.x) / size;
            float stepZ = (b1.z - b0.z) / size;
            
            chunks = new List<TerrainChunk>(size * size);
            
            for (int j = 0; j < size; j++)
            {
                for (int i = 0; i < size; i++)
                {
                    Vector3 chunkMinBound = new Vector3(b0.x + i * stepX, 0, b0.z + j * stepZ);
                    Vector3 chunkMaxBound = chunkMinBound + new Vector3(stepX, 0, stepZ);
                    
                    TerrainChunk chunk = new TerrainChunk(terrain, i, j, chunkMinBound, chunkMaxBound, 2, maxDepth, maxError);
                    chunks.Add(chunk);
                    chunk.GeneratePoints();
                }
            }
            
            WeldChunks();
        }

        /// <summary>
        /// Returns null outside the grid, which lets WeldChunk skip missing neighbours at the
        /// region's border.
        /// </summary>
        private TerrainChunk GetChunk(int i, int j)
        {
            int size = GridResolution;
            if (i < 0 || j < 0 || j >= size || i >= size)
                return null;
            return chunks[i + j * size];
        }

        // Fix chunks: This is intended to link points from 2 adjacent chunks with different depths
        //  - on X dir: the point that are shared by chunks are not the same
        //  - on Z dir: the border of a chunk can be misaligned
        private void WeldChunks()
        {
            // Both loops span the same square range, so passing (j, i) still visits every chunk
            // exactly once.
            int gridResolution = GridResolution;
            for (int j = 0; j < gridResolution; j++)
            { 
                for (int i = 0; i < gridResolution; i++)
                {
                    WeldChunk(j, i);
                }
        	}
        }

        /// <summary>
        /// For each neighbour coarser than this chunk, rewrites the heights of this chunk's border
        /// vertices that fall between two neighbour vertices, interpolating linearly along the
        /// neighbour's edge. Vertices at shared positions and all X and Z values are left alone.
        /// Only the finer chunk of a pair changes, and equal depths are skipped. Example: this
        /// chunk at depth 2 has 5 points per side and the neighbour at depth 1 has 3, so factor is
        /// 2. Border vertices 1 and 3 then get the midpoints of neighbour vertices 0–1 and 1–2.
        /// </summary>
        private void WeldChunk(int I, int J)
        {
        	TerrainChunk chunk = GetChunk(I, J);
        	int size = chunk.GridSize;
            // The right neighbour (+X) shares its first column, x = 0, with this chunk's last
            // column, x = size - 1.
            TerrainChunk rightNeighbor = GetChunk(I + 1, J);
            if (rightNeighbor != null && rightNeighbor.depth < chunk.depth)
            {
                int dDepth = chunk.depth - rightNeighbor.depth;
                int factor = 1 << dDepth;
                int chunkSize = rightNeighbor.GridSize;
                int vertPos = size - 1;
                float step = 1.0f / factor;
                for (int j = 0; j < chunkSize - 1; j++)
                {
                    float yOrigin = rightNeighbor.points[chunkSize * j].y;
                    float yEnd = rightNeighbor.points[chunkSize * (j + 1)].y;
                    for (int i = 1; i < factor; i++)
                    {
                        // Neighbour edge segment j covers this chunk's border vertices from j *
                        // factor to (j + 1) * factor. Only the vertices strictly between those two
                        // are set.
                        int index = j * factor + i;
                        float pos = step * i;
                        chunk.points[vertPos + size * index].y = yOrigin * (1.0f - pos) + yEnd * pos;
                    }
                }
            }

            // The left neighbour's last column meets this chunk's first column.
            TerrainChunk leftNeighbor = GetChunk(I - 1, J);
            if (leftNeighbor != null && leftNeighbor.depth < chunk.depth)
            {
                int dDepth = chunk.depth - leftNeighbor.depth;
                int factor = 1 << dDepth;
                int chunkSize = leftNeighbor.GridSize;
                int vertPos = 0;
                float step = 1.0f / factor;
                for (int j = 0; j < chunkSize - 1; j++)
                {
                    int origin = chunkSize - 1;
                    float yOrigin = leftNeighbor.points[origin + chunkSize * j].y;
                    float yEnd = leftNeighbor.points[origin + chunkSize * (j + 1)].y;
                    for (int i = 1; i < factor; i++)
                    {
                        int index = j * factor + i;
                        float pos = step * i;
                        chunk.points[vertPos + size * index].y = yOrigin * (1.0f - pos) + yEnd * pos;
                    }
                }
            }

            // Up is +Z, so the neighbour's first row meets this chunk's last row. Within a row,
            // vertices advance along X.
            TerrainChunk upNeighbor = GetChunk(I, J + 1);
            if (upNeighbor != null && upNeighbor.depth < chunk.depth)
            {
                int dDepth = chunk.depth - upNeighbor.depth;
                int factor = 1 << dDepth;
                int chunkSize = upNeighbor.GridSize;
                int vertRow = size - 1;
                float step = 1.0f / factor;
                for (int j = 0; j < chunkSize - 1; j++)
                {
                    int origin = 0;
                    float yOrigin = upNeighbor.points[j + chunkSize * origin].y;
                    float yEnd = upNeighbor.points[j + 1 + chunkSize * origin].y;
                    for (int i = 1; i < factor; i++)
                    {
                        int vertPos = j * factor + i;
                        float pos = step * i;
                        chunk.points[vertPos + size * vertRow].y = yOrigin * (1.0f - pos) + yEnd * pos;
                    }
                }
            }

            // Down is -Z, so the neighbour's last row meets this chunk's first row.
            TerrainChunk downNeighbor = GetChunk(I, J - 1);
            if (downNeighbor != null && downNeighbor.depth < chunk.depth)
            {
                int dDepth = chunk.depth - downNeighbor.depth;
                int factor = 1 << dDepth;
                int chunkSize = downNeighbor.GridSize;
                int vertRow = 0;
                float step = 1.0f / factor;
                for (int j = 0; j < chunkSize - 1; j++)
                {
                    int origin = chunkSize - 1;
                    float yOrigin = downNeighbor.points[j + chunkSize * origin].y;
                    float yEnd = downNeighbor.points[j + 1 + chunkSize * origin].y;
                    for (int i = 1; i < factor; i++)
                    {
                        int vertPos = j * factor + i;
                        float pos = step * i;
                        chunk.points[vertPos + size * vertRow].y = yOrigin * (1.0f - pos) + yEnd * pos;
                    }
                }
            }
        }

        /// <summary>
        /// Converts colliderBounds into world X and Z limits, builds and welds all chunks, and then
        /// emits one mesh per block of chunks.
        /// </summary>
        private void GenerateMeshes()
        {
            Bounds terrainBounds = terrain.terrainData.bounds;
            Vector3 terrainPos = terrain.GetPosition();
            Vector3 terrainMinBound = terrainBounds.min + terrainPos;
            Vector3 terrainMaxBound = terrainBounds.max + terrainPos;
            // Y is zeroed because chunk bounds are flat; heights come later, from terrain sampling
            // inside each chunk.
            terrainMinBound.y = terrainMaxBound.y = 0;

            float minX = Mathf.Lerp(terrainMinBound.x, terrainMaxBound.x, colliderBounds.xMin);
            float maxX = Mathf.Lerp(terrainMinBound.x, terrainMaxBound.x, colliderBounds.xMax);
            float minZ = Mathf.Lerp(terrainMinBound.z, terrainMaxBound.z, colliderBounds.yMin);
            float maxZ = Mathf.Lerp(terrainMinBound.z, terrainMaxBound.z, colliderBounds.yMax);
            Vector3 colliderMinBound = new Vector3(minX, 0, minZ);
            Vector3 colliderMaxBound = new Vector3(maxX, 0, maxZ);
            
            GenerateChunks(colliderMinBound, colliderMaxBound);

            for (int j = 0; j < meshSubdivisions; j++)
            {
                for (int i = 0; i < meshSubdivisions; i++)
                {
                    // Only a capacity hint, and the lists grow past it when chunks hold more
                    // points. With meshResolution 10 and maxDepth 5 it is 100 << 2 = 400 vertices
                    // and 2400 indices.
                    int cubes = (meshResolution * meshResolution) << (maxDepth / 2);
                    List<Vector3> vertices = new List<Vector3>();
                    vertices.Capacity = cubes;
                    List<int> indices = new List<int>(cubes * 6);
                    int vertexOffset = 0;
                    {
                        int size = meshResolution - 1;
                        for (int y = 0; y < size; y++)
                        {
                            for (int x = 0; x < size; x++)
                            {
                                // Maps local chunk (x, y) inside block (i, j) to its index in the
                                // whole grid.
                                int gridX = i * size + x;
                                int gridY = j * size + y;
                                
                                TerrainChunk chunk = GetChunk(gridX, gridY);
                                if (chunk != null)
                                {
                                    // Each chunk's points are appended as a separate block, so the
                                    // border vertices of adjacent chunks are duplicated rather
                                    // than shared.
                                    vertices.AddRange(chunk.points);

                                    int chunkSize = chunk.GridSize;
                                    int gridSize = chunkSize - 1;
                    		
                                    for (int p = 0; p < gridSize; p++)
                                    {
                                        for (int q = 0; q < gridSize; q++)
                                        {
                                            // p runs along X and q along Z, and vertexOffset
                                            // shifts the index into this chunk's block.
                                            int index = p + q * chunkSize + vertexOffset;
                                            // Two triangles per cell, both clockwise seen from
                                            // above. Unity treats clockwise as front-facing, so
                                            // RecalculateNormals gives upward normals.
                                            indices.Add(index); indices.Add(index + chunkSize + 1); indices.Add(index + 1);
                                            indices.Add(index); indices.Add(index + chunkSize); indices.Add(index + chunkSize + 1);
                                        }
                                    }
                                    // Moves past this chunk's chunkSize² vertices.
                                    vertexOffset += chunkSize * chunkSize;
                                }
                            }
                        }
                    }
                    Mesh mesh = new Mesh();
                    mesh.name = terrain.name + $"_xdecollider{i}_{j}";
                    mesh.indexFormat = IndexFormat.UInt32; // Allow more than 64K indices
                    // create new colliders
                    mesh.vertices = vertices.ToArray();
                    mesh.triangles = indices.ToArray();
                    mesh.RecalculateBounds();
                    mesh.RecalculateNormals();

                    GameObject obj = new GameObject($"terrainCollider{i}_{j}");
                    // With worldPositionStays false the child sits at identity relative to this
                    // object. The vertices hold world coordinates, so they match the terrain only
                    // while this object has an identity world transform.
                    obj.transform.SetParent(gameObject.transform, false);
                    MeshFilter meshFilter = obj.AddComponent<MeshFilter>();
                    meshFilter.sharedMesh = mesh;

                    XdeMeshCollider meshCollider = obj.AddComponent<XdeMeshCollider>();
                    meshCollider.dilation = dilation;
                    meshCollider.mesh = mesh;

                    if (createRenderer)
                    {
                        MeshRenderer meshRenderer = obj.AddComponent<MeshRenderer>();
                        meshRenderer.material = material;
                    }
                }
            }
        }
        
        /// <summary>
        /// Outlines the collider region in yellow, following the terrain surface lifted by 10
        /// units, with GridResolution &lt;&lt; (maxDepth / 4) sample points per edge.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (terrain == null)
            {
                return;
            }
            
            // SampleHeight returns heights relative to the terrain, so the terrain's Y is added
            // back, plus the 10-unit lift.
            float verticalOffset = 10 + terrain.GetPosition().y;
            
            // Compute bounds
            Bounds terrainBounds = terrain.terrainData.bounds;
            Vector3 terrainPos = terrain.GetPosition();
            Vector3 terrainMinBound = terrainBounds.min + terrainPos;
            Vector3 terrainMaxBound = terrainBounds.max + terrainPos;
            float minX = Mathf.Lerp(terrainMinBound.x, terrainMaxBound.x, colliderBounds.xMin);
            float maxX = Mathf.Lerp(terrainMinBound.x, terrainMaxBound.x, colliderBounds.xMax);
            float minZ = Mathf.Lerp(terrainMinBound.z, terrainMaxBound.z, colliderBounds.yMin);
            float maxZ = Mathf.Lerp(terrainMinBound.z, terrainMaxBound.z, colliderBounds.yMax);
            
            // Example: 18 chunks per side and maxDepth 5 give 18 << 1 = 36 points per edge, which
            // is 35 segments. A value of 0 or less falls back to 10.
            int subdivisions = GridResolution << (maxDepth / 4);
            if (subdivisions <= 0)
                subdivisions = 10;
            float step = 1.0f / (subdivisions - 1);
            
            Gizmos.color = Color.yellow;
            // Minimal Z lines
            Vector3 origin = new Vector3(minX, 0, minZ);
            origin.y = terrain.SampleHeight(origin) + verticalOffset;
            for (int i = 0; i < subdivisions - 1; i++)
            {
                Vector3 dest = new Vector3(Mathf.Lerp(minX, maxX, (i + 1) * step), 0, minZ);
                dest.y = terrain.SampleHeight(dest) + verticalOffset;
                Gizmos.DrawLine(origin, dest);
                origin = dest;
            }
            // Minimal X lines
            origin = new Vector3(minX, 0, minZ);
            origin.y = terrain.SampleHeight(origin) + verticalOffset;
            for (int i = 0; i < subdivisions - 1; i++)
            {
                Vector3 dest = new Vector3(minX, 0, Mathf.Lerp(minZ, maxZ, (i + 1) * step));
                dest.y = terrain.SampleHeight(dest) + verticalOffset;
                Gizmos.DrawLine(origin, dest);
                origin = dest;
            }
            // Maximal Z lines
            origin = new Vector3(minX, 0, maxZ);
            origin.y = terrain.SampleHeight(origin) + verticalOffset;
            for (int i = 0; i < subdivisions - 1; i++)
            {
                Vector3 dest = new Vector3(Mathf.Lerp(minX, maxX, (i + 1) * step), 0, maxZ);
                dest.y = terrain.SampleHeight(dest) + verticalOffset;
                Gizmos.DrawLine(origin, dest);
                origin = dest;
            }
            // Maximal X lines
            origin = new Vector3(maxX, 0, minZ);
            origin.y = terrain.SampleHeight(origin) + verticalOffset;
            for (int i = 0; i < subdivisions - 1; i++)
            {
                Vector3 dest = new Vector3(maxX, 0, Mathf.Lerp(minZ, maxZ, (i + 1) * step));
                dest.y = terrain.SampleHeight(dest) + verticalOffset;
                Gizmos.DrawLine(origin, dest);
                origin = dest;
            }
        }

        /// <summary>
        /// Meshes are built only here, once, so changing the fields later does not rebuild them.
        /// </summary>
        void Awake()
        {
            GenerateMeshes();
        }
        
        
        /// <summary>
        /// One chunk's adaptive height grid. Points are row-major with index i + GridSize * j,
        /// where i runs along X and j along Z. GridSize grows with depth: with startResolution 2,
        /// depths 0, 1, 2 and 5 give 2, 3, 5 and 33 points per side.
        /// </summary>
        public class TerrainChunk
        {
            public int X, Z;
            private Vector3 minBound, maxBound;
            /// <summary>
            /// depth is the detail level that GeneratePoints chooses, and it stays 0 until that
            /// call.
            /// </summary>
            public int depth, maxDepth, startResolution;
            /// <summary>
            /// heavyPoints holds the full-detail samples only during GeneratePoints and is null
            /// afterwards.
            /// </summary>
            public Vector3[] points = null, heavyPoints = null;
        	public Terrain terrain;
        	
        	private float maxError;
        	
            public int GridSize => DepthResolution(depth);
            
            public TerrainChunk(Terrain terr, int x, int z, Vector3 mnBound, Vector3 mxBound, int res, int mxdepth, float mxError)
            {
        		terrain = terr;
                X = x; Z = z;
                maxDepth = mxdepth;
                depth = 0;
                startResolution = res;
                minBound = mnBound;
                maxBound = mxBound;
                
                this.maxError = mxError;
            }

            /// <summary>
            /// Points per side at level d: startResolution - 1 cells, doubled d times, plus one.
            /// </summary>
            private int DepthResolution(int d) => ((startResolution - 1) << d) + 1;

            // Can only be executed ONCE after creating chunk
            public void GeneratePoints()
            {
                // detailDepth counts how many coarsening levels stayed within maxError, so the
                // kept depth is maxDepth minus that count.
                int detailDepth = CheckResolution();
                depth = maxDepth - detailDepth;
                int chunkResolution = GridSize;
                int factor = 1 << detailDepth;
                int gridResolution = DepthResolution(maxDepth);
                points = new Vector3[chunkResolution * chunkResolution];
                for (int j = 0 ; j < chunkResolution ; j++)
                {
                    for (int i = 0; i < chunkResolution ; i++)
        			{
                        // Keeps every factor-th sample on both axes. Example: maxDepth 5 gives 33
                        // full-detail points per side; detailDepth 3 then gives depth 2 and factor
                        // 8, keeping rows and columns 0, 8, 16, 24 and 32.
                        points[i + chunkResolution * j] = heavyPoints[factor * (i + gridResolution * j)];
        			}
        		}
                heavyPoints = null;
            }

            // Fills heavyPoints with high detail grid and return how much we can lower the detail
            // The max allow level of detail is set with maxDepth
            private int CheckResolution()
            {
        		int gridResolution = DepthResolution(maxDepth);
                // Samples the terrain at full detail in world coordinates, with the terrain's Y
                // added to the relative height.
                heavyPoints = new Vector3[gridResolution * gridResolution];
                int size = gridResolution - 1; // amount of cells
                float stepX = (maxBound.x - minBound.x) / size;
                float stepZ = (maxBound.z - minBound.z) / size;
	
                for (int j = 0 ; j < gridResolution ; j++)
                {
                    for (int i = 0; i < gridResolution ; i++)
                    {
                        Vector3 point = new Vector3(minBound.x + i * stepX, 0, minBound.z + j * stepZ);
                        point.y = terrain.SampleHeight(point) + terrain.GetPosition().y;
                        heavyPoints[i + gridResolution * j] = point;
                    }
                }
                for (int i = 0; i < maxDepth; i++) // iterate depth
                {
                    // we're going to check level of detail by lowering resolution
                    // with progressive lowering resolution, the error of points to terrain
                    // increases. We stop when the error exceeds the tolerance,
                    // in that case return the current level
                
                    // to compute the real height differences we can't simply compute
                    // the difference between high terrain resolution and lowered resolution
                
                    // we keep a copy of high terrain resolution for comparison
                    // and keep computing the lowered resolution to interpolate heights
        		
                    int depth = maxDepth - i - 1; // reverse depth order 
                    // factor is 2^(i + 1) fine cells per coarse cell, so cellsCount × factor
                    // always equals the full-detail cell count. Example: with maxDepth 5 and i =
                    // 0, the local depth is 4, and 16 coarse cells of 2 fine cells each span 32.
                    int factor = 2 << i; // with size = 2^n, when n goes up, 2^k, k < n. Starting at 1 (two points side-by-side )
                    
                    int cellsCount = DepthResolution(depth) - 1;
                    float step = 1.0f / factor;
                    for (int j = 0 ; j < cellsCount ; j++)
                    {
                        for (int k = 0; k < cellsCount ; k++)
                        {
                            // j picks the coarse cell along X and k along Z.
                            int indexCell = factor * j + gridResolution*factor * k;
                            // I'm trying to get the 4 heights at position
                            // (0,0), (1,0), (0,1), (1,1)

						    float y0 = heavyPoints[indexCell].y; // (0, 0)
                            float y1 = heavyPoints[indexCell + factor].y; // +factor = (1, 0)
                            float y2 = heavyPoints[indexCell + gridResolution*factor].y; // +resolution*factor = (0,1)
                            float y3 = heavyPoints[indexCell + gridResolution*factor + factor].y; // (1, 1)
                
                            for(int l = 0; l < factor; l++)
                            {
                                for(int m = 0; m < factor; m++)
                                {
                                    if(l == 0 && m == 0) continue; // already exists in grid, don't compare to itself!
                                    // Bilinear estimate: l moves along X within the lower and the
                                    // upper edge, and m blends between them along Z.
                                    float y = Mathf.Lerp(Mathf.Lerp(y0, y1, l * step), Mathf.Lerp(y2, y3, l * step), m * step);
                                    float realY = heavyPoints[indexCell + l + gridResolution * m].y;
                                    // Returning i means i levels passed. With i = 0 no coarsening
                                    // is allowed, and the chunk keeps full detail.
                                    if(Mathf.Abs(y - realY) > maxError)
                                        return i;
                                }
                            }
                        }
                    }
                }
                // Every level passed, so the chunk drops to depth 0, which is just its four
                // corners.
                return maxDepth;
            }
        }
    }
}
