// Stand-in for the Universal Render Pipeline package's editor: the Project window's Create menu item making a URP asset with
// its Universal Renderer (two assets, the pipeline's renderer list holding the renderer).
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace UnityEditor.Rendering.Universal
{
    static class UniversalRenderPipelineMenu
    {
        [MenuItem("Assets/Create/Rendering/URP Asset (with Universal Renderer)")]
        static void CreateUniversalPipeline()
        {
            string path = EditorApplication.NewAssetPath("New Universal Render Pipeline Asset");
            var renderer = ScriptableObject.CreateInstance<UniversalRendererData>();
            AssetDatabase.CreateAsset(renderer, path.Substring(0, path.Length - ".asset".Length) + "_Renderer.asset");
            var pipeline = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            pipeline.m_RendererDataList[0] = renderer;
            AssetDatabase.CreateAsset(pipeline, path);
            Selection.activeObject = pipeline;
        }
    }
}
