/*
 * Editor window for XDE persistence that reads and sets the persistence mode and clears stored
 * persistence for all scenes, the current scene or every other scene. It also lists the stored
 * entries so chosen ones can be deleted. Each button is drawn by its own EditorAsyncCommand, which
 * is handed the async call to run. The mode and the entry list are serialized fields of the
 * window, drawn through a SerializedObject built over the window each repaint. Browse fills the
 * list. Clear selected reads the ticked rows, deletes them per scene and browses again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using xde_types;
using RalmeTor.Core;
using core = xde_types.core;

namespace XdeEditor.Core
{
    /// <summary>
    /// Window allowing you to access a xde persistences of a chosen scene
    /// </summary>
    public class XdePersistenceWindow : EditorWindow
    {

        /// <summary>
        /// One browsed persistence entry. scene and rbName come from splitting the stored path,
        /// size is preformatted text, and enabled is the user's tick for deletion.
        /// </summary>
        [Serializable]
        public struct PersistenceData
        {

            public bool enabled;
            public string scene;
            public string rbName;
            public string size;

            public PersistenceData(bool enabled, string scene, string rbName, string size)
            {
                this.enabled = enabled;
                this.scene = scene;
                this.rbName = rbName;
                this.size = size;
            }
        }

        [SerializeField]
        public List<PersistenceData> persistenceData = new List<PersistenceData>();
        [SerializeField]
        public core.persistence_mode persistenceMode = (core.persistence_mode)(-1);

        private XdeScene scene;
        /// <summary>
        /// Each button has its own command instance, so every button keeps separate state.
        /// </summary>
        private EditorAsyncCommand asyncGetModeCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncSetModeCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncClearAllCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncClearOneCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncClearAllButOneCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncBrowseCmd = new EditorAsyncCommand();
        private EditorAsyncCommand asyncClearSelectedCmd = new EditorAsyncCommand();

        /// <summary>
        /// Reads XdeScene.Instance on every access and caches it in scene. The clear lambdas use
        /// that field, which the Scene accesses in the same OnGUI pass have just refreshed.
        /// </summary>
        private XdeScene Scene
        {
            get
            {
                scene = XdeScene.Instance;
                return scene;
            }
        }
        private Vector2 scrollPosition;


        /// <summary>
        /// A method called to create the window.
        /// </summary>
        [MenuItem("XDE/Persistence", false, 100)]
        private static void Init()
        {
            // Get existing open window or if none, make a new one:
            XdePersistenceWindow window = (XdePersistenceWindow)EditorWindow.GetWindow(typeof(XdePersistenceWindow), false, "Xde Persistence");
            window.Show();
        }


        /// <summary>
        /// A method called to create the interface of the window.
        /// </summary>
        private void OnGUI()
        {
            EditorGUILayout.Space();

            // Binding the window itself lets PropertyField draw and edit persistenceMode and
            // persistenceData. Edits take effect only at ApplyModifiedProperties at the end.
            SerializedObject serializedObject = new SerializedObject(this);

            // Persistence mode
            EditorGUILayout.BeginHorizontal();
            EditorGUILayout.PropertyField(serializedObject.FindProperty("persistenceMode"), true);
            asyncGetModeCmd.OnGui(null, new GUIContent("Refresh", "Refresh"), () => GetPersistenceModeAsync());
            // Sends whatever mode is currently selected in the field, edited or refreshed.
            asyncSetModeCmd.OnGui(null, new GUIContent("Set persistence mode", "Set persistence mode"), async () => { return await XdeScene.SetPersistenceModeAsync(persistenceMode); });
            EditorGUILayout.EndHorizontal();

            EditorGUILayout.Space();

            // Remove all persistences
            asyncClearAllCmd.OnGui(null, new GUIContent("Clear all persistence", "Clear all persistence"), async () => { return await XdeScene.RemoveAllPersistenceAsync(); });

            // Disabling the GUI here turns the subfolder text field into a read-only display.
            GUI.enabled = false;
            EditorGUILayout.Space();
            EditorGUILayout.BeginHorizontal();
            if(Scene != null)
            {
                GUILayout.Label("Current scene subfolder");
                GUILayout.TextField(Scene.PersistenceSceneSubFolder);
            }
            else
            {
                GUILayout.Label("No open scene");
            }

            EditorGUILayout.EndHorizontal();
            // The two current-scene buttons are usable only when a scene instance exists. The next
            // lines restore enabling afterwards.
            GUI.enabled = (Scene != null);

            // Remove current scene persistence
            asyncClearOneCmd.OnGui(Scene, new GUIContent("Clear persistence for the current scene", "Clear persistence for the current scene"), async () => { return await scene.RemoveScenePersistenceAsync(false); });

            // Remove persistence of all other scenes
            asyncClearAllButOneCmd.OnGui(Scene, new GUIContent("Clear persistence for all scenes EXCEPT the current one", "Clear persistence for the all scenes except the current one"), async () => { return await scene.RemoveScenePersistenceAsync(true); });
            GUI.enabled = true;
            EditorGUILayout.Space();

            // Browse persistence data
            asyncBrowseCmd.OnGui(Scene, new GUIContent("Browse Persistence", "Browse Persistence"), () => BrowsePersistenceAsync());

            // The list area is the window height minus 180 px, clamped at zero. For example, a 500
            // px window gives 320 px.
            scrollPosition = EditorGUILayout.BeginScrollView(scrollPosition,
                GUILayout.Width(position.width), GUILayout.Height(Mathf.Max(0.0f, position.height - 180.0f)));

            EditorGUILayout.PropertyField(serializedObject.FindProperty("persistenceData"), true);

            EditorGUILayout.EndScrollView();

            // Delete only the selected persistenceItems
            asyncClearSelectedCmd.OnGui(null, new GUIContent("Clear selected persistence data", "Clear selected persistence data"), () => ClearSelectedPersistenceData());

            // Writes back the ticks and other edits made in the list and mode fields.
            serializedObject.ApplyModifiedProperties();
        }


        /// <summary>
        /// Fills the window model with the current persistence mode
        /// </summary>
        private async Task<bool> GetPersistenceModeAsync()
        {
            // Returns false without querying when there is no scene instance.
            if (Scene == null)
                return false;

            int mode = await XdeScene.GetPersistenceModeAsync();
            // The mode comes back as an int and is cast to the enum as is.
            persistenceMode = (core.persistence_mode)mode;            

            return true;
        }


        /// <summary>
        /// Fills the window model with the persistence data of the current scene or the whole Persistence folder
        /// </summary>
        private async Task<bool> BrowsePersistenceAsync()
        {
            vector_pair_string_double vector_pairs = await XdeScene.BrowsePersistenceAsync();

            // The list is emptied before checking the result, so a null answer leaves it empty and
            // returns false.
            persistenceData.Clear();

            if (vector_pairs != null)
            {
                foreach (pair_string_double pair in vector_pairs.data)
                {
                    string size;
                    // Sizes use decimal thresholds and round down. For example, 2,500,000 gives
                    // "2Mo", 45,300 gives "45Ko" and 999 gives "999" with no unit.
                    if (pair.second >= 1000000)
                        size = (Mathf.FloorToInt((float)(pair.second / 1000000))).ToString() + "Mo";
                    else if (pair.second >= 1000)
                        size = (Mathf.FloorToInt((float)(pair.second / 1000))).ToString() + "Ko";
                    else
                        size = (Mathf.FloorToInt((float)pair.second)).ToString();

                    if (persistenceMode == core.persistence_mode.scene_cascade)
                    {
                        // Splits a path such as "S1\body.xcd" at its first backslash. That gives
                        // scene "S1", and Substring(3, 11 - 5 - 2 = 4) gives rbName "body",
                        // dropping the last four characters. A path without a backslash makes
                        // IndexOf return -1, and Substring then throws.
                        int first = pair.first.IndexOf('\\');
                        persistenceData.Add(new PersistenceData(false,pair.first.Substring(0, first),
                                                                   pair.first.Substring(first + 1, pair.first.Length - 5 - first),
                                                                   size));
                    }
                    else
                    {
                        int first = pair.first.IndexOf('\\');
                        persistenceData.Add(new PersistenceData(false, pair.first.Substring(0, first),
                                                                   pair.first.Substring(first + 1, pair.first.Length - 5 - first),
                                                                   size));
                    }

                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Remove only the persistence items that were selected
        /// </summary>
        private async Task<bool> ClearSelectedPersistenceData()
        {
            // Groups ticked rows by scene and puts back the ".xcd" suffix stripped during
            // browsing. For example, two ticked bodies in S1 become one call with both file names.
            Dictionary<string, List<string>> persistancesToDelete = new Dictionary<string, List<string>>();
            foreach (PersistenceData data in persistenceData)
            {
                if(data.enabled)
                {
                    if (!persistancesToDelete.ContainsKey(data.scene))
                        persistancesToDelete[data.scene] = new List<string>();

                    persistancesToDelete[data.scene].Add(data.rbName + ".xcd");
                }
            }

            foreach(KeyValuePair<string, List<string>> entry in persistancesToDelete)
            {
                // Scenes are cleared one after another, each awaited before the next.
                await XdeScene.ClearBodiesPersistencesAsync(entry.Key, entry.Value);
            }

            // Refresh the persistences list
            await BrowsePersistenceAsync();

            // Returns true once the refresh is done, whatever the clear calls returned.
            return true;
        }
    }
}
