using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Human;
using Interact;
using Interact.Immersion;
using Interact.Immersion.Avatar;
using InteractEditor.IO;
using InteractEditor.PointCloud;
using InteractEditor.Simulation;

namespace InteractEditor.UI.Menu
{
    /// <summary>
    /// Contains options to import point clouds, URDF models and avatars
    /// </summary>
    public static class ImportMenu
    {
        #region Importer Scene Parameters

        private const int OFFSET = (int)InteractMenu.Items.Import;

        public const string MAIN_MENU = "INTERACT/Import/";
        
        private const string IMPORTED_AVATAR_FOLDER = "Assets/INTERACT_DATA/Avatars";

        #endregion
    
        // The point-cloud menu items (same menu paths) are built from InteractEditor.PointCloud.UI.Menu.PointCloudMenu; these stay out.
#if INTERACT_UI_PCL_MENU
        [MenuItem(MAIN_MENU + "Point Cloud", false, OFFSET + 1)]
        public static async void ImportPointCloudLarge()
        {
            if(!await InteractEditorUtility.ValidateLicense()) return;
            
            string FILE_TYPE = "Point Cloud files; *.e57; *.ptx; *.pts; *.las; *.db";

            string filePath = EditorUtility.OpenFilePanel("Select File", "", FILE_TYPE);

            // An empty path means the dialog was cancelled.
            if (filePath.Length == 0) return;
            
            // File names containing accented Latin letters are rejected before loading; only the
            // name is checked, not the folder path.
            var regexItem = new Regex("[ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõöùúûüýþÿ]");
            if (!regexItem.IsMatch(Path.GetFileNameWithoutExtension(filePath)))
            {
                PointCloudLoader.LoadFile(new PointCloudSettings {m_filePath = filePath, m_type = PclType.GameObject}, true);
            }
            else
            {
                Debug.LogError("Your file contains unsupported characters. Please, rename it.");
            }
        }
#endif
        
        
        [MenuItem(MAIN_MENU + "URDF File", false, OFFSET + 102)]
        public static async void RunImport()
        {
            // The URDF import requires a valid licence and a valid simulation setup; either
            // failing ends the command silently here.
            if(!await InteractEditorUtility.ValidateLicense() || !InteractEditorUtility.ValidateSimulation()) return;
        
            var oldFilePath = string.Empty;
            string filePath = EditorUtility.OpenFilePanel(
                "Import URDF Model",
                string.IsNullOrEmpty(oldFilePath) ? Directory.GetCurrentDirectory() : Directory.GetParent(oldFilePath).ToString(),
                "urdf");

            if (string.IsNullOrEmpty(filePath)) return;

            new UrdfImporter().ImportUrdfFile(filePath);
        }
        
        // The avatar import (same menu paths) is built from InteractEditor.Immersion.ImportAvatarMenu, the newer copy; this one stays out.
#if INTERACT_UI_AVATAR_IMPORT
        [MenuItem(MAIN_MENU + "Avatar GLB/Man", false, OFFSET + 101)]
        public static void ImportManAvatarModel()
        {
            RunGlbImport(false);
        }
        
        [MenuItem(MAIN_MENU + "Avatar GLB/Woman", false, OFFSET + 101)]
        public static void ImportWomanAvatarModel()
        {
            RunGlbImport(true);
        }
        
