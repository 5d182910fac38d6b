/*
 * Runs an editor window where the user picks a display device (headset, PC or CAVE) and optional
 * hand or body tracking, then adds a matching player object to the open scene. Each OnGUI pass
 * builds the styles, loads the shared icon textures if they are not loaded yet, and draws the
 * image toggles; button handlers change the three selection fields together so that only certain
 * combinations can be chosen. Pressing OK loads a prefab from those fields and passes it to the
 * static AddPlayer. AddPlayer picks the lowest free player id, instantiates and unpacks the
 * prefab, configures it, places it next to the previous player, and applies CAVE wiring and
 * per-player colored materials as needed. The static AddPlayer method can also be called without
 * the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InteractEditor.Simulation;
using InteractEditor.Stereo;
using InteractEditor.UI.Menu;
using UnityEditor;
using UnityEngine;
using Interact;
using Interact.Immersion.Avatar;
using Interact.Immersion.VRMenu;
using Interact.Simulation;
using UnityEditor.SceneManagement;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Device;
using RalmeTor.Core.UI;
using XdeNetwork;

namespace InteractEditor.UI.Windows
{
    public class AddPlayerWindow : InteractWindow
    {
        /// <summary>
        /// Project folder where per-player material variants are created and later reused, one .mat
        /// file per source material and player number.
        /// </summary>
        private const string PLAYER_MATERIALS_PATH = "Assets/INTERACT_DATA/Players";

        private static readonly Color DarkGreyColor = new Color(0.23529412f, 0.23529412f, 0.23137255f, 1f);
        private static readonly Color BlueColor = new Color(0.09411765f, 0.5411765f, 0.8156863f, 1f);
        private static readonly Color WhiteColor = new Color(0.9490196f, 0.9490196f, 0.9490196f, 0.8f);
        /// <summary>
        /// Eight player colors chosen by (player number - 1) % 8, so player 1 and player 9 both get
        /// the first entry.
        /// </summary>
        private static readonly Color[] AvatarColors =
        {
            new Color(0f, 0.6956f, 1), new Color(0.5869f, 0, 1), new Color(1f, 1f, 0f),
            Color.green, Color.blue, new Color(1f, 0.6f, 0f), new Color(1f, 0f, 0.9148f), Color.red
        };

        /// <summary>
        /// The current selection, which the toggle handlers below keep consistent. The defaults
        /// match what the VR Headset button sets: HMD with no hand or body tracking.
        /// </summary>
        public DisplayDevice m_displayDevice = DisplayDevice.HMD;
        public HandTracking m_handTracking = HandTracking.NONE;
        public BodyTracking m_bodyTracking = BodyTracking.NONE;
        /// <summary>
        /// Path chosen in the CAVE file dialog and passed to AddPlayer. It is only read when the
        /// prefab is a CAVE player.
        /// </summary>
        public string m_caveConfigFile = "";

        /// <summary>
        /// Icon textures are static, so every window instance shares them. SetupGui checks only
        /// m_hmdSelected to decide whether to load all of them again.
        /// </summary>
        static Texture2D m_hmdSelected;
        static Texture2D m_hmdUnselected;
        static Texture2D m_hmdHovered;
        static Texture2D m_desktopSelected;
        static Texture2D m_desktopUnselected;
        static Texture2D m_desktopHovered;
        static Texture2D m_caveSelected;
        static Texture2D m_caveUnselected;
        static Texture2D m_caveHovered;
        static Texture2D m_handSelected;
        static Texture2D m_handUnselected;
        static Texture2D m_handHovered;
        static Texture2D m_controllerSelected;
        static Texture2D m_controllerUnselected;
        static Texture2D m_controllerHovered;
        static Texture2D m_lssuitSelected;
        static Texture2D m_lssuitUnselected;
        static Texture2D m_lssuitHovered;

        /// <summary>
        /// Styles are per window and are built lazily inside OnGUI, because GUI.skin can only be
        /// read during a GUI call.
        /// </summary>
        private GUIStyle m_buttonStyle;
        private GUIStyle m_labelStyle;
        private GUIStyle m_subLabelStyle;

        private GUIStyle m_displayToggleStyle;
        private GUIStyle m_trackingToggleStyle;

        /// <summary>
        /// Created on the first OK press. Invoking it runs AddPlayerWrapper.
        /// </summary>
        private UnityEvent m_addPlayerRequest;

        /// <summary>
        /// GetPlayerPrefab returns an already completed task, so the await continues at once and
        /// the player is placed before ButtonsValidateGui calls Close. The hand plus full-body
        /// combination is only added when CanAddLsSuitHandsModel finds no player with id 1. Every
        /// other combination is always added.
        /// </summary>
        private async void AddPlayerWrapper()
        {
            var playerPrefab = await GetPlayerPrefab(m_displayDevice, m_handTracking, m_bodyTracking);

            if (SelectedLsSuitHandsModel() is false || SelectedLsSuitHandsModel() && CanAddLsSuitHandsModel())
                AddPlayer(playerPrefab, true, m_caveConfigFile);
        }

        /// <summary>
        /// Called at the start of every OnGUI. Each Set*Style method returns early when its style
        /// already exists, so this costs little after the first frame.
        /// </summary>
        protected override void SetupGui()
        {
            SetButtonStyle();
            SetLabelStyle();
            SetToggleStyle();

            if (m_hmdSelected == null)
            {
                LoadData();
            }
        }

        /// <summary>
        /// Loads the background and the eighteen icon textures (selected, unselected and hover
        /// versions for six options) from fixed project paths. A missing file leaves its field
        /// null, and LoadData then runs again on the next SetupGui.
        /// </summary>
        protected override void LoadData()
        {
            m_background =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/INTERACT_Bkg.png");

            m_hmdSelected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/VR_Selected.png");
            m_hmdUnselected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/VR_Unselected.png");

            m_hmdHovered =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/VR_Hover.png");

            m_desktopSelected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/PC_Selected.png");
            m_desktopUnselected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/PC_Unselected.png");

            m_desktopHovered =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/PC_Hover.png");

            m_caveSelected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/Cave_Selected.png");
            m_caveUnselected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/Cave_Unselected.png");

            m_caveHovered =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/Cave_Hover.png");

            m_controllerSelected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/Controller_Selected.png");

            m_controllerUnselected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/Controller_Unselected.png");

            m_controllerHovered =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/Controller_Hover.png");


            m_handSelected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/HandTracking_Selected.png");
            m_handUnselected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/HandTracking_Unselected.png");
            m_handHovered =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/HandTracking_Hover.png");


            m_lssuitSelected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/BodyTracking_Selected.png");
            m_lssuitUnselected =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/BodyTracking_Unselected.png");
            m_lssuitHovered =
                AssetDatabase.LoadAssetAtPath<Texture2D>(
                    "Assets/INTERACT/00_CORE/MenuIcons/Players/BodyTracking_Hover.png");
        }

        private void SetButtonStyle()
        {
            // Builds the button style only once per window.
            if (m_buttonStyle != null) return;

            m_buttonStyle = new GUIStyle(GUI.skin.button)
            {
                fixedHeight = 28f, fixedWidth = 100f, fontSize = 15,
                normal = { textColor = WhiteColor },
                active = { textColor = WhiteColor }
            };
        }

        private void SetLabelStyle()
        {
            if (m_labelStyle == null)
            {
                m_labelStyle = new GUIStyle(GUI.skin.label);

                // A 1x1 texture filled with WhiteColor, which the label style stretches across the
                // whole label as a solid background.
                Texture2D tex = new Texture2D(1, 1);
                tex.SetPixel(0, 0, WhiteColor);
                tex.Apply();

                m_labelStyle.normal.background = tex;
                m_labelStyle.normal.textColor = BlueColor;
                m_labelStyle.fontSize = 18;
                m_labelStyle.fixedHeight = 40f;
                m_labelStyle.alignment = TextAnchor.MiddleCenter;
            }

            // The sub-label style is shared by every caption under the icons. The GUI methods set
            // its fontStyle to bold or normal just before each label is drawn.
            if (m_subLabelStyle == null)
            {
                m_subLabelStyle = new GUIStyle(GUI.skin.label);
                m_subLabelStyle.normal.textColor = Color.black;
                m_subLabelStyle.fontSize = 18;
                m_subLabelStyle.fixedHeight = 30f;
                m_subLabelStyle.hover.textColor = Color.black;
                m_subLabelStyle.alignment = TextAnchor.MiddleCenter;
            }
        }

        /// <summary>
        /// These styles have no skin base and only a fixed size. Their normal and hover backgrounds
        /// are replaced before each button is drawn, so one style serves every icon of its size.
        /// </summary>
        private void SetToggleStyle()
        {
            if (m_displayToggleStyle == null)
            {
                m_displayToggleStyle = new GUIStyle()
                {
                    fixedHeight = 140f, fixedWidth = 140f
                };
            }

            if (m_trackingToggleStyle == null)
            {
                m_trackingToggleStyle = new GUIStyle()
                {
                    fixedHeight = 100f, fixedWidth = 100f
                };
            }
        }

        /// <summary>
        /// Repaints every editor update while the cursor is over this window, so hover backgrounds
        /// follow the cursor. mouseOverWindow is null when the cursor is over no editor window; the
        /// catch absorbs the resulting exception.
        /// </summary>
        void Update()
        {
            try
            {
                if (EditorWindow.mouseOverWindow.GetType() == typeof(AddPlayerWindow))
                    Repaint();
            }
            catch
            {
                // ignored
            }
        }

        private void TitleBarGui()
        {
            GUI.backgroundColor = BlueColor;
            // m_labelStyle is shared with TitleDeviceGui, so each title sets its own text color
            // before drawing: white on blue here, blue in the tracking title.
            m_labelStyle.normal.textColor = Color.white;
            GUILayout.Label("Display Settings", m_labelStyle);
            GUI.backgroundColor = Color.white;
        }

        private void TitleDeviceGui()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(100);
            GUI.backgroundColor = Color.white;
            m_labelStyle.normal.textColor = BlueColor;
            GUILayout.Label("Additional Tracking Settings", m_labelStyle);
            GUILayout.Space(100);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws three image buttons side by side, each with a caption that is bold when its device
        /// is selected. IMGUI draws each button with the style's state at the moment of the call,
        /// so the backgrounds are set right before each Button call.
        /// </summary>
        private void DisplaysGui()
        {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();

            //HMD
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            m_displayToggleStyle.normal.background = m_displayDevice is DisplayDevice.HMD
                ? m_hmdSelected
                : m_hmdUnselected;
            m_displayToggleStyle.hover.background = m_hmdHovered;
            // Choosing the headset clears all tracking, so hand tracking and the body suit must be
            // chosen again afterwards.
            if (GUILayout.Button("", m_displayToggleStyle))
            {
                m_displayDevice = DisplayDevice.HMD;
                m_handTracking = HandTracking.NONE;
                m_bodyTracking = BodyTracking.NONE;
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();


            m_subLabelStyle.fontStyle = m_displayDevice == DisplayDevice.HMD ? FontStyle.Bold : FontStyle.Normal;
            GUILayout.Label("VR Headset", m_subLabelStyle);
            GUILayout.EndVertical();

            //DESKTOP
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            m_displayToggleStyle.normal.background = m_displayDevice is DisplayDevice.DESKTOP
                ? m_desktopSelected
                : m_desktopUnselected;
            m_displayToggleStyle.hover.background = m_desktopHovered;
            // The PC option sets hand tracking to CONTROLLER rather than NONE. Because the
            // Controllers icon is only highlighted for NONE, none of the tracking icons look
            // selected while PC is chosen.
            if (GUILayout.Button("", m_displayToggleStyle))
            {
                m_displayDevice = DisplayDevice.DESKTOP;
                m_handTracking = HandTracking.CONTROLLER;
                m_bodyTracking = BodyTracking.NONE;
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            m_subLabelStyle.fontStyle =
                m_displayDevice == DisplayDevice.DESKTOP ? FontStyle.Bold : FontStyle.Normal;
            GUILayout.Label("PC", m_subLabelStyle);
            GUILayout.EndVertical();

            //CAVE
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            m_displayToggleStyle.normal.background = m_displayDevice is DisplayDevice.CAVE
                ? m_caveSelected
                : m_caveUnselected;
            m_displayToggleStyle.hover.background = m_caveHovered;
            // The dialog is only shown on the frame the button is clicked. Pressing cancel in the
            // dialog skips the file picker and leaves the selection unchanged.
            if (GUILayout.Button("", m_displayToggleStyle) &&
                EditorUtility.DisplayDialog("CAVE configuration",
                    "Select your CAVE configuration file", "ok", "cancel"))
            {
                // OpenFilePanel returns an empty string on cancel. In that case the path field is
                // overwritten, but the device and tracking stay as they were.
                m_caveConfigFile =
                    EditorUtility.OpenFilePanel("Select CAVE configuration file", "",
                        "CAVE configuration file; *.xvm; *.vrx;");
                if (!String.IsNullOrEmpty(m_caveConfigFile))
                {
                    m_displayDevice = DisplayDevice.CAVE;
                    m_handTracking = HandTracking.CONTROLLER;
                    // The body suit is only kept with a headset, so choosing the CAVE turns it
                    // off.
                    if (m_bodyTracking is BodyTracking.LSSUIT) 
                        m_bodyTracking= BodyTracking.NONE;
                }
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            m_subLabelStyle.fontStyle = m_displayDevice is DisplayDevice.CAVE ? FontStyle.Bold : FontStyle.Normal;
            GUILayout.Label("CAVE", m_subLabelStyle);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws the three tracking buttons. Each handler forces the headset display when needed,
        /// so no tracking option is ever left paired with the PC or CAVE display.
        /// </summary>
        private void DevicesGui()
        {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();

            //Controllers
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            // The Controllers icon counts as selected when hand tracking is NONE, which is the
            // headset default, not when it is CONTROLLER.
            m_trackingToggleStyle.normal.background = m_handTracking is HandTracking.NONE
                ? m_controllerSelected
                : m_controllerUnselected;

            m_trackingToggleStyle.hover.background = m_controllerHovered;
            if (GUILayout.Button("", m_trackingToggleStyle))
            {
                m_handTracking = HandTracking.NONE;
                m_displayDevice = DisplayDevice.HMD;
                // This assignment only ever changes a body-tracking value other than LSSUIT, so an
                // active body suit stays selected when switching to controllers.
                if(m_bodyTracking is not BodyTracking.LSSUIT)
                    m_bodyTracking = BodyTracking.NONE;
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();


            m_subLabelStyle.fontStyle = m_handTracking == HandTracking.NONE ? FontStyle.Bold : FontStyle.Normal;
            GUILayout.Label("Controllers", m_subLabelStyle);
            GUILayout.EndVertical();

            //Hand Tracking
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            m_trackingToggleStyle.normal.background = m_handTracking is HandTracking.HAND
                ? m_handSelected
                : m_handUnselected;
            m_trackingToggleStyle.hover.background = m_handHovered;
            if (GUILayout.Button("", m_trackingToggleStyle))
            {
                // Toggles between HAND and NONE. For example, pressing it while PC (CONTROLLER) is
                // selected gives HAND and switches to the headset; pressing it again gives NONE
                // and keeps the headset.
                m_handTracking = m_handTracking is HandTracking.HAND
                    ? HandTracking.NONE
                    : HandTracking.HAND;
                if (m_handTracking is HandTracking.HAND && m_displayDevice is not DisplayDevice.HMD)
                    m_displayDevice = DisplayDevice.HMD;
                if(m_bodyTracking is not BodyTracking.LSSUIT)
                    m_bodyTracking = BodyTracking.NONE;
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();


            m_subLabelStyle.fontStyle = m_handTracking is HandTracking.HAND ? FontStyle.Bold : FontStyle.Normal;
            GUILayout.Label("Hand & Finger Tracking", m_subLabelStyle);
            GUILayout.EndVertical();

            //LSSUIT
            GUILayout.BeginVertical();
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            m_trackingToggleStyle.normal.background = m_bodyTracking is BodyTracking.LSSUIT
                ? m_lssuitSelected
                : m_lssuitUnselected;
            m_trackingToggleStyle.hover.background = m_lssuitHovered;
            // The body suit always forces the headset. Turning it on keeps hand tracking only if
            // it was HAND; from PC or CAVE (CONTROLLER) it resets hand tracking to NONE. Turning
            // it off leaves hand tracking as it was.
            if (GUILayout.Button("", m_trackingToggleStyle))
            {
                m_displayDevice = DisplayDevice.HMD;
                if(m_bodyTracking is BodyTracking.LSSUIT) 
                    m_bodyTracking = BodyTracking.NONE;
                else
                {
                    switch (m_handTracking)
                    {
                        case HandTracking.HAND:
                            m_bodyTracking = BodyTracking.LSSUIT;
                            break;
                        default:
                            m_bodyTracking = BodyTracking.LSSUIT;
                            m_handTracking = HandTracking.NONE;
                            break;
                    }
                }
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();


            m_subLabelStyle.fontStyle =  m_bodyTracking == BodyTracking.LSSUIT ? FontStyle.Bold : FontStyle.Normal;
            GUILayout.Label("Body Tracking", m_subLabelStyle);
            GUILayout.EndVertical();


            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        private void ButtonsValidateGui()
        {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUI.backgroundColor = DarkGreyColor;
            // A listener is added to the same event on every OK press, and the window closes right
            // after invoking it.
            if (GUILayout.Button("OK", m_buttonStyle))
            {
                if (m_addPlayerRequest == null)
                    m_addPlayerRequest = new UnityEvent();
                m_addPlayerRequest.AddListener(AddPlayerWrapper);
                m_addPlayerRequest.Invoke();
                Close();
            }

            GUILayout.Space(30);
            if (GUILayout.Button("Cancel", m_buttonStyle))
            {
                Close();
            }

            GUI.backgroundColor = Color.white;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Order matters: styles and textures must exist before anything is drawn, and the
        /// GUILayout calls lay out top to bottom in the order made: display title, display icons,
        /// tracking title, tracking icons, buttons.
        /// </summary>
        protected override void OnGUI()
        {
            SetupGui();

            // The background is drawn at its own pixel size from the window's top-left corner,
            // under the layout.
            GUI.DrawTexture(new Rect(0, 0, m_background.width, m_background.height), m_background);

            GUILayout.Space(20);

            TitleBarGui();

            GUILayout.Space(20);

            DisplaysGui();

            GUILayout.Space(20);

            TitleDeviceGui();

            GUILayout.Space(15);

            DevicesGui();

            GUILayout.Space(40);

            ButtonsValidateGui();

            GUILayout.Space(30);
        }

        /// <summary>
        /// Builds the prefab path for a headset from the suffixes, body first then hands; suit plus
        /// hands gives AVATAR_OPENXR_LSSUIT_HANDS.prefab. The PC and CAVE prefabs ignore the
        /// tracking flags. The result is a completed task, holding null when no asset exists at the
        /// path or the asset is not a GameObject.
        /// </summary>
        private static Task<GameObject> GetPlayerPrefab(DisplayDevice p_displayDevice, HandTracking p_handTracking,
            BodyTracking p_bodyTracking)
        {
            // Check WITH or WITHOUT hand-tracking
            var handString = p_handTracking == HandTracking.HAND ? "_HANDS" : "";
            var bodyString = p_bodyTracking == BodyTracking.LSSUIT ? "_LSSUIT" : "";
         
            UnityEngine.Object returnedAvatar = null; 

            switch (p_displayDevice)
            {
                case DisplayDevice.HMD:
                    returnedAvatar =
                        AssetDatabase.LoadAssetAtPath("Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR" + bodyString
                                                                                                           + handString
                                                                                                           + ".prefab",
                            typeof(GameObject));
                    break;
                case DisplayDevice.DESKTOP:
                    returnedAvatar =
                        AssetDatabase.LoadAssetAtPath("Assets/INTERACT/01_IMMERSION/Prefabs/Desktop_Camera.prefab",
                            typeof(GameObject));
                    break;
                case DisplayDevice.CAVE:
                    returnedAvatar =
                        AssetDatabase.LoadAssetAtPath("Assets/INTERACT/01_IMMERSION/Prefabs/Avatar_CAVE.prefab",
                            typeof(GameObject));
                    break;
                default:
                    // Only the three display values above are handled; any other value throws
                    // here, before any asset is loaded.
                    throw new ArgumentOutOfRangeException(nameof(p_displayDevice), p_displayDevice, null);
            }

            if (!returnedAvatar) return Task.FromResult((GameObject)null);
            if (returnedAvatar is GameObject avatar) return Task.FromResult(avatar);
            return Task.FromResult((GameObject)null);
        }

        /// <summary>
        /// True only for the hand-tracking plus body-suit combination, the one that
        /// AddPlayerWrapper restricts.
        /// </summary>
        private bool SelectedLsSuitHandsModel()
        {
            return m_handTracking == HandTracking.HAND && m_bodyTracking == BodyTracking.LSSUIT;
        }
        private bool CanAddLsSuitHandsModel()
        {
            // FindObjectsByType without an include-inactive argument only returns active objects,
            // so only an active player with id 1 blocks the combination.
            var allPlayers = GameObject.FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
                foreach (var player in allPlayers)
                {
                    if (player.PlayerId is 1)
                    {
                        Debug.LogWarning(
                            "The Full Body with Hand Tracking model can only be added as Player 1. You will need to disable all Player 1 models in your scene. ");
                        return false;
                    }
                }
            return true;
        }

        private bool CanAddModel()
        {
            var allPlayers = GameObject.FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
            foreach (var player in allPlayers)
                if (player.PlayerId is 1 && !player.gameObject.activeInHierarchy &&
                    player.BodyTracking is BodyTracking.LSSUIT &&
                    player.HandTracking is HandTracking.HAND)
                {
                    Debug.Log(
                        "You have an inactive Player 1 with the Full Body Hand Tracking model. \n Please make Player 1 active or delete it in order to add a new Player 1.");
                    return false;
                }

            return true;
        }

        /// <summary>
        /// The undo entry lets one undo remove the new player. Unpacking completely cuts every link
        /// to the prefab, so later edits to the prefab do not reach this instance. The name embeds
        /// the id, for example "[Player_2]".
        /// </summary>
        private static GameObject InstantiatePlayer(GameObject p_playerPrefab, int p_nbPlayer)
        {
            var player = PrefabUtility.InstantiatePrefab(p_playerPrefab) as GameObject;
            Undo.RegisterCreatedObjectUndo(player, "Add player");
            if (player != null)
                player.name = "[Player_" + p_nbPlayer + "]";
            PrefabUtility.UnpackPrefabInstance(player, PrefabUnpackMode.Completely,
                InteractionMode.AutomatedAction);
            return player;
        }

        /// <summary>
        /// Precondition: the player has a child named "Devices", where the CAVE importer builds the
        /// tracked devices from the configuration file, and contains a ModeController, which is
        /// used for every flystick found.
        /// </summary>
        private static void SetCAVEPlayer(GameObject p_player, string p_caveConfigFile, int p_nbPlayer)
        {
            CreateCaveConfig(p_player.transform.Find("Devices"), p_caveConfigFile);

            var devices = p_player.GetComponentsInChildren<ArtTransform>();
            ModeController modeController = p_player.GetComponentInChildren<ModeController>();
            int handCounter = 0;

            foreach (var device in devices)
            {
                // Each flystick is marked as a hand by name, gets palm and palm/ToolAttach
                // children, and gets two matchers: button 1 opens the main menu and button 0
                // triggers the right pinch on the ModeController.
                if (device.type == xde_types.art_device.XDE_DEVICE_FLYSTICK)
                {
                    // The Contains check keeps the suffix from being added twice.
                    if (!device.name.Contains("Hand"))
                        device.name += "Hand";

                    GameObject palmGo = new GameObject("palm");
                    palmGo.transform.SetParent(device.transform);
                    GameObject toolAttach = new GameObject("ToolAttach");
                    toolAttach.transform.SetParent(palmGo.transform);

                    var fsManager1 =
                        Undo.AddComponent<ArtFlystickMatcher>(device.gameObject);

                    fsManager1.m_callbacks = new ArtFlystickMatcher.ArtFlystickCallback[1];
                    fsManager1.m_callbacks[0] = new ArtFlystickMatcher.ArtFlystickCallback
                    {
                        buttonCode = 1,
                        eventCode = ArtFlystickMatcher.ArtFlystickButtonState.BUTTON_PUSHED,
                        cbMatch = new MethodCaller
                        {
                            targetObject = modeController.gameObject,
                            targetComponent = modeController,
                            targetMethod = "OpenMainMenu"
                        }
                    };

                    var fsManager2 =
                        Undo.AddComponent<ArtFlystickMatcher>(device.gameObject);

                    fsManager2.m_callbacks = new ArtFlystickMatcher.ArtFlystickCallback[1];
                    fsManager2.m_callbacks[0] = new ArtFlystickMatcher.ArtFlystickCallback
                    {
                        buttonCode = 0,
                        eventCode = ArtFlystickMatcher.ArtFlystickButtonState.BUTTON_PUSHED,
                        cbMatch = new MethodCaller
                        {
                            targetObject = modeController.gameObject,
                            targetComponent = modeController,
                            targetMethod = "RightPinchTriggered"
                        }
                    };

                    // An existing network culler is reused rather than duplicated. Its filter ties
                    // it to this player's id, for example "player_3", and it targets the pinch
                    // matcher.
                    var culler = device.gameObject.GetComponent<XdeNetworkCuller>();
                    if (culler == null)
                    {
                        culler = Undo.AddComponent<XdeNetworkCuller>(device.gameObject);
                    }

                    culler.filter = "player_" + p_nbPlayer;
                    culler.targetComponent = fsManager2;
                    handCounter++;
                }
            }
        }


        /// <summary>
        /// The importer generates the device hierarchy from the chosen file under the given root.
        /// </summary>
        private static void CreateCaveConfig(Transform p_root, string p_caveConfigFile)
        {
            var importer = new CAVEImporter() {vrPath = p_caveConfigFile};
            importer.GenerateFromFile(p_root);
        }

        /// <summary>
        /// Copies the source material, sets one color property by its shader name, and saves the
        /// copy as a new asset at the given path. The caller only calls this after finding no asset
        /// at that path.
        /// </summary>
        private static Material CreateVariantMaterial(Material p_material, string p_variantPath, Color p_color,
            string p_shaderParameter)
        {
            var materialVariant = new Material(p_material);
            materialVariant.SetColor(Shader.PropertyToID(p_shaderParameter), p_color);
            AssetDatabase.CreateAsset(materialVariant, p_variantPath);
            EditorUtility.SetDirty(materialVariant);
            AssetDatabase.SaveAssetIfDirty(materialVariant);
            return materialVariant;
        }

        /// <summary>
        /// Recolors only the renderers under PlayerInfo.RendererPath whose shared material name
        /// contains "Robot". Nothing changes when the path is empty or not found.
        /// </summary>
        private static void SetTexturePlayer(GameObject p_player, int p_nbPlayer, PlayerInfo p_playerInfo)
        {
            // Player 3 gets index 2, the yellow entry.
            var colorId = (p_nbPlayer - 1) % AvatarColors.Length;
            var newColor = AvatarColors[colorId];
            string materialPath = String.Empty;

            if (!string.IsNullOrEmpty(p_playerInfo.RendererPath))
            {
                var originalRenderer = p_player.transform.Find(p_playerInfo.RendererPath);
                if (originalRenderer != null)
                {
                    var renderers = originalRenderer.GetComponentsInChildren<Renderer>();

                    foreach (var r in renderers)
                    {
                        if (r.sharedMaterial.name.Contains("Robot"))
                        {
                            // The variant is keyed by source material name and player number, so
                            // players with the same number in later scenes reuse one file.
                            materialPath = Path.Combine(PLAYER_MATERIALS_PATH,
                                $"{r.sharedMaterial.name}_{p_nbPlayer}.mat");

                            var materialVariant =
                                AssetDatabase.LoadAssetAtPath(materialPath,
                                    typeof(Material)) as Material;

                            // An existing variant is reused as it is and not recolored, so
                            // changing AvatarColors does not affect materials already saved.
                            if (materialVariant == null)
                            {
                                PersistentDataUtility.CreateDirectoryOfPath(materialPath);
                                materialVariant = CreateVariantMaterial(r.sharedMaterial,
                                    materialPath, newColor,
                                    p_playerInfo.ShaderColorParameter);
                            }

                            r.sharedMaterial = materialVariant;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static entry point that places a fully configured player and marks the scene dirty. The
        /// prefab root must carry a PlayerInfo, because it is used without a null check. A CAVE
        /// prefab needs a configuration file path.
        /// </summary>
        public static void AddPlayer(GameObject p_playerPrefab, bool p_setTexture = true, string p_caveConfigFile = "")
        {
            // The id is chosen before instantiation, so the new player is not counted in the
            // search.
            int l_playerId = SetPlayerID();

            var newPlayer = InstantiatePlayer(p_playerPrefab, l_playerId);

            if (!newPlayer)
            {
                Debug.LogError("[INTERACT] Could not instantiate player " + p_playerPrefab.name);
                return;
            }

            var playerInfo = newPlayer.GetComponent<PlayerInfo>();

            // Headset players need the XR settings, which are installed on first use and skipped
            // once present.
            if (playerInfo.DisplayDevice == DisplayDevice.HMD && !OpenXrSettingsInstaller.IsSettingsInstalled())
            {
                OpenXrSettingsInstaller.InstallSettings();
            }

            //enable hands by default
            if (newPlayer.GetComponentInChildren<AvatarIK>())
            {
                AvatarIK avatarIk = newPlayer.GetComponentInChildren<AvatarIK>();
                avatarIk.m_leftHandHintValue = 1;
                avatarIk.m_rightHandHintValue = 1;
            }

            // Each player gets its own collision group, built from its id and the physics
            // manager's current rule, before PlayerInfo is configured with that id.
            XdeCollisionGroup group = PhysicsEditorUtility.CreatePlayerCollisionGroup(l_playerId,
                InteractPhysicsManager.Instance.CollisionRule);
            newPlayer.GetComponent<PlayerInfo>().Configure(l_playerId, group);

            //Position the new player next to the last one
            if (l_playerId > 1)
            {
                // The offset is added to the prefab's own position. With the prefab at the origin
                // and player 1 at (2, 0, 5), player 2 lands at (3.2, 0, 5). If no player has the
                // previous id, the new player stays where the prefab put it.
                var lastPlayer = GameObject.FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None)
                    .FirstOrDefault(p_player => p_player.PlayerId == l_playerId - 1)
                    ?.gameObject;
                if (lastPlayer)
                {
                    Vector3 pos = lastPlayer.transform.position;
                    newPlayer.transform.position += new Vector3(pos.x + 1.2f, 0f, pos.z);
                }
            }

            if (playerInfo.DisplayDevice == DisplayDevice.CAVE)
            {
                SetCAVEPlayer(newPlayer, p_caveConfigFile, l_playerId);
            }

            if (p_setTexture)
            {
                SetTexturePlayer(newPlayer, l_playerId, playerInfo);
            }

            if (playerInfo.DisplayDevice == DisplayDevice.HMD)
            {
                // An avatar file set in the editor preferences is imported only for headset
                // players.
                if (InteractEditorSettings.s_avatarPath != "")
                {
                    // Import default avatar if set in preferences
                    Immersion.ImportAvatarMenu.ImportAvatarGlb(InteractEditorSettings.IsWomanAvatar, InteractEditorSettings.s_avatarPath, playerInfo);
                }
            }

            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
            Debug.Log($"[INTERACT] Added player {l_playerId} to scene.");
        }
        
        /// <summary>
        /// Returns the smallest positive id that no player in the scene uses. With ids {1, 3}, i =
        /// 2 matches no player and 2 is returned. With ids {1, 2}, every i from 1 to 2 is found, so
        /// the result is 3. An empty scene skips the loop and gives 1. Duplicate ids count once.
        /// </summary>
        private static int SetPlayerID()
        {
            var allPlayers = GameObject.FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
            for (int i = 1; i <= allPlayers.Length; i++)
            {
                for (int j = 0; j < allPlayers.Length; j++)
                {
                    if (allPlayers[j].PlayerId == i)
                        break;
                    if (j == allPlayers.Length - 1)
                        return i;
                }
            }

            return allPlayers.Length + 1;
        }
    }
}
