/*
 * Editor window that lets the user pick an environment for the open scene and then builds it.
 * OnGUI lazily creates the styles and loads the tile textures once into static fields. It draws a
 * background, a title, three image tiles whose selection is kept in m_environment, and OK and
 * Cancel buttons. OK closes the window and hands the choice to AddEnvironment, which can also be
 * called directly with batch mode set to skip the follow-up dialog. AddEnvironment removes default
 * and earlier environment objects, sets lighting and color space, instantiates and fully unpacks
 * the chosen prefab, then opens Add Player.
 */
using System;
using System.IO;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;
using System.Threading.Tasks;
using Interact;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace InteractEditor.UI.Windows
{
    public class AddEnvironmentWindow : InteractWindow
    {
        public enum Environment
        {
            FACTORY,
            LAB,
            WAREHOUSE,
            CITY
        }

        private static readonly Color DarkGreyColor = new Color(0.23529412f, 0.23529412f, 0.23137255f, 1);
        private static readonly Color BlueColor = new Color(0.09411765f, 0.54117650f, 0.81568627f, 1.0f);

        /// <summary>
        /// Alpha 0.8 makes the title bar background and the button text slightly translucent over
        /// the window background.
        /// </summary>
        private static readonly Color WhiteColor = new Color(0.9490196f, 0.9490196f, 0.9490196f, 0.8f);

        public Environment m_environment = Environment.FACTORY;

        /// <summary>
        /// These textures are static, so they load once and serve every instance of this window
        /// until a domain reload clears them. SetupGui treats a null s_labSelected as the signal to
        /// load all of them.
        /// </summary>
        private static Texture2D s_labSelected;
        private static Texture2D s_labUnselected;
        private static Texture2D s_labHovered;
        private static Texture2D s_warehouseSelected;
        private static Texture2D s_warehouseUnselected;
        private static Texture2D s_warehouseHovered;
        private static Texture2D s_factorySelected;
        private static Texture2D s_factoryUnselected;
        private static Texture2D s_factoryHovered;


        /// <summary>
        /// These styles are built lazily in SetupGui because GUI.skin can only be used inside
        /// OnGUI.
        /// </summary>
        private GUIStyle m_buttonStyle;
        private GUIStyle m_labelStyle;
        private GUIStyle m_toggleStyle;

        protected override void SetupGui()
        {
            SetButtonStyle();
            SetLabelStyle();
            SetToggleStyle();
            if (s_labSelected == null)
            {
                LoadData();
            }
        }

        protected override void LoadData()
        {
            // The background goes into InteractWindow's shared field, which OnGUI draws. A missing
            // file loads as null.
            InteractWindow.m_background =
                AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/INTERACT_Bkg.png");

            s_factorySelected =
                AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/Factory_Selected.png");
            s_factoryUnselected = AssetDatabase.LoadAssetAtPath<Texture2D>(
                "Assets/INTERACT/00_CORE/MenuIcons/Factory_Unselected.png");
            s_factoryHovered =
                AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/Factory_Hover.png");

            s_labSelected =
                AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/WhiteLab_Selected.png");
            s_labUnselected = AssetDatabase.LoadAssetAtPath<Texture2D>(
                "Assets/INTERACT/00_CORE/MenuIcons/WhiteLab_Unselected.png");
            s_labHovered = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/WhiteLab_Hover.png");

            s_warehouseSelected = AssetDatabase.LoadAssetAtPath<Texture2D>(
                "Assets/INTERACT/00_CORE/MenuIcons/Warehouse_Selected.png");
            s_warehouseUnselected = AssetDatabase.LoadAssetAtPath<Texture2D>(
                "Assets/INTERACT/00_CORE/MenuIcons/Warehouse_Unselected.png");
            s_warehouseHovered =
                AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/Warehouse_Hover.png");
        }

        private void SetButtonStyle()
        {
            if (m_buttonStyle == null)
            {
                m_buttonStyle = new GUIStyle(GUI.skin.button)
                {
                    fixedHeight = 28,
                    fixedWidth = 100,
                    fontSize = 15,
                    normal = { textColor = WhiteColor },
                    active = { textColor = WhiteColor }
                };
            }
        }


        private void SetLabelStyle()
        {
            if (m_labelStyle == null)
            {
                m_labelStyle = new GUIStyle(GUI.skin.label);
                // A 1x1 texture filled with WhiteColor gives the title label a solid translucent
                // background. Apply uploads that pixel so it can be drawn.
                Texture2D whiteTexture = new Texture2D(1, 1);
                whiteTexture.SetPixel(0, 0, WhiteColor);
                whiteTexture.Apply();
                m_labelStyle.normal.background = whiteTexture;
                m_labelStyle.normal.textColor = BlueColor;
                m_labelStyle.fontSize = 18;
                m_labelStyle.fixedHeight = 30f;
                m_labelStyle.alignment = TextAnchor.MiddleCenter;
            }
        }

        private void SetToggleStyle()
        {
            if (m_toggleStyle == null)
            {
                // The style is empty, so each tile shows only its background texture at a fixed
                // 260 by 260 pixels.
                m_toggleStyle = new GUIStyle()
                {
                    fixedHeight = 260,
                    fixedWidth = 260
                };
            }
        }

        /// <summary>
        /// Repaints on every editor update while the pointer is over this window, so the hover
        /// textures follow the mouse.
        /// </summary>
        void Update()
        {
            // mouseOverWindow is null when the pointer is over no editor window. The resulting
            // exception is caught and swallowed, and no repaint happens.
            try
            {
                if (EditorWindow.mouseOverWindow.GetType() == typeof(AddEnvironmentWindow))
                {
                    Repaint();
                }
            }
            catch
            {
            }
        }

        private void TitleBarGui()
        {
            GUI.backgroundColor = BlueColor;
            // Overrides the blue text color set when the style was built, so the title always
            // draws in white.
            m_labelStyle.normal.textColor = Color.white;
            GUILayout.Label("Choose an environment", m_labelStyle);
            GUI.backgroundColor = Color.white;
        }

        private void EnvironmentsGui()
        {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();

            // One style object serves all three tiles, so its normal and hover backgrounds are
            // reassigned just before each button. The tile matching m_environment shows its
            // selected texture.
            m_toggleStyle.normal.background = (m_environment == Environment.FACTORY) ? s_factorySelected : s_factoryUnselected;
            m_toggleStyle.hover.background = s_factoryHovered;
            if (GUILayout.Button("", m_toggleStyle))
            {
                m_environment = Environment.FACTORY;
            }

            GUILayout.FlexibleSpace();

            m_toggleStyle.normal.background = (m_environment == Environment.LAB) ? s_labSelected : s_labUnselected;
            m_toggleStyle.hover.background = s_labHovered;
            if (GUILayout.Button("", m_toggleStyle))
            {
                m_environment = Environment.LAB;
            }

            GUILayout.FlexibleSpace();

            m_toggleStyle.normal.background = (m_environment == Environment.WAREHOUSE) ?
                s_warehouseSelected : s_warehouseUnselected;
            m_toggleStyle.hover.background = s_warehouseHovered;
            if (GUILayout.Button("", m_toggleStyle))
            {
                m_environment = Environment.WAREHOUSE;
            }

            GUILayout.FlexibleSpace();

            GUILayout.EndHorizontal();
        }

        private void ButtonsValidateGui()
        {
            EditorGUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUI.backgroundColor = DarkGreyColor;
            // The window closes before the scene is built. AddEnvironment is static and receives
            // the choice as an argument, so it does not need the window afterwards.
            if (GUILayout.Button("OK", m_buttonStyle))
            {
                Close();
                Debug.Log("[INTERACT] Created scene");
                AddEnvironment(m_environment);
            }

            GUILayout.Space(30);

            if (GUILayout.Button("Cancel", m_buttonStyle))
            {
                Close();
            }

            // Restores the default tint so later GUI is not drawn dark grey.
            GUI.backgroundColor = Color.white;

            GUILayout.FlexibleSpace();
            EditorGUILayout.EndHorizontal();
        }

        protected override void OnGUI()
        {
            // Runs first on every call because the styles and background used below must exist
            // before anything draws.
            SetupGui();

            // Draws the background at its native pixel size from the window's top-left corner,
            // beneath the layout that follows.
            GUI.DrawTexture(new Rect(0, 0, m_background.width, m_background.height), m_background);

            GUILayout.Space(40);

            TitleBarGui();

            GUILayout.Space(40);

            EnvironmentsGui();

            GUILayout.Space(30);

            ButtonsValidateGui();

            GUILayout.Space(20);
        }

        private static void ClearScene()
        {
            // Names the current undo group, so the deletions below appear under this label in the
            // Undo history.
            Undo.SetCurrentGroupName("Delete Unity default Camera and lights");

            GameObject mainCamera = GameObject.Find("Main Camera");

            // Only root-level objects with these names are removed, so a nested camera or light is
            // kept. GameObject.Find only finds active objects.
            if (mainCamera != null && mainCamera.transform.parent == null)
            {
                Undo.DestroyObjectImmediate(mainCamera);
            }

            GameObject mainLight = GameObject.Find("Directional Light");

            if (mainLight != null && mainLight.transform.parent == null)
            {
                Undo.DestroyObjectImmediate(mainLight);
            }

            // Removes an environment added earlier, so running again replaces the environment
            // instead of stacking a second one.
            if (GameObject.Find("WhiteLab")) Undo.DestroyObjectImmediate(GameObject.Find("WhiteLab"));
            if (GameObject.Find("Factory")) Undo.DestroyObjectImmediate(GameObject.Find("Factory"));
            if (GameObject.Find("Warehouse")) Undo.DestroyObjectImmediate(GameObject.Find("Warehouse"));
        }

        private static async Task SetLighting(Environment p_environment)
        {
            // The Lights prefab is added and fully unpacked only when no active object named
            // Lights exists, so repeated runs add it once.
            if (!GameObject.Find("Lights"))
            {
                PrefabUtility.UnpackPrefabInstance(PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath("Assets/INTERACT/01_IMMERSION/Prefabs/Lights.prefab", typeof(GameObject))) as GameObject, PrefabUnpackMode.Completely, InteractionMode.AutomatedAction);
            }

            // Trilight ambient uses separate sky, equator and ground colors, set per environment
            // below. FACTORY and WAREHOUSE share the same values.
            RenderSettings.ambientMode = AmbientMode.Trilight;

            switch (p_environment)
            {
                case Environment.LAB:

                    RenderSettings.ambientSkyColor = new Color(0.863f, 0.863f, 0.863f);
                    RenderSettings.ambientEquatorColor = new Color(0.533f, 0.533f, 0.533f);
                    RenderSettings.ambientGroundColor = new Color(0.28f, 0.28f, 0.28f);

                    break;

                case Environment.FACTORY:

                    RenderSettings.ambientSkyColor = new Color(0.93f, 1f, 1f);
                    RenderSettings.ambientEquatorColor = new Color(0.127f, 0.127f, 0.136f);
                    RenderSettings.ambientGroundColor = new Color(0.45f, 0.45f, 0.5f);

                    break;

                case Environment.WAREHOUSE:

                    RenderSettings.ambientSkyColor = new Color(0.93f, 1f, 1f);
                    RenderSettings.ambientEquatorColor = new Color(0.127f, 0.127f, 0.136f);
                    RenderSettings.ambientGroundColor = new Color(0.45f, 0.45f, 0.5f);

                    break;
            }

            // Global illumination switches to on-demand baking, with both realtime and baked GI
            // disabled.
            Lightmapping.giWorkflowMode = Lightmapping.GIWorkflowMode.OnDemand;
            Lightmapping.realtimeGI = false;
            Lightmapping.bakedGI = false;

            // If the project is not yet linear, the color space is switched and the avatar glb
            // files are force-reimported. Both helpers return already completed tasks, so these
            // awaits continue without yielding.
            if (PlayerSettings.colorSpace != ColorSpace.Linear)
            {
                await ConvertColorSpace();
                await ReimportAllAvatarGlbFiles();
            }

            // Linear is set again unconditionally, so the project always ends in linear space. An
            // antiAliasing value of 4 requests 4x MSAA.
            PlayerSettings.colorSpace = ColorSpace.Linear;
            QualitySettings.antiAliasing = 4;
        }

        private static Task ConvertColorSpace()
        {
            PlayerSettings.colorSpace = ColorSpace.Linear;

            return Task.CompletedTask;
        }

        private static Task ReimportAllAvatarGlbFiles()
        {
            // Every .glb file under this folder, including subfolders, is reimported with
            // ForceUpdate. Files that do not load as assets are skipped.
            string folderPath = "Assets/INTERACT/01_IMMERSION/Models/ReadyPlayerMe/Models";

            if (Directory.Exists(folderPath))
            {
                string[] files = Directory.GetFiles(folderPath, "*.glb", SearchOption.AllDirectories);

                foreach (var file in files)
                {
                    var asset = AssetDatabase.LoadAssetAtPath<Object>(file);
                    if (asset != null)
                    {
                        AssetDatabase.ImportAsset(file, ImportAssetOptions.ForceUpdate);
                    }
                }
            }
            else
            {
                // A missing folder only logs an error. The task still completes and scene setup
                // continues.
                Debug.LogError("Avatar Models Folder not found: " + folderPath);
            }

            return Task.CompletedTask;
        }

        private static GameObject InstantiateEnvironment(Environment p_environment)
        {
            Object environment = null;

            switch (p_environment)
            {
                case Environment.LAB:
                    environment = AssetDatabase.LoadAssetAtPath("Assets/INTERACT/01_IMMERSION/Prefabs/WhiteLab.prefab",
                        typeof(GameObject));
                    break;
                case Environment.WAREHOUSE:
                    environment = AssetDatabase.LoadAssetAtPath("Assets/INTERACT/01_IMMERSION/Prefabs/Warehouse.prefab",
                        typeof(GameObject));
                    break;
                case Environment.FACTORY:
                    environment = AssetDatabase.LoadAssetAtPath(
                        "Assets/INTERACT/01_IMMERSION/Prefabs/FACTORY/Factory.prefab", typeof(GameObject));
                    break;
            }

            // InstantiatePrefab keeps the instance linked to its prefab asset, and AddEnvironment
            // unpacks it afterwards. The instance takes the prefab's name, for example Factory.
            return PrefabUtility.InstantiatePrefab(environment) as GameObject;
        }

        /// <summary>
        /// ClearScene must run first because the new instance carries one of the names it deletes,
        /// so clearing afterwards would remove it. As async void, this method cannot be awaited.
        /// SetLighting's awaited tasks are already complete, so the whole setup finishes before the
        /// call returns. With p_batchMode set, the Add Player window is skipped, so the method can
        /// run without user interaction.
        /// </summary>
        public static async void AddEnvironment(Environment p_environment, bool p_batchMode = false)
        {
            ClearScene();
            await SetLighting(p_environment);
            GameObject gameObject = InstantiateEnvironment(p_environment);
            PrefabUtility.UnpackPrefabInstance(gameObject, PrefabUnpackMode.Completely, InteractionMode.AutomatedAction);
            // Screen rectangle for the Add Player popup: 1030 by 570 pixels, placed at x 600, y
            // 400.
            Rect position = new Rect(600, 400, 1030, 570);
            if (!p_batchMode)
            {
                OpenPopup(typeof(AddPlayerWindow), position, "Add Player");
            }
        }
    }
}
