/*
 * Holds editor defaults for the avatar outfit and prefab, and writes the color and logo into two
 * shared avatar materials through SetAvatarOutfit. ImportLogo turns a user image into a padded 512
 * by 512 PNG under INTERACT_DATA, reimports it as a sprite and applies it as the outfit logo.
 * ResetPlayersAndPuppetOutfits restores the defaults and pushes them into the materials. The
 * avatar path and the woman-avatar flag are static, so every instance shares them.
 */
using System.IO;
using UnityEditor;
using UnityEngine;

namespace InteractEditor
{
    [CreateAssetMenu(fileName = "InteractEditorSettings", menuName = "INTERACT/InteractEditor Settings")]
    public class InteractEditorSettings : ScriptableObject
    {
        private static string COMPANY_LOGO_PATH = "Assets/INTERACT_DATA/CompanyLogo.png";

        /// <summary>
        /// SetAvatarPath fills this only for .glb assets and clears it on null.
        /// </summary>
        public static string s_avatarPath = "";

        [SerializeField]
        Color m_defaultAvatarOutfitColor;

        [SerializeField]
        Texture2D m_defaultAvatarOutfitLogo;

        [SerializeField]
        GameObject m_defaultAvatarPrefab;
        public GameObject DefaultAvatarPrefab => m_defaultAvatarPrefab;

        /// <summary>
        /// Static, so it is not saved with the asset and is shared by every instance.
        /// </summary>
        static bool s_isWomanAvatar;

        public static bool IsWomanAvatar {
            get => s_isWomanAvatar;

            set => s_isWomanAvatar = value;
        }

        /// <summary>
        /// Unity calls this when the asset is created or reset from the inspector. It sets the
        /// defaults but, unlike ResetPlayersAndPuppetOutfits, does not write them into the
        /// materials.
        /// </summary>
        private void Reset()
        {
            m_defaultAvatarOutfitColor = new Color(226f / 255f, 155f / 255f, 22f / 255f, 1f);
            m_defaultAvatarOutfitLogo = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/interact.png");
            m_defaultAvatarPrefab = null;
            IsWomanAvatar = false;
        }

        public bool SetAvatarPath(GameObject p_avatarGo)
        {
            if (p_avatarGo == null)
            {
                s_avatarPath = "";
                return false;
            }

            // The extension comparison is exact, so ".GLB" fails. A non-.glb asset returns false
            // and leaves any earlier path in place.
            var glb = Path.GetExtension(AssetDatabase.GetAssetPath(p_avatarGo)) == ".glb";
            if (glb)
                s_avatarPath = AssetDatabase.GetAssetPath(p_avatarGo);

            return glb;
        }

        public void SetAvatarOutfit()
        {
            // Both materials are loaded by fixed path. The color goes on both, but the logo only
            // on the top one.
            var topAvatarMaterial = AssetDatabase.LoadAssetAtPath<Material>("Assets/INTERACT/01_IMMERSION/Materials/Avatar/XRTwin_AvatarTop.mat");
            var bottomAvatarMaterial = AssetDatabase.LoadAssetAtPath<Material>("Assets/INTERACT/01_IMMERSION/Materials/Avatar/XRTwin_AvatarBottom.mat");

            topAvatarMaterial.SetColor("_MaskColor", m_defaultAvatarOutfitColor);
            bottomAvatarMaterial.SetColor("_MaskColor", m_defaultAvatarOutfitColor);
            topAvatarMaterial.SetTexture("_LogoTex", m_defaultAvatarOutfitLogo);
        }

        public void ResetPlayersAndPuppetOutfits()
        {
            m_defaultAvatarOutfitColor = new Color(226f / 255f, 155f / 255f, 22f / 255f, 1f);
            m_defaultAvatarOutfitLogo = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/interact.png");

            SetAvatarOutfit();
            m_defaultAvatarPrefab = null;
            IsWomanAvatar = false;
        }

        public void ImportLogo(string p_path)
        {
            // 2^9 = 512 pixels per side for the final square texture.
            int textureMaxSize = (int)(Mathf.Pow(2, 9));

            //Import texture from user file
            var data = File.ReadAllBytes(p_path);
            Texture2D companyLogo = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            companyLogo.LoadImage(data); // this will auto-resize the texture dimensions.
            Debug.Log($"Loaded texture with size size {companyLogo.width} x {companyLogo.height}");

            //Calc resize ratio
            float ratio = (textureMaxSize - 2) / (float)Mathf.Max(companyLogo.width, companyLogo.height);

            int newWidth = (int)(ratio * companyLogo.width);
            int newHeight = (int)(ratio * companyLogo.height);

            var resizedLogo = new Texture2D(newWidth, newHeight, TextureFormat.RGBA32, false);
            Color[] oldPixels = new Color[newWidth * newHeight];

            float widthRatio = 1f / newWidth;
            float heightRatio = 1f / newHeight;

            for (int y = 0; y < newHeight; y++)
                for (int x = 0; x < newWidth; x++)
                {
                    //Scaled pixels
                    float unscaled_x = x * widthRatio;
                    // x / newWidth and y / newHeight are normalized coordinates in [0, 1), as
                    // GetPixelBilinear expects, so each target pixel samples the source at the
                    // same relative spot.
                    float unscaled_y = y * heightRatio;

                    oldPixels[y * newWidth + x] = companyLogo.GetPixelBilinear(unscaled_x, unscaled_y);
                }

            resizedLogo.SetPixels(oldPixels);
            resizedLogo.Apply();

            //Add padding to final texture file
            var paddedText = new Texture2D(textureMaxSize, textureMaxSize, TextureFormat.RGBA32, false);

            Color[] clearColor = new Color[textureMaxSize * textureMaxSize];

            for (int i = 0; i < clearColor.Length; i++)
            {
                clearColor[i] = new Color(0f, 0f, 0f, 0f);
            }

            paddedText.SetPixels(clearColor);

            // Centers the scaled logo in the transparent square. For 510 x 255, the offsets are 1
            // and 128.
            var paddingX = (textureMaxSize - resizedLogo.width) / 2;
            var paddingY = (textureMaxSize - resizedLogo.height) / 2;

            paddedText.SetPixels(paddingX, paddingY, resizedLogo.width, resizedLogo.height, resizedLogo.GetPixels());
            paddedText.Apply();

            //Convert to bytes, save to INTERACT_DATA and load in inspector
            var bytes = paddedText.EncodeToPNG();

            File.WriteAllBytes(COMPANY_LOGO_PATH, bytes);

            // Refresh imports the new PNG first, so an importer exists for the path before its
            // settings are changed.
            AssetDatabase.Refresh();

            TextureImporter textureImporter = AssetImporter.GetAtPath(COMPANY_LOGO_PATH) as TextureImporter;
            if (textureImporter != null)
            {
                textureImporter.textureType = TextureImporterType.Sprite;
                textureImporter.mipmapEnabled = false;
                textureImporter.wrapMode = TextureWrapMode.Clamp;
                textureImporter.SaveAndReimport();
            }

            //Only set outfit when reallocated
            m_defaultAvatarOutfitLogo = AssetDatabase.LoadAssetAtPath<Texture2D>(COMPANY_LOGO_PATH);
            SetAvatarOutfit();
        }
    }
}
