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
            // Takes the value as given and zeroes every height, whereas Unity clamps it to one of
            // its fixed sizes from 33 to 4097.
            set => m_Heights = new float[value, value];
        }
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
        public Vector3 GetPosition() => transform.position;
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 local = worldPosition - transform.position;
            return terrainData.GetInterpolatedHeight(local.x / terrainData.size.x, local.z / terrainData.size.z);
        }
    }
}
