/*
 * Chooses shaders and builds materials to match the active render pipeline, which is detected at
 * runtime by walking the pipeline asset's type hierarchy for the URP asset type name. Each finder
 * maps to either a URP shader name or a Built-in one and resolves it through Shader.Find. A
 * missing shader is reported with one warning per name and is still returned as null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Interact.Utilities
{
    // Helpers to pick shaders / materials that work in both the Built-in Render Pipeline and URP.
    public static class RenderPipelineUtility
    {
        /// <summary>
        /// Compared as a full-name string, so no compile-time reference to the URP assembly is
        /// needed.
        /// </summary>
        const string k_UrpAssetTypeName = "UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset";

        static readonly HashSet<string> s_MissingShadersLogged = new HashSet<string>();

        public static bool IsUniversalRenderPipelineActive()
        {
            var rpAsset = GraphicsSettings.currentRenderPipeline;
            // With no pipeline asset assigned, the Built-in pipeline is in use.
            if (rpAsset == null) return false;
            // Base types are checked as well, so a subclass of the URP asset still counts as URP.
            for (Type t = rpAsset.GetType(); t != null; t = t.BaseType)
            {
                if (t.FullName == k_UrpAssetTypeName) return true;
            }
            return false;
        }

        // Picks the right particle shader for the active render pipeline.
        public static Shader FindParticlesUnlitShader()
        {
            return FindShaderOrWarn(IsUniversalRenderPipelineActive()
                ? "Universal Render Pipeline/Particles/Unlit"
                : "Particles/Standard Unlit");
        }

        public static Shader FindParticlesLitShader()
        {
            return FindShaderOrWarn(IsUniversalRenderPipelineActive()
                ? "Universal Render Pipeline/Particles/Lit"
                : "Particles/Standard Surface");
        }

        public static Shader FindLitShader()
        {
            return FindShaderOrWarn(IsUniversalRenderPipelineActive()
                ? "Universal Render Pipeline/Lit"
                : "Standard");
        }

        public static Shader FindTextShader()
        {
            return FindShaderOrWarn(IsUniversalRenderPipelineActive()
                ? "Universal Render Pipeline/Unlit"
                : "GUI/Text Shader");
        }

        // Builds an unlit, alpha-blended material for the active RP ("Universal Render Pipeline/Unlit" for URP, "Transparent/Diffuse" for Built-in).
        public static Material CreateTransparentUnlitMaterial(Color p_color)
        {
            if (IsUniversalRenderPipelineActive())
            {
                Material material = new Material(FindShaderOrWarn("Universal Render Pipeline/Unlit"));
                // On URP the surface, blend, depth-write and pass settings, the RenderType tag,
                // the keyword and the queue are all set directly. Together they give standard
                // alpha blending: source colour weighted by its alpha, destination by one minus
                // it, with no depth writes.
                material.SetFloat("_Surface", 1f);
                material.SetFloat("_Blend", 0f);
                material.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
                material.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
                material.SetFloat("_SrcBlendAlpha", (float)BlendMode.One);
                material.SetFloat("_DstBlendAlpha", (float)BlendMode.OneMinusSrcAlpha);
                material.SetFloat("_ZWrite", 0);
                // These passes are turned off so the transparent surface writes neither depth nor
                // motion vectors through them.
                material.SetShaderPassEnabled("DepthOnly", false);
                material.SetShaderPassEnabled("MotionVectors", false);
                material.SetOverrideTag("RenderType", "Transparent");
                material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                // Places the material in the Transparent queue so it draws after opaque geometry.
                material.renderQueue = (int)RenderQueue.Transparent;
                material.color = p_color;
                return material;
            }
            return new Material(FindShaderOrWarn("Transparent/Diffuse")) { color = p_color };
        }

        static Shader FindShaderOrWarn(string p_name)
        {
            Shader shader = Shader.Find(p_name);
            // HashSet.Add returns false for a name already logged, so each missing shader warns
            // only the first time. Shader.Find is still retried on every call.
            if (shader == null && s_MissingShadersLogged.Add(p_name))
            {
                Debug.LogWarning($"[RenderPipelineUtility] Shader '{p_name}' not found at runtime. Add it to Project Settings > Graphics > Always Included Shaders, or reference a material using it from a built scene.");
            }
            return shader;
        }
    }
}
