/*
 * Replaces the armature of an INTERACT VR player's avatar with a model loaded from a GLB file. It
 * runs either from the two editor menu items or from other editor code that passes a path and a
 * player. ImportAvatarGlb checks the license and the simulation, resolves the target avatar
 * through GetAvatarImportContext, and copies the GLB into the project's avatar folder. It then
 * instantiates the model in place of the old Avatar/Armature child and rebinds the IK and skinning
 * components to the new hierarchy. All scene edits go into one undo group, so a single undo
 * restores the previous armature.
 */
using System.IO;
using Interact;
using Interact.Immersion;
using Interact.Immersion.Avatar;
using InteractEditor.Simulation;
using UnityEditor;
using UnityEngine;
using Application = UnityEngine.Application;
using RalmeTor.Core;
using RalmeTor.Hand;
using RalmeTor.Human;

namespace InteractEditor.Immersion
{
    /// <summary>
    /// Menu for INTERACT avatars management in the editor and on XDE nodes.
    /// </summary>
    public static class ImportAvatarMenu
    {
        /// <summary>
        /// Each imported GLB is copied into this project folder under its own file name before it
        /// is instantiated.
        /// </summary>
        internal const string IMPORTED_AVATAR_FOLDER = "Assets/INTERACT_DATA/Avatars";

        /// <summary>
        /// Import and change the avatar of the player in the scene to a new model. The original avatar is deleted.
        /// </summary>
        [MenuItem("INTERACT/Import/Avatar GLB/Man",  false, 1102)]
        public static void ImportManAvatarModel()
        {
            // A null path makes ImportAvatarGlb open a file dialog. The missing PlayerInfo makes
            // it resolve the player from the selection or the scene.
            ImportAvatarGlb(false, null);
        }
        
        /// <summary>
        /// Import and change the avatar of the player in the scene to a new model. The original avatar is deleted.
        /// </summary>
        [MenuItem("INTERACT/Import/Avatar GLB/Woman",  false, 1102)]
        public static void ImportWomanAvatarModel()
        {
            // Same flow as the Man entry; true is the value later passed to the GenderCalibration
            // calls.
            ImportAvatarGlb(true, null);
        }

        /// <summary>
        /// Get the avatar import context by exposing the avatar reference used for the operation and removing any ambiguity
        /// when several avatars are in the scene
        /// </summary>
        private static void GetAvatarImportContext(PlayerInfo p_playerInfo, out GameObject p_avatar, out PlayerInfo p_outPlayerInfo)
        {
            // A caller-supplied PlayerInfo wins outright, and its GameObject becomes the avatar. A
            // null avatar on return tells the caller that no target was found.
            p_avatar = null;
            p_outPlayerInfo = p_playerInfo;
            
            if (p_outPlayerInfo == null)
            { 
                // check if the player is given in Selection
                foreach (GameObject go in Selection.gameObjects)
                {
                    PlayerInfo playerInfo = go.GetComponentInChildren<PlayerInfo>();
                    XdeSkeletonController skeletonController = go.GetComponentInChildren<XdeSkeletonController>();
                    
                    // A skeleton controller ends the search at once. A PlayerInfo match keeps the
                    // loop going, so when several players are selected the last one found wins.
                    if (skeletonController)
                    {
                        // On this path the PlayerInfo output stays as found so far, possibly null,
                        // and ImportAvatarGlb accepts that.
                        p_avatar = skeletonController.gameObject.transform.parent.gameObject;
                        break;
                    }

                    if (playerInfo)
                    {
                        p_outPlayerInfo = playerInfo;
                        p_avatar = playerInfo.gameObject;
                    }
                }
                
                // Just one player IN scene -> apply to it!
                if (!p_avatar)
                {
                    // This fallback runs when the selection gave nothing. The scene must then hold
                    // exactly one PlayerInfo: for example, two players with none selected makes
                    // the method return with no avatar.
                    PlayerInfo[] allPlayer = GameObject.FindObjectsByType<PlayerInfo>(FindObjectsSortMode.None);
                    if (allPlayer.Length == 0)
                    {
                        // Dialogs are skipped in batch mode, and only the early return remains.
                        if (!Application.isBatchMode)
                        {
                            EditorUtility.DisplayDialog(
                                "No player",
                                "Your scene does not contain any INTERACT players, add one using the INTERACT menu first.",
                                "OK");
                        }

                        return;
                    }
                    else if (allPlayer.Length > 1)
                    {
                        if (!Application.isBatchMode)
                        {
                            EditorUtility.DisplayDialog(
                                "Multiple players in scene",
                                "Your scene contains multiple INTERACT players, select one player before loading a new avatar.",
                                "OK");
                        }

                        return;
                    }

                    p_avatar = allPlayer[0].gameObject;
                    p_outPlayerInfo = allPlayer[0];
                }
            }
            else
            {
                p_avatar = p_outPlayerInfo.gameObject;
            }
        }

