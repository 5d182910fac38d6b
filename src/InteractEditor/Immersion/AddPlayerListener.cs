using System.IO;
using Interact;
using Interact.Immersion;
using InteractEditor.Simulation;
using InteractEditor.Stereo;
using InteractEditor.UI.Windows;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Device;
using RalmeTor.Core.UI;
using XdeNetwork;
using VRMenu = Interact.Immersion.VRMenu;

namespace InteractEditor.Immersion
{
    /// <summary>
    /// Editor-only hook that finishes a player right after the Add Player window creates it:
    /// per-player avatar colour, then type-specific CAVE setup.
    /// </summary>
    public class AddPlayerListener
    {
        // Avatar colors for multiplayer
        private static readonly Color[] AvatarColors =
        {
            new(0.0f, 0.6956f, 1.0f),    // Blue
            new(0.5869f, 0.0f, 1.0f),    // Purple   
            new(1.0f, 1.0f, 0.0f),       // Yellow
            Color.green,                 // Green
            Color.blue,                  // Blue
            new(1.0f, 0.6f, 0.0f),       // Orange,       
            new(1.0f, 0.0f, 0.9148f),    // Purple
            Color.red                    // Red
        };
        private const string PLAYER_MATERIALS_PATH = "Assets/INTERACT_DATA/Players";

        /// <summary>
        /// Runs on every domain reload, so the handler is added once per loaded assembly.
        /// </summary>
        [InitializeOnLoadMethod]
        static void Register()
        {
            AddPlayerWindow.OnPlayerAdded += PlayerPostProcess;
        }

