// Stand-in for the Unity engine: Terrain and TerrainData (a height grid sampled bilinearly).
using System;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        float[,] m_Heights = new float[33, 33];
        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        public Bounds bounds => new Bounds(size * 0.5f, size);
        public int heightmapResolution
        {
            get => m_Heights.GetLength(0);
            set => m_Heights = new float[value, value];
        }
        public Vector3 heightmapScale => new Vector3(size.x / (heightmapResolution - 1), size.y, size.z / (heightmapResolution - 1));
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var r = new float[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = m_Heights[yBase + y, xBase + x];
            return r;
        }
        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++) for (int x = 0; x < heights.GetLength(1); x++) m_Heights[yBase + y, xBase + x] = heights[y, x];
        }
        public float GetHeight(int x, int y) => m_Heights[Math.Clamp(y, 0, heightmapResolution - 1), Math.Clamp(x, 0, heightmapResolution - 1)] * size.y;
        /// Height at normalized (x, y), bilinear between grid samples.
        public float GetInterpolatedHeight(float x, float y)
        {
            int n = heightmapResolution - 1;
            float fx = Mathf.Clamp01(x) * n, fy = Mathf.Clamp01(y) * n;
            int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, n), y1 = Math.Min(y0 + 1, n);
            float tx = fx - x0, ty = fy - y0;
            float h = Mathf.Lerp(Mathf.Lerp(m_Heights[y0, x0], m_Heights[y0, x1], tx), Mathf.Lerp(m_Heights[y1, x0], m_Heights[y1, x1], tx), ty);
            return h * size.y;
        }
        internal override bool IsAsset => true;
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public static Terrain activeTerrain => Object.FindFirstObjectByType<Terrain>();
        public static Terrain[] activeTerrains => Object.FindObjectsByType<Terrain>(FindObjectsSortMode.None);
        public Vector3 GetPosition() => transform.position;
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 local = worldPosition - transform.position;
            return terrainData.GetInterpolatedHeight(local.x / terrainData.size.x, local.z / terrainData.size.z);
        }
        public void Flush() { }
        public bool drawHeightmap { get; set; } = true;
        public bool drawTreesAndFoliage { get; set; } = true;
    }
}