        /// <summary>
        /// If p_playerInfo is given, selection and scene search are skipped. If p_avatarPath is
        /// given, the file dialog is skipped.
        /// </summary>
        internal static async void RunGlbImport(bool p_isWoman, string p_avatarPath = null, PlayerInfo p_playerInfo = null)
        {
            if(!await InteractEditorUtility.ValidateLicense() || !InteractEditorUtility.ValidateSimulation()) return;
        
            GameObject playerGo = null;
            var player = p_playerInfo;
            if (p_playerInfo == null)
            {
                foreach (var go in Selection.gameObjects)
                {
                    var playerInfo = go.GetComponentInChildren<PlayerInfo>();
                    var skeletonController = go.GetComponentInChildren<XdeSkeletonController>();
                    // An XDE skeleton wins over any PlayerInfo, and the loop stops at the first
                    // one. Its parent is treated as the player root.
                    if (skeletonController)
                    {
                        playerGo = skeletonController.gameObject.transform.parent.gameObject;
                        Debug.Log(playerGo.name);
                        break;

                    }
                    // Without a skeleton, the last selected object carrying a PlayerInfo is used.
                    if (playerInfo)
                    {
                        player = playerInfo;
                        playerGo = playerInfo.gameObject;
                    }
                }
                // With nothing usable selected, the scene must hold exactly one PlayerInfo; zero
                // or several abort with a dialog.
                if (!playerGo)
                {
                    var playerInfos = UnityEngine.Object.FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
                    if (playerInfos.Length == 0)
                    {
                        EditorUtility.DisplayDialog("No player", "Your scene does not contain any INTERACT players, add one using the INTERACT menu first.", "OK");
                        return;
                    }
                    if (playerInfos.Length > 1)
                    {
                        EditorUtility.DisplayDialog("Multiple players in scene", "Your scene contains multiple INTERACT players, select one player before loading a new avatar.", "OK");
                        return;
                    }
                    playerGo = playerInfos[0].gameObject;
                    player = playerInfos[0];
                }
            }
            else
            {
                playerGo = p_playerInfo.gameObject;
            }
            // Only players on the default display device get a new avatar. A selected object with
            // a skeleton controller but no PlayerInfo leaves player null, so this check passes for
            // it.
            if (!playerGo || (player && player.DisplayDevice != DisplayDevice.HMD))
            {
                Debug.LogWarning("You need to add a VR Player to change your avatar.");
                return;
            }
            string filePath = string.Empty;
            if (p_avatarPath != null)
            {
                filePath = p_avatarPath;
            }
            else
            {
                filePath = EditorUtility.OpenFilePanel(
                    "Import Avatar Glb Model",
                    string.IsNullOrEmpty(filePath) ? Directory.GetCurrentDirectory() : Directory.GetParent(filePath).ToString(),
                    "glb");
            }

            // The extension check ignores case, so ".GLB" is accepted. The same check applies to a
            // path passed in by the caller.
            if (string.IsNullOrEmpty(filePath) || !filePath.ToLower().EndsWith(".glb"))
            {
                Debug.Log("Please provide a valid GLB file path");
                return;
            }

            // Avatars are copied into a fixed folder under Assets and keyed only by file name. Two
            // sources with the same name therefore share one asset.
            var dataPath = IMPORTED_AVATAR_FOLDER + "/" + Path.GetFileName(filePath);
            PersistentDataUtility.CreateDirectoryOfPath(dataPath);

            // When the chosen file already sits at the target path, copying onto itself is
            // skipped. Otherwise an existing copy is replaced, so re-importing a file with the
            // same name overwrites the earlier avatar.
            if (!Path.GetFullPath(filePath).Equals(Path.GetFullPath(dataPath)))
            {
                if (File.Exists(dataPath))
                {
                    FileUtil.ReplaceFile(filePath, dataPath);
                }
                else
                {
                    FileUtil.CopyFileOrDirectory(filePath, dataPath);
                }
            }

            // The refresh must run before LoadAssetAtPath, or the newly copied GLB is not yet a
            // known asset.
            AssetDatabase.Refresh();
            Undo.SetCurrentGroupName("Import avatar from GLB file");
            // Every Undo step recorded after this point is collapsed into this group at the end,
            // so one undo reverts the whole avatar swap.
            int playerGroup = Undo.GetCurrentGroup();

            // The Avatar child is looked up before its Armature is destroyed, so the AvatarIK
            // reference stays valid for the recalibration below. This throws if the player has no
            // child named Avatar.
            var avatarIK = playerGo.gameObject.transform.Find("Avatar").GetComponent<AvatarIK>();

            // Destroying the old armature through Undo keeps it restorable. It must be gone before
            // the new instance is named Armature, so that later lookups of Avatar/Armature find
            // only one match.
            Undo.DestroyObjectImmediate(playerGo.gameObject.transform.Find("Avatar/Armature").gameObject);

            var avatarGO = UnityEngine.Object.Instantiate(AssetDatabase.LoadAssetAtPath<GameObject>(dataPath ?? ""),
                playerGo.transform.Find("Avatar"));
            avatarGO.name = "Armature";
            
            var xdeAvatarSkeletonController = playerGo.GetComponentInChildren<XdeSkeletonController>();
            if (xdeAvatarSkeletonController)
            {
                // XDE skeletons need the armature turned 90 degrees about Y to line up with the
                // rig.
                avatarGO.transform.eulerAngles = new Vector3(0.0F, 90.0F, 0.0F);
            }
            
            Undo.RegisterCreatedObjectUndo(avatarGO, "Creating armature GameObject for player");
            if (avatarIK)
            {
                avatarIK.m_avatarSkin = avatarGO.gameObject.transform;
                avatarIK.GenderCalibration(p_isWoman);
            }

            if (playerGo.GetComponentInChildren<RPMHumanSkinning>())
            {
                var rpmHumanSkinning = playerGo.GetComponentInChildren<RPMHumanSkinning>();
                rpmHumanSkinning.skin = avatarGO.gameObject.transform;
                rpmHumanSkinning.InitSkinBones();
                rpmHumanSkinning.GenderCalibration(p_isWoman);
            }

            foreach (var rpmHandSkinning in playerGo.GetComponentsInChildren<RalmeTor.Hand.XdeRPMHandSkinning>())
            {
                rpmHandSkinning.skin = avatarGO.gameObject.transform;
                rpmHandSkinning.InitSkinBones();
            }

            //hide avatar head from camera
            {
                var bodyRenderers = playerGo.GetComponentsInChildren<SkinnedMeshRenderer>();
                {
                    // The head parts are moved to the AvatarHead layer so that a camera can leave
                    // them out and they do not block the player's view.
                    var layer = LayerMask.NameToLayer("AvatarHead");
                    //if it is an xde avatar, don't do that
                    if (!xdeAvatarSkeletonController)
                    {
                        //change the layer of the eyes
                        foreach (var item in bodyRenderers)
                        {
                            // Matching is by substring, so a name such as "HeadTop" also moves to
                            // the head layer.
                            if (item.gameObject.name.Contains("Eye") ||
                                item.gameObject.name.Contains("Head") ||
                                item.gameObject.name.Contains("Face") ||
                                item.gameObject.name.Contains("Glasses") ||
                                item.gameObject.name.Contains("Hair") ||
                                item.gameObject.name.Contains("Teeth"))
                            {
                                item.gameObject.layer = layer;
                            }
                        }
                    }
                }
            }            Undo.CollapseUndoOperations(playerGroup);
        }
#endif
    }
}
