// Stand-in for the Unity editor's Project window item Assets/Create/Material: a new material asset with the render
// pipeline's default shader (URP Lit when a pipeline asset is set, else Standard), in the selected folder, selected.
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEditor
{
    static class CreateMaterialMenu
    {
        [MenuItem("Assets/Create/Material")]
        static void CreateMaterial()
        {
            var material = new Material(Shader.Find(GraphicsSettings.currentRenderPipeline != null ? "Universal Render Pipeline/Lit" : "Standard"));
            AssetDatabase.CreateAsset(material, EditorApplication.NewAssetPath("New Material", ".mat"));
            Selection.activeObject = material;
        }
    }
}
