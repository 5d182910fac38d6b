/*
 * Runs editor-side scene checks whenever a scene is opened. Two fixed checks, on network cullers
 * and on body collision groups, are subscribed once from the static constructor. The full module
 * check through CheckScene is subscribed only while CheckSceneAtOpening is true, and the check
 * window switches that property. The full check runs with this class's logLevel swapped into the
 * shared Issue.logLevel, and its issue list is dropped, so its only output is what the check
 * itself reports at that level.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [InitializeOnLoad]
    public class CheckDeprecatedScene
    {
        /// <summary>
        /// Created on the first opened scene and reused for later ones.
        /// </summary>
        static CheckScene checker;

        static bool checkSceneAtOpening = false; 

        static public bool CheckSceneAtOpening
        {
            get { return checkSceneAtOpening; }
            set { 
                // Returning on an unchanged value keeps the handler from being added twice, which
                // would run the full check twice for each opened scene.
                if (value == checkSceneAtOpening)
                    return;
                checkSceneAtOpening = value;
                if (value)
                {
                    UnityEditor.SceneManagement.EditorSceneManager.sceneOpened += OnSceneOpened;
                }
                else
                {
                    UnityEditor.SceneManagement.EditorSceneManager.sceneOpened -= OnSceneOpened;
                }
                    
            }
        }
        static public Issue.LEVEL logLevel;

        /// <summary>
        /// InitializeOnLoad makes the editor run this constructor on load, so these two checks
        /// follow every scene open whatever CheckSceneAtOpening holds.
        /// </summary>
        static CheckDeprecatedScene()
        {
            UnityEditor.SceneManagement.EditorSceneManager.sceneOpened += CheckNetworkCuller;
            UnityEditor.SceneManagement.EditorSceneManager.sceneOpened += CheckAdvancedCollisionMode;
        }

        private static void OnSceneOpened(Scene scene, UnityEditor.SceneManagement.OpenSceneMode mode)
        {
            if (checker == null)
                checker = new CheckScene();

            // A new option list is gathered on each open, so the selections made in the check
            // window's own list are not used here.
            List<CheckScene.Option> checkedItems = new List<CheckScene.Option>();
            checker.ResearchModules(ref checkedItems);

            // The shared level is saved here and put back once the check returns.
            Issue.LEVEL og = Issue.logLevel;
            Issue.logLevel = logLevel;

            checker.Check(checkedItems, true, out var issues, out var _);

            Issue.logLevel = og;
        }

        private static void CheckNetworkCuller(UnityEngine.SceneManagement.Scene scene, UnityEditor.SceneManagement.OpenSceneMode mode)
        {
            // FindObjectsByType searches all loaded scenes, not only the one just opened, so with
            // additive opening the cullers of earlier scenes are reported again.
            var cullers = UnityEngine.GameObject.FindObjectsByType<XdeNetwork.XdeNetworkCuller>(FindObjectsSortMode.InstanceID);

            foreach (var culler in cullers)
            {
                // A filter made only of whitespace counts as missing too.
                if(string.IsNullOrWhiteSpace(culler.filter))
                {
                    Debug.LogWarning(culler.name + ": The filter on the culler is null, which can lead to change of behaviour. The new behaviour will do nothing, but the former behaviour was to cull this component on any client."+
                        "To keep the former behaviour, please specify a filter with a unique unused name", culler);
                }
            }
        }

        private static void CheckAdvancedCollisionMode(UnityEngine.SceneManagement.Scene scene, UnityEditor.SceneManagement.OpenSceneMode mode)
        {
            // When the advanced mode is on, its drawer already shows the groups, so no warning is
            // needed.
            if (XsmEditorSettings.EditorSettings.useAdvancedCollisionMode)//displayed by advanced collision mode drawer, otherwise
                return;
            //we scan the xob if it seems to contain advanced collision informations (i.e. multiple collision groups per body)
            var bodies = UnityEngine.GameObject.FindObjectsByType<RalmeTor.Core.XdeBody>(FindObjectsSortMode.None);
            foreach (var body in bodies)
            {
                if (body != null
                    && body.collisionGroups != null
                    && body.collisionGroups.Count > 1)
                {
                    Debug.LogWarning("It seems that some bodies of this scene " + body.name + " have multiple collision groups."+
                        "You should activate the option Project Settings > Xsm > Advanced Collisions to be able to see and manipulate them", body);
                    // One warning is enough to point at the setting, so the scan stops at the
                    // first body with more than one group.
                    break;
                }
            }
        }
    }
}