        private static void PlayerPostProcess(AddPlayerWindow.PlayerType p_type, GameObject p_player, int p_playerId, PlayerInfo p_playerInfo, string p_caveConfigPath)
        {
            // Nothing is created or changed when the window gives no player.
            if (p_player == null)
            {
                Debug.LogWarning("No player was given. Post-process aborted.");
                return;
            }

            SetTexturePlayer(p_player, p_playerId, p_playerInfo);

            switch (p_type)
            {
                case AddPlayerWindow.PlayerType.CAVE_6_Faces:
                case AddPlayerWindow.PlayerType.CAVE_8_Faces_With_Ceiling:
                    // Link Player with Interact settings
                    InteractSettingsProxy settingsProxy = p_player.GetComponentInChildren<InteractSettingsProxy>();
                    if (settingsProxy)
                    {
                        // Every CAVE player of these types points to the same project-wide
                        // settings asset.
                        InteractSettings interactSettings = AssetDatabase.LoadAssetAtPath<InteractSettings>(UI.InteractSettingsProvider.interactSettingsPath);
                        settingsProxy.Settings = interactSettings;
                    }

                    // Avatars
                    ImportAvatarMenu.ImportAvatarGlb(InteractEditorSettings.IsWomanAvatar, InteractEditorSettings.s_avatarPath, p_playerInfo);
                    break;
                case AddPlayerWindow.PlayerType.CAVE_Custom:
                    SetCAVEPlayer(p_player, p_caveConfigPath, p_playerId);
                    break;
                case AddPlayerWindow.PlayerType.Online:
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Change the color of the texture used for an avatar, to reflect the player number.
        /// </summary>
        /// <param name="p_player"> Player instance in the scene. </param>
        /// <param name="p_nbPlayer"> Player number. </param>
        /// <param name="p_playerInfo"> Player Info structure used by INTERACT to manage player's parameters. </param>
        private static void SetTexturePlayer(GameObject p_player, int p_nbPlayer, PlayerInfo p_playerInfo) {
            // Player ids are taken as 1-based; the modulo wraps past the palette, e.g. with 8
            // colours player 9 gets index 0, the same as player 1. An id of 0 or below gives a
            // negative index and throws.
            int index         = (p_nbPlayer - 1) % AvatarColors.Length;
            var playerColor   = AvatarColors[index];
            string assetPath  = string.Empty;
            if (!string.IsNullOrEmpty(p_playerInfo.RendererPath))
            {
                Transform tran = p_player.transform.Find(p_playerInfo.RendererPath);
                if (tran != null)
                {
                    Renderer[] _renderers = tran.GetComponentsInChildren<Renderer>();
                    foreach (Renderer _renderer in _renderers)
                    {
                        // Only materials whose name contains "Robot" are recoloured; other
                        // renderers under the path keep their shared material.
                        if (_renderer.sharedMaterial.name.Contains("Robot"))
                        {
                            // One asset per material name and player number, e.g. "Robot_3.mat"
                            // for player 3, so players with the same number share a colour variant
                            // and it is created only once.
                            assetPath = Path.Combine(PLAYER_MATERIALS_PATH, $"{_renderer.sharedMaterial.name}_{p_nbPlayer}.mat");
                            Material variantMat = AssetDatabase.LoadAssetAtPath(assetPath, typeof(Material)) as Material;
                            if (variantMat == null)
                            {
                                // The folder has to exist before CreateAsset can write the new
                                // material there.
                                PersistentDataUtility.CreateDirectoryOfPath(assetPath);
                                variantMat = CreateVariantMaterial(_renderer.sharedMaterial, assetPath, playerColor,
                                    p_playerInfo.ShaderColorParameter);
                            }
                            
                            // Assigning sharedMaterial changes the renderer's reference to the
                            // asset instead of creating a per-instance copy.
                            _renderer.sharedMaterial = variantMat;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Create a Caveconfig from an existing Cave config file.
        /// </summary>
        /// <param name="p_root"> Devices tree root. </param>
        /// <param name="p_caveConfigFile"> Path to the cave config file to load. </param>
        /// <remarks> The cave config file used is the main vrconfig.txt file from Cave. </remarks>
        private static void CreateCaveConfig(Transform p_root, string p_caveConfigFile)
        {
            // Builds the device hierarchy under p_root from the CAVE config file; the devices it
            // creates are what SetCAVEPlayer then searches.
            var importer = new CAVEImporter();
            importer.vrPath = p_caveConfigFile;

            importer.GenerateFromFile(p_root);
        }

        /// <summary>
        /// Set player rigid body & scripts to match the "menu" version. Add necessary scripts for selection, also
        /// add an ArtFlystickMatcher script to handle opening the "Main menu" to manage all VRMenus scripts that are on the
        /// player.
        /// </summary>
        /// <param name="p_player"> The gameobject of the player. </param>
        /// <param name="p_caveConfigFile"> The path to the config file to load. </param>
        /// <param name="p_nbPlayer"> Number of the player for network. </param>
        private static void SetCAVEPlayer(GameObject p_player, string p_caveConfigFile, int p_nbPlayer)
        {
            // Create CAVE config
            // Generate devices
            CreateCaveConfig(p_player.transform.Find("Devices"), p_caveConfigFile);

            // Get devices
            ArtTransform[] _allDevices = p_player.GetComponentsInChildren<ArtTransform>();

            // Taken once for all gloves; a player without a ModeController would make the callback
            // setup below throw.
            VRMenu.ModeController _controller = p_player.GetComponentInChildren<VRMenu.ModeController>();
            int counter = 0;
            foreach (ArtTransform _device in _allDevices)
            {
                if (_device.type == xde_types.art_device.CAVE_DEVICE_GLOVE)
                {
                    // Rename glove
                    if (!_device.name.Contains("Hand"))
                    {
                        _device.name += "Hand";
                    }

                    // Rename glove CHILD "palm" -> contains a renderer to see fingertip and a ToolAttach object
                    GameObject _palm = new GameObject("palm");
                    // The palm and ToolAttach objects are created without Undo registration, so
                    // undoing leaves them in place.
                    _palm.transform.SetParent(_device.transform);

                    GameObject _toolAttach = new GameObject("ToolAttach");
                    _toolAttach.transform.SetParent(_palm.transform);

                    // Add script to open VRMenu and VRMenus script to optimize bandwidth -> to define callbacks manually
                    ArtFlystickMatcher _callbackFingers =
                        Undo.AddComponent<ArtFlystickMatcher>(_device.gameObject);
                    // Two separate matcher components each carry one callback, so the culler below
                    // can point at just one of them.
                    _callbackFingers.m_callbacks = new ArtFlystickMatcher.ArtFlystickCallback[1];
                    
                    _callbackFingers.m_callbacks[0] = new ArtFlystickMatcher.ArtFlystickCallback
                    {
                        buttonCode = 1, // right pinch
                        eventCode = ArtFlystickMatcher.ArtFlystickButtonState.BUTTON_DOWN,
                        cbMatch = new MethodCaller()
                        {
                            targetObject = _controller.gameObject,
                            targetComponent = _controller,
                            targetMethod = "OpenMainMenu"
                        }
                    };

                    ArtFlystickMatcher _callbackPinch =
                        Undo.AddComponent<ArtFlystickMatcher>(_device.gameObject);
                    _callbackPinch.m_callbacks = new ArtFlystickMatcher.ArtFlystickCallback[1];
                    
                    _callbackPinch.m_callbacks[0] = new ArtFlystickMatcher.ArtFlystickCallback
                    {
                        buttonCode = 0, // left pinch
                        eventCode = ArtFlystickMatcher.ArtFlystickButtonState.BUTTON_DOWN,
                        cbMatch = new MethodCaller()
                        {
                            targetObject = _controller.gameObject,
                            targetComponent = _controller,
                            targetMethod = "RightPinchTriggered"
                        }
                    };

                    // An existing culler is reused, so a glove never holds two of them.
                    XdeNetworkCuller culler = _device.gameObject.GetComponent<XdeNetworkCuller>();
                    if (culler == null)
                    {
                        culler = Undo.AddComponent<XdeNetworkCuller>(_device.gameObject);
                    }

                    // The filter ties network culling to this player's number, e.g. "player_2".
                    culler.filter = "player_" + p_nbPlayer.ToString();
                    // Only the matcher that holds button 0 is given to the culler.
                    culler.targetComponent = _callbackPinch;
                    counter++;
                }
            }
        }
        
        /// <summary>
        /// Creates a material variant from a parent material by assigning a color.
        /// </summary>
        /// <param name="p_parent">The parent material acting as the template for the variant.</param>
        /// <param name="p_variantPath">The file path where the variant asset will be saved.</param>
        /// <param name="p_color">The color assigned to the variant material's main color property.</param>
        /// <param name="p_shaderParameter">The name of the shader property to set.</param>
        /// <returns>The newly created material variant.</returns>
        private static Material CreateVariantMaterial(Material p_parent, string p_variantPath, Color p_color, string p_shaderParameter)
        {
            // Copies the parent's shader and properties; the parent asset itself is left
            // unchanged.
            Material variant = new Material(p_parent);
            // The property name comes from PlayerInfo; a name the shader lacks makes SetColor have
            // no visible effect.
            variant.SetColor(Shader.PropertyToID(p_shaderParameter), p_color);
            AssetDatabase.CreateAsset(variant, p_variantPath);

            // Marking dirty before SaveAssetIfDirty is what makes the colour get written to disk.
            EditorUtility.SetDirty(variant);
            AssetDatabase.SaveAssetIfDirty(variant);

            return variant;
        }
    }
}