        /// <summary>
        /// Declared async void so the menu items can call it without awaiting. The license check is
        /// awaited first, and the simulation check runs only if the license check passes.
        /// </summary>
        internal static async void ImportAvatarGlb(bool p_isWoman, string p_avatarPath = null, PlayerInfo p_playerInfo = null)
        {
            if (!(await InteractEditorUtility.ValidateLicense() && InteractEditorUtility.ValidateSimulation()))
                return;
            
            GetAvatarImportContext(
                p_playerInfo, 
                out GameObject avatar, 
                out PlayerInfo playerInfo);

            // Rejects a missing avatar or a player whose display device is not HMD. A player found
            // only through a skeleton controller has no PlayerInfo here and passes this check.
            if (!avatar || (playerInfo && playerInfo.DisplayDevice != DisplayDevice.HMD))
            {
                Debug.LogWarning("You need to add a VR Player to change your avatar.");
                return;
            }

            // "Open File" panel
            string filename = string.Empty;
            if (p_avatarPath != null)
            {
                filename = p_avatarPath;
            }
            else
            {
                // filename is still empty at this point, so the dialog always opens in the current
                // working directory.
                filename = EditorUtility.OpenFilePanel(
                    "Import Avatar Glb Model",
                    string.IsNullOrEmpty(filename) ? Directory.GetCurrentDirectory() : Directory.GetParent(filename).ToString(),
                    "glb");
            }

            // User has canceled file selection dialog.
            if (string.IsNullOrEmpty(filename) || !filename.ToLower().EndsWith(".glb"))
            {
                // Reached when the dialog is cancelled, which returns an empty string, or when the
                // chosen file does not end in .glb, compared case-insensitively.
                Debug.Log("Please provide a valid GLB file path");
                return;
            }

            // Persist content if needed
            string extractedPath = IMPORTED_AVATAR_FOLDER;
            // For example, a source of models/avatar01.glb becomes
            // Assets/INTERACT_DATA/Avatars/avatar01.glb.
            string assetFileName = Path.GetFileName(filename);
            string finalPath = extractedPath + "/" + assetFileName;

            PersistentDataUtility.CreateDirectoryOfPath(finalPath);

            // Comparing full paths skips the copy when the chosen file already is the project
            // copy. Otherwise an existing copy is replaced, or a new one is made.
            if (!Path.GetFullPath(filename).Equals(Path.GetFullPath(finalPath)))
            {
                if (File.Exists(finalPath))
                {
                    FileUtil.ReplaceFile(filename, finalPath);
                }
                else
                {
                    FileUtil.CopyFileOrDirectory(filename, finalPath);
                }
            }

            // Triggers asset DB and scripted imports
            AssetDatabase.Refresh();

            // Generate armature from Imported GLB
            Undo.SetCurrentGroupName("Import avatar from GLB file");
            // The group is captured before any scene edit. CollapseUndoOperations at the end then
            // merges the destroy, the instantiate and the component changes into one undo step.
            int group = Undo.GetCurrentGroup();
            
            // Manage IK hierarchy
            AvatarIK avatarIK = avatar.gameObject.transform.Find("Avatar").GetComponent<AvatarIK>();
            
            // Generate child from Prefab
            Transform parentTransform = avatar.gameObject.transform.Find("Avatar/Armature");
            // The old armature's local pose is saved before it is destroyed, so the new armature
            // takes the same offset under Avatar.
            Vector3 oldPosition = parentTransform.localPosition;
            Quaternion oldRotation = parentTransform.localRotation;
            Undo.DestroyObjectImmediate(parentTransform.gameObject);
            
            // Depends on the AssetDatabase.Refresh above: the GLB must already be imported for
            // LoadAssetAtPath to return a GameObject at finalPath.
            GameObject armature = GameObject.Instantiate(AssetDatabase.LoadAssetAtPath<GameObject>(finalPath), avatar.transform.Find("Avatar"));
            armature.name = "Armature";
            armature.transform.localPosition = oldPosition;
            armature.transform.localRotation = oldRotation;
            
            Undo.RegisterCreatedObjectUndo(armature, "Creating armature GameObject for player");

            // Common player elements
            if (avatarIK)
            {
                // Components that drive the skin still point at the destroyed armature and are
                // repointed here. The skinning components below also rebuild their bone data
                // through InitSkinBones.
                avatarIK.m_avatarSkin = armature.gameObject.transform;
                avatarIK.GenderCalibration(p_isWoman);
            }

            if (avatar.GetComponentInChildren<RPMHumanSkinning>())
            {
                RPMHumanSkinning skinning = avatar.GetComponentInChildren<RPMHumanSkinning>();
                skinning.skin = armature.gameObject.transform;
                skinning.InitSkinBones();
                skinning.GenderCalibration(p_isWoman);
            }

            // Every hand skinning component under the avatar is rebound, with no gender
            // calibration.
            foreach (XdeRPMHandSkinning handSkinning in avatar.GetComponentsInChildren<XdeRPMHandSkinning>())
            {
                handSkinning.skin = armature.gameObject.transform;
                handSkinning.InitSkinBones();
            }

            // FACE DEACTIVATION, distinguish TH from RPM teeum packages
            {
                SkinnedMeshRenderer[] allSkinRenderer = avatar.GetComponentsInChildren<SkinnedMeshRenderer>();

                int avatarHeadLayer = LayerMask.NameToLayer("AvatarHead");

                // Handle TH case
                if (!avatar.GetComponentInChildren<XdeSkeletonController>())
                {
                    // Runs only for models without an XdeSkeletonController. Any skinned mesh
                    // whose GameObject name contains one of the listed words moves to the
                    // AvatarHead layer; for example, BodyHair matches through Hair.
                    foreach (SkinnedMeshRenderer skin in allSkinRenderer)
                    {
                        if (skin.gameObject.name.Contains("Eye") || skin.gameObject.name.Contains("Head") || skin.gameObject.name.Contains("Face") || skin.gameObject.name.Contains("Glasses") || skin.gameObject.name.Contains("Hair") || skin.gameObject.name.Contains("Teeth"))
                        {
                            skin.gameObject.layer = avatarHeadLayer;
                        }
                    }
                }
            }

            // Closes the group opened before the old armature was destroyed.
            Undo.CollapseUndoOperations(group);
        }
    }
}
