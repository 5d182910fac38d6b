// Stand-in for the Unity engine: Graphics, GL, Gizmos, RenderSettings, QualitySettings, SystemInfo, GeometryUtility, LODGroup,
// Canvas, graphics settings and the URP assets as data (nothing is drawn; the last frame's instanced draws are kept).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Draw calls take their arguments and draw nothing, except that instanced draws are recorded
    /// each frame and read back in the next. The settings classes only hold values, while the
    /// frustum and rectangle helpers do real plane math. The URP types keep renderer data and
    /// features as serialized lists.
    /// </summary>
    public static class Graphics
    {
        /// <summary>
        /// Draws nothing, unlike Unity, which queues the mesh for rendering in this frame.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) => DrawMeshInstanced(mesh, submeshIndex, material, matrices, matrices.Length);
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices) => DrawMeshInstanced(mesh, submeshIndex, material, matrices.ToArray());
        /// <summary>
        /// Records the draw instead of drawing it. The first call of a frame clears the previous
        /// frame's list, so draws made at frameCount 5 are shown by InstancedDraws only while
        /// frameCount is 6.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count)
        {
            if (s_InstancedFrame != Time.frameCount)
                s_Instanced.Clear();
            s_InstancedFrame = Time.frameCount;
            s_Instanced.Add((mesh, material, matrices.Take(count).ToArray()));
        }

        static readonly List<(Mesh mesh, Material material, Matrix4x4[] matrices)> s_Instanced = new List<(Mesh, Material, Matrix4x4[])>();
        static int s_InstancedFrame = -1;

        /// The instanced draws of the last frame played (nothing is drawn, they are kept for the host's `tree`).
        public static IEnumerable<(Mesh mesh, Material material, Matrix4x4[] matrices)> InstancedDraws
            => Application.isPlaying && s_InstancedFrame == Time.frameCount - 1 ? s_Instanced : Enumerable.Empty<(Mesh, Material, Matrix4x4[])>();
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
    }

    public static class GL
    {
        /// Native render-plugin callbacks are not called: no native renderer runs.
        // Calls the native render event function at once (there is no render thread here).
        public static unsafe void IssuePluginEvent(IntPtr callback, int eventID)
        {
            if (callback != IntPtr.Zero) ((delegate* unmanaged[Cdecl]<int, void>)callback)(eventID);
        }
        public static void IssuePluginEvent(int eventID) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Gizmo calls draw nothing here, unlike in the Unity editor's scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Only one quality level exists here, where Unity counts the project's levels.
        /// </summary>
        public static int count => 1;
        public static int antiAliasing { get; set; }
        public static RenderPipelineAsset renderPipeline { get; set; }
        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index) => index == 0 ? renderPipeline : null;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Always true here, where Unity asks the graphics device.
        /// </summary>
        public static bool supportsInstancing => true;
    }

    public static class GeometryUtility
    {
        /// The six planes (left, right, bottom, top, near, far) of the camera's frustum, normals pointing inwards.
        public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);
        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
        {
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] eq = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            for (int i = 0; i < 6; i++)
            {
                var n = new Vector3(eq[i].x, eq[i].y, eq[i].z);
                float len = n.magnitude;
                planes[i] = new Plane(n / len, eq[i].w / len);
            }
        }
        /// True if the box is (at least partly) on the inner side of every plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal, c = bounds.center, e = bounds.extents;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (Vector3.Dot(n, c) + p.distance + r < 0f) return false;
            }
            return true;
        }
    }

    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] m_LODs = Array.Empty<LOD>();
        public bool enabled { get; set; } = true;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int lodCount => m_LODs.Length;
        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        /// Fits the group's reference point and size to the bounds of its renderers.
        public void RecalculateBounds()
        {
            Renderer[] rs = m_LODs.SelectMany(l => l.renderers ?? Array.Empty<Renderer>()).Where(r => r != null).ToArray();
            if (rs.Length == 0) return;
            Bounds b = rs[0].bounds;
            foreach (Renderer r in rs) b.Encapsulate(r.bounds);
            localReferencePoint = transform.InverseTransformPoint(b.center);
            Vector3 s = b.size;
            size = Math.Max(s.x, Math.Max(s.y, s.z));
        }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c) root = c;
                return root;
            }
        }
    }

    public enum StereoRenderingPath { MultiPass = 0, SinglePass = 1, Instancing = 2 }

    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong m_U64_0, m_U64_1;
        public Hash128(ulong u64_0, ulong u64_1) { m_U64_0 = u64_0; m_U64_1 = u64_1; }
        public static Hash128 Compute(string data)
        {
            // Hashes the UTF-8 bytes with MD5 here, so hashes and their strings differ from
            // Unity's for the same input.
            byte[] h = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(data ?? string.Empty));
            return new Hash128(BitConverter.ToUInt64(h, 0), BitConverter.ToUInt64(h, 8));
        }
        public override string ToString()
            => string.Concat(BitConverter.GetBytes(m_U64_0).Concat(BitConverter.GetBytes(m_U64_1)).Select(x => x.ToString("x2")));
        public bool Equals(Hash128 other) => m_U64_0 == other.m_U64_0 && m_U64_1 == other.m_U64_1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => m_U64_0.GetHashCode() ^ m_U64_1.GetHashCode();
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    public static class RectTransformUtility
    {
        /// True if the screen point falls inside the rectangle as seen by cam (null cam: a screen-space overlay canvas).
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            return rect.rect.Contains((Vector2)rect.InverseTransformPoint(world));
        }
        static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = screenPoint;
            if (cam == null) return true;
            Ray ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float vdot = Vector3.Dot(ray.direction, plane.normal);
            if (Math.Abs(vdot) < 1E-9f) return false;
            float enter = (-Vector3.Dot(ray.origin, plane.normal) - plane.distance) / vdot;
            worldPoint = ray.GetPoint(enter);
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    // The project's graphics settings asset (ProjectSettings/GraphicsSettings.asset), with its shaders always included in builds.
    public sealed class GraphicsSettings : Object
    {
        [SerializeField] List<Shader> m_AlwaysIncludedShaders = new List<Shader>();

        /// The render pipeline in use: QualitySettings' if set, else the default one (null: the built-in pipeline).
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline ?? defaultRenderPipeline;
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        [SerializeField] bool m_Active = true;
        public bool isActive => m_Active;
        public void SetActive(bool active) { m_Active = active; }
        public virtual void Create() { }
    }

    public abstract class ScriptableRendererData : ScriptableObject
    {
        [SerializeField] internal List<ScriptableRendererFeature> m_RendererFeatures = new List<ScriptableRendererFeature>(10);
        [SerializeField] internal List<long> m_RendererFeatureMap = new List<long>(10);
        public bool TryGetRendererFeature<T>(out T rendererFeature) where T : ScriptableRendererFeature
        {
            rendererFeature = m_RendererFeatures.OfType<T>().FirstOrDefault();
            return rendererFeature != null;
        }
        /// <summary>
        /// Does nothing here, where URP marks the renderer to be rebuilt.
        /// </summary>
        public new void SetDirty() { }
    }

    public class UniversalRendererData : ScriptableRendererData
    {
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] internal ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[1];
        public ScriptableRendererData[] rendererDataList => m_RendererDataList;
    }
}
