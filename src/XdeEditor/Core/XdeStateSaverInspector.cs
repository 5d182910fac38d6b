using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    /// <summary>
    /// A Debugging class allowing one to save / load states of a simulation at any given time. It can also restore the XDE GameObjects in the unity editor, rewinding the simulation step by step 
    /// </summary>
    [CustomEditor(typeof(XdeStateSaver))]
    public class XdeStateSaverInspector : Editor
    {

        /// <summary>
        /// Static, so the chosen state is shared by all instances of this inspector and kept when
        /// the selection changes.
        /// </summary>
        private static int selectedSave = 0;

        //Properties
        private SerializedProperty applyVelocitiesProp;
        private SerializedProperty initialPhysicalTimeProp;
        private SerializedProperty saveModeProp;
        private SerializedProperty verboseProp;

        private void OnEnable()
        {
            applyVelocitiesProp = serializedObject.FindProperty("applyVelocities");
            initialPhysicalTimeProp = serializedObject.FindProperty("initialPhysicalTime");
            saveModeProp = serializedObject.FindProperty("saveMode");
            verboseProp = serializedObject.FindProperty("verbose");
        }


        public override void OnInspectorGUI()
        {
            // Show button to pick save file
            SerializedProperty sProp = serializedObject.FindProperty("savePath");
            if (GUILayout.Button("Pick save file", GUILayout.MaxWidth(300)))
            {
                string path = EditorUtility.SaveFilePanel(
                    "Select save file",
                    "Saves",
                    "xde_state",
                    "sav");

                // A cancelled panel returns an empty string, which leaves the stored path
                // unchanged.
                if (!string.IsNullOrEmpty(path))
                    sProp.stringValue = path;
            }

            // Default inspector
            EditorGUILayout.PropertyField(saveModeProp);
            EditorGUILayout.PropertyField(initialPhysicalTimeProp);
            EditorGUILayout.PropertyField(applyVelocitiesProp);
            EditorGUILayout.PropertyField(verboseProp);

            XdeStateSaver component = target as XdeStateSaver;

            int number = XdeStateSaver.stateSaves.Count;
            if (number == 0)
                EditorGUILayout.LabelField("No states in memory");
            else
                if (number == 1)
                EditorGUILayout.LabelField("One state in memory");
            else
                EditorGUILayout.LabelField(number.ToString() + " states in memory");

            // Save current simulation state
            if (Application.isPlaying
                && GUILayout.Button("Save state", GUILayout.MaxWidth(300)))
            {
                component.SaveState();
            }

            EditorGUILayout.Space();
            // Pick save state
            if (saveModeProp.enumValueIndex == 1 && number > 1)
            {
                selectedSave = EditorGUILayout.Popup(selectedSave, XdeStateSaver.stateNamesArray, GUILayout.MaxWidth(300));
            }

            if (number > 0)
            {
                // Save state to a file
                if (GUILayout.Button("Save state to file", GUILayout.MaxWidth(300)))
                {
                    string path = EditorUtility.SaveFilePanel(
                    "Select save file",
                    "Saves",
                    "xde_state",
                    "sav");

                    if (!string.IsNullOrEmpty(path))
                        XdeStateSaver.SaveStateFromMemoryTofile(selectedSave, path);
                }

                if (number > 1)
                {
                    // Save all states to a file
                    if (GUILayout.Button("Save all states to files", GUILayout.MaxWidth(300)))
                    {
                        string path = EditorUtility.SaveFilePanel(
                        "Select save file",
                        "Saves",
                        "xde_state",
                        "sav");

                        if (!string.IsNullOrEmpty(path))
                            XdeStateSaver.SaveAllStatesFromMemoryToFiles(path);
                    }
                }

            }

            EditorGUILayout.Space();

            // Editor available features only if game isn't running
            if (!Application.isPlaying)
            {

                // Apply state
                if (GUILayout.Button("Apply state", GUILayout.MaxWidth(300)))
                {
                    ApplySavedStateToEditorScene(component, selectedSave);
                }

                // Apply saved state onto a new unity scene
                if (GUILayout.Button("Apply state to new Scene", GUILayout.MaxWidth(300)))
                {
                    ApplyStateToNewScene(component, selectedSave);
                }

                if (GUILayout.Button("Apply states in memory to new scenes", GUILayout.MaxWidth(300)))
                {
                    SaveAllStatesToScenes(component.applyVelocities);
                }
            }

            serializedObject.ApplyModifiedProperties();
        }


        /// <summary>
        /// Writes a stored state onto the objects of the open scene. Undo and prefab overrides are
        /// recorded, and the scene is marked dirty.
        /// </summary>
        public static void ApplySavedStateToEditorScene(XdeStateSaver saver, int selection)
        {
            byte[] data = saver.LoadStateData(selection);
            if (data == null)
            {
                Debug.LogError("Can't apply non existing state");
                return;
            }

            // Prepare data structures to apply state
            Component[] gos = XdeStateSaver.GetChangedElementsInState(data);

            // CAUTION : may create unwanted results if modified objects are invalid (scripts can't make Undo pointers point to unreal objects)
            // For now it's much more elegant to let it as it. Resulting scene will be modified by unity.
            Undo.RecordObjects(gos, "apply simulation state");

            XdeStateSaver.ApplyState(data, saver.applyVelocities);

            // Without this, changes to prefab instances are not stored as overrides and can be
            // lost on save.
            foreach (Component go in gos)
            {
                if (PrefabUtility.IsPartOfAnyPrefab(go))
                {
                    PrefabUtility.RecordPrefabInstancePropertyModifications(go);
                }
            }

            // Save the scene after having changed it
            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
        }


        public void ApplyStateToNewScene(XdeStateSaver saver, int selection)
        {
            string currentAssetFolderPath = SceneManager.GetActiveScene().path;
            // An unsaved scene has an empty path, so the panel falls back to the Assets folder.
            if (currentAssetFolderPath == "")
                currentAssetFolderPath = Application.dataPath;

            // Crazy Unity "The applications dataPath (where Assets folder is found) to be used for file access.", returns full path of material, mesh etc
            string full_unity_path = Application.dataPath;

            string path = EditorUtility.SaveFilePanel("Save new scene ", currentAssetFolderPath, "basic.unity", "unity");

            if (string.IsNullOrEmpty(path))
                return;

            // Crazy Unity suite
            if (path.Contains(full_unity_path))
            {
                path = path.Substring(full_unity_path.Length);
                path = "Assets" + path;
            }
            else
            {
                Debug.LogError("invalid scene path");
                return;
            }


            if (path.Length != 0)
            {
                ApplySavedStateToEditorScene(saver, selection);

                // Deprecated. New scene has the whole contents of the former scene. We create a new one to prevent unexpected rollback of key values (script objects are not always Undone well)
                // Create a new scene with the modified values, instead of just saving the current one.
                EditorSceneManager.SaveScene(SceneManager.GetActiveScene(), path, true);
                EditorSceneManager.OpenScene(path);
            }

            Selection.activeObject = null;
        }


        public void SaveAllStatesToScenes(bool use_velocities)
        {
            // No state to save
            if (XdeStateSaver.stateSaves.Count == 0)
                return;

            string currentAssetFolderPath = SceneManager.GetActiveScene().path;
            string originalScenePath = currentAssetFolderPath;
            if (currentAssetFolderPath == "")
                currentAssetFolderPath = Application.dataPath;

            // Crazy Unity "The applications dataPath (where Assets folder is found) to be used for file access.", returns full path of material, mesh etc
            string full_unity_path = Application.dataPath;

            string path = EditorUtility.SaveFilePanel("Save new scene ", currentAssetFolderPath, "basic.unity", "unity");
            if (string.IsNullOrEmpty(path))
                return;

            // Crazy Unity suite
            if (path.Contains(full_unity_path))
            {
                // Strips the extension so numbered names can be built. Example: "Assets/Scenes/a"
                // becomes "Assets/Scenes/a_state0.unity".
                int end = path.IndexOf(".unity");
                path = "Assets" + path.Substring(full_unity_path.Length, end - full_unity_path.Length);
            }
            else
            {
                Debug.LogError("invalid scene path");
                return;
            }


            // Each state is applied on top of the previous one in the same open scene before that
            // scene is saved as a copy.
            for (int i = 0; i < XdeStateSaver.stateSaves.Count; ++i)
            {
                byte[] data = XdeStateSaver.LoadStateFromMemory(i);

                if (data == null)
                {
                    Debug.LogError("Can't apply non existing state");
                    return;
                }

                // Prepare data structures to apply state
                Component[] gos = XdeStateSaver.GetChangedElementsInState(data);

                Undo.RecordObjects(gos, "apply simulation state");

                XdeStateSaver.ApplyState(data, use_velocities);

                foreach (Component go in gos)
                {
                    if (PrefabUtility.IsPartOfAnyPrefab(go))
                    {
                        PrefabUtility.RecordPrefabInstancePropertyModifications(go);
                    }
                }

                // Save the scene after having changed it
                EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());


                // Save the current simulation as a new scene
                string new_path = path + "_state" + i + ".unity";

                EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
                // Deprecated. New scene has the whole contents of the former scene. We create a new one to prevent unexpected rollback of key values (script objects are not always Undone well)
                // Create a new scene with the modified values, instead of just saving the current one.
                EditorSceneManager.SaveScene(SceneManager.GetActiveScene(), new_path, true);
            }

            // Reopen original scene
            if (originalScenePath != "")
                EditorSceneManager.OpenScene(originalScenePath);
            Selection.activeObject = null;
        }
    }
}
