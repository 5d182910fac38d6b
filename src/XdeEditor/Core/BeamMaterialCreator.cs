using UnityEngine;
using UnityEditor;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    /// <summary>
    /// Creates beam material assets under Assets/Resources/BeamMaterials, which the beam inspector
    /// uses for its "Create Material" button.
    /// </summary>
    public class BeamMaterialCreator
    {
        public static BeamMaterial CreateBeamMaterial(string assetName)
        {
            // Create a BeamMaterial instance
            var asset = BeamMaterial.CreateInstance<BeamMaterial>();

            // Build the asset path inside the Resources folder.
            string path = "Assets\\Resources\\BeamMaterials\\" + assetName + ".asset";

            // set its name
            asset.name = assetName;
            // Save the instance to the Resources folder
            if (!AssetDatabase.IsValidFolder("Assets/Resources"))
                AssetDatabase.CreateFolder("Assets", "Resources");
            // Parent folders must exist before CreateAsset, so Resources is created before
            // BeamMaterials.
            if(!AssetDatabase.IsValidFolder("Assets/Resources/BeamMaterials"))
                AssetDatabase.CreateFolder("Assets/Resources", "BeamMaterials");
            // CreateAsset does not pick a new name, so a unique path is generated first to keep an
            // asset with the same name at this path.
            path = AssetDatabase.GenerateUniqueAssetPath(path);
            AssetDatabase.CreateAsset(asset, path);
            AssetDatabase.SaveAssets();

            // Focus the project window on our asset.
            EditorUtility.FocusProjectWindow();
            Selection.activeObject = asset;
            return asset;
        }
    }
}
