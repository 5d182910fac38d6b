using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace xde.unity.utils
{
    /// <summary>
    /// Centralizes the small set of shader / material choices that differ between the
    /// Built-in Render Pipeline (BRP) and the Universal Render Pipeline (URP).
    ///
    /// XDE's C# code historically reached for "Standard" / "Sprites/Default" / "Transparent/Diffuse".
    /// Under URP those shaders are either missing or show as magenta and log warnings.
    /// This helper picks a correct substitute at runtime based on the active
    /// <see cref="GraphicsSettings.currentRenderPipeline"/>.
    ///
    /// Detection goes through the asset TYPE NAME ("UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset"),
    /// so URP assemblies are not a hard dependency.
    /// </summary>
    public static class XdeShaderCompat
    {
        /// <summary>
        /// Comparing by full type name avoids a compile-time reference to the URP assembly.
        /// </summary>
        const string k_UrpAssetTypeName = "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset";

		public static bool IsUniversalRenderPipelineActive()
        {
            var pipeline = GraphicsSettings.currentRenderPipeline;
            if (pipeline == null) return false;

            // Walks up the base types so that pipeline assets derived from the URP asset are also
            // detected.
            for (Type t = pipeline.GetType(); t != null; t = t.BaseType)
            {
                if (t.FullName == k_UrpAssetTypeName) return true;
            }
            return false;
        }

        /// <summary>
        /// Lit-family shader. BRP gets "Standard"; URP gets "Universal Render Pipeline/Lit".
        /// </summary>
		public static Shader FindLit(string builtInFallback = "Standard")
        {
            // May return null; the missing shader is logged once by name.
            return FindShaderOrWarn(IsUniversalRenderPipelineActive()
                ? "Universal Render Pipeline/Lit"
                : builtInFallback);
        }

        /// <summary>
        /// Transparent unlit material with the given color. Replaces
        /// <c>new Material(Shader.Find("Transparent/Diffuse"))</c>.
        ///
        /// Under URP we build a configured "Universal Render Pipeline/Unlit" material:
        ///   - Surface Type = Transparent (_Surface = 1.0)
        ///   - Blend  = Alpha   (_SrcBlend = SrcAlpha,          _DstBlend = OneMinusSrcAlpha)
        ///   - Blend Alpha      (_SrcBlendAlpha = One,          _DstBlendAlpha = OneMinusSrcAlpha)
        ///   - ZWrite Off
        ///   - depth-only and motion-vectors passes disabled.
        /// </summary>
        public static Material CreateTransparentUnlit(Color color)
        {
            if (IsUniversalRenderPipelineActive())
            {
                var shader = FindShaderOrWarn("Universal Render Pipeline/Unlit");
                if (shader == null) return null;
                var m = new Material(shader);
                // These are the properties that URP's material editor would normally set; setting
                // only the shader leaves the material opaque.
                m.SetFloat("_Surface", 1.0f);                               // 0 = opaque, 1 = transparent
                m.SetFloat("_Blend", 0.0f);                                 // 0 = alpha
                m.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
                m.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
                m.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
                m.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
                m.SetFloat("_ZWrite", 0f);                                  // transparent → no depth write
                m.SetShaderPassEnabled("DepthOnly", false);
                m.SetShaderPassEnabled("MotionVectors", false);
                m.SetOverrideTag("RenderType", "Transparent");
                m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                // 3000 is Unity's Transparent queue, which draws after opaque geometry.
                m.renderQueue = 3000; // transparent geometry queue
                m.color = color;
                return m;
            }
            else
            {
                var shader = FindShaderOrWarn("Transparent/Diffuse");
                if (shader == null) return null;
                var m = new Material(shader);
                m.color = color;
                return m;
            }
        }

        /// <summary>
        /// HashSet.Add returns false for names already logged, so each missing shader is warned
        /// about once per session.
        /// </summary>
        static readonly HashSet<string> s_MissingShadersLogged = new HashSet<string>();

        static Shader FindShaderOrWarn(string name)
        {
            var shader = Shader.Find(name);
            if (shader == null && s_MissingShadersLogged.Add(name))
            {
                Debug.LogWarning($"[XdeShaderCompat] Shader '{name}' not found at runtime. "
                               + "Add it to Project Settings > Graphics > Always Included Shaders, "
                               + "or reference a material using it from a built scene.");
            }
            return shader;
        }
    }
}
