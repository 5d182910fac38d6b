using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Interact.Simulation;
using InteractEditor.LicenseManager;
using InteractEditor.PointCloud;
using InteractEditor.Simulation;
using InteractEditor.UI.Windows;
using InteractEditor.Dependencies;
using UnityEditor;
using UnityEditor.Overlays;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using Interact.PointCloud;
using xde.unity;
using Object = UnityEngine.Object;

namespace InteractEditor.UI.Menu
{
    public static class InteractMenu
    {
        public enum Items
        {
            // Start section
            Start = 1000,

            // Import section
            Import = 1001,

            // Export section
            Export = 1002,

            // Physics section
            Physics = 1003,

            // Graphics section
            Graphics = 1004,

            // Scenarize section
            Scenarize = 1005,

            // Tools section
            Tools = 1006
        }

        /// <summary>
        /// Menu ordering values; Unity draws a separator where adjacent priorities differ by more
        /// than ten.
        /// </summary>
        public static class Priority
        {
            public const int CONTEXT = 0;
            public const int START = 0;
            public const int SUBFOLDERS = 1000;
            public const int EXTENDED = 2000;
            public const int FOOTER = 3000;
        }

        public const string MAIN_MENU = "INTERACT/";
        public const string CONTEXT_MENU = "GameObject/INTERACT/";
        public const string HELP_MENU = "Help/INTERACT/";

        /// <summary>
        /// Public mutable static; its value lasts only until the next domain reload.
        /// </summary>
        public static bool m_isCaveExportEnabled;

        /// <summary>
        /// Create a new simulation.
        /// </summary>
        [MenuItem(MAIN_MENU + "Create New Simulation", false, Priority.START)]
        public static async void CreateNewSimulation()
        {
            // Interactive entry point; the async void wrapper exists because menu items cannot
            // return a Task.
            await CreateNewSimulation( false);
        }
        
        public static async Task CreateNewSimulation( bool p_batchMode)
        {
            int groupIndex = Undo.GetCurrentGroup();
            Undo.SetCurrentGroupName("Create New Simulation");

            // License validation and the Unity version check run only interactively, so batch
            // builds never wait on a license prompt.
            if (!p_batchMode)
            {
                if (!await InteractEditorUtility.ValidateLicense())
                {
                    return;
                }
                
                InteractEditorUtility.CheckUnityVersionIsSupported(false);  
            }
            
            // The settings asset is created only when none exists at the settings path, so an
            // existing one is never overwritten; the parent directory is created first so
            // CreateAsset has a folder to write into.
            if (AssetDatabase.LoadAssetAtPath<InteractEditorSettings>(InteractSettingsProvider.interactEditorSettingsPath) == null)
            {
                InteractEditorSettings localesSettings = ScriptableObject.CreateInstance<InteractEditorSettings>();
                Directory.CreateDirectory(Directory.GetParent(InteractSettingsProvider.interactEditorSettingsPath)
                    .FullName);
                AssetDatabase.CreateAsset(localesSettings, InteractSettingsProvider.interactEditorSettingsPath);
            }

            // Add the PhysicsManager prefab if necessary
            InteractPhysicsManager l_physicsManager = null;
            InteractPhysicsManager.TryGetInstance(out l_physicsManager);
            // If not found or inactive, create a new game object
            if (!l_physicsManager || !l_physicsManager.gameObject.activeSelf)
            {
                GameObject prefab =
                    AssetDatabase.LoadAssetAtPath<GameObject>(
                        "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab");
                if (!prefab)
                {
                    Debug.LogError(
                        "PhysicsManager prefab not found! You can try reimporting Interact and then create a new simulation");
                }
                // When the prefab is missing the error is logged but execution continues, so
                // InstantiatePrefab receives null and the cast and name assignment below fail.
                GameObject instance = (GameObject)PrefabUtility.InstantiatePrefab(prefab);
                instance.name = "[PhysicsManager]";
                PrefabUtility.UnpackPrefabInstance(instance, PrefabUnpackMode.Completely,
                    InteractionMode.AutomatedAction);

                // Important to call before the rest of the code
                var physicsManager = InteractPhysicsManager.Instance;
                Undo.RegisterCreatedObjectUndo(instance, "Create PhysicsManager");

                Scene scene = SceneManager.GetActiveScene();

                XdeCollisionRule collisionRule = ScriptableObject.CreateInstance<XdeCollisionRule>();
                // An unsaved scene has an empty name, so the rule gets the bare "_CollisionRule"
                // name rather than a trailing underscore.
                collisionRule.name = string.IsNullOrEmpty(scene.name)
                    ? "_CollisionRule"
                    : "_CollisionRule_" + scene.name;
                XdeCollisionRuleSet xdeCollisionRuleSet = physicsManager.GetComponent<XdeCollisionRuleSet>();
                // Clearing before adding leaves exactly one collision rule, the new one, whatever
                // the prefab carried.
                xdeCollisionRuleSet.rules.Clear();
                xdeCollisionRuleSet.rules.Add(collisionRule);
                // This reads physicsManager.CollisionRule, which is expected to resolve to the
                // rule just added to the set.
                PhysicsEditorUtility.AddCollisionGroupToRule(physicsManager.CollisionRule,
                    PhysicsEditorUtility.DefaultCollisionGroup);

                XdeContactRule contactRule = ScriptableObject.CreateInstance<XdeContactRule>();
                contactRule.name = string.IsNullOrEmpty(scene.name) ? "_ContactRule" : "_ContactRule_" + scene.name;
                XdeContactRuleSet xdeContactRuleSet = physicsManager.GetComponent<XdeContactRuleSet>();
                // As with collisions, the contact rule set ends with exactly one rule.
                xdeContactRuleSet.rules.Clear();
                xdeContactRuleSet.rules.Add(contactRule);
                PhysicsEditorUtility.AddContactMaterialToRule(physicsManager.ContactRule,
                    PhysicsEditorUtility.DefaultContactMaterial);
            }

            // The event system is added only when none exists, so running the command twice does
            // not duplicate it.
            if (!Object.FindAnyObjectByType<Interact.InputManagement.InteractEventSystem>())
            {
                GameObject prefab =
                    AssetDatabase.LoadAssetAtPath<GameObject>(
                        "Assets/INTERACT/00_CORE/Resources/Prefabs/EventSystem.prefab");
                if (!prefab)
                {
                    Debug.LogError(
                        "EventSystem prefab not found! You can try reimporting Interact and then create a new simulation");
                }
                GameObject instance = (GameObject)PrefabUtility.InstantiatePrefab(prefab);
                instance.name = "[EventSystem]";
                Undo.RegisterCreatedObjectUndo(instance, "Create [EventSystem]");
                PrefabUtility.UnpackPrefabInstance(instance, PrefabUnpackMode.Completely,
                    InteractionMode.AutomatedAction);
            }

            SetGizmoDisplay();
            RemoveAiNavigationOverlay();
            
            // Single-pass stereo rendering is forced for every new simulation; the setting is
            // project-wide, not per scene.
            if (PlayerSettings.stereoRenderingPath != StereoRenderingPath.SinglePass)
            {
                PlayerSettings.stereoRenderingPath = StereoRenderingPath.SinglePass;
            }

            Rect l_position = new Rect(200, 400, 1100, 500);
            // Batch mode skips the popup and adds the FACTORY environment directly, since no
            // window can be shown.
            if (!p_batchMode)
            {
                InteractWindow.OpenPopup(typeof(AddEnvironmentWindow), l_position, "Add Player");
            }
            else
            {
                AddEnvironmentWindow.AddEnvironment(AddEnvironmentWindow.Environment.FACTORY, true);
            }
            // NameToLayer returns -1 when no layer has that name; the name is then written into
            // slot 25 of the TagManager asset.
            if (LayerMask.NameToLayer("AvatarHead") == -1)
            {
                SerializedObject tagManager = new SerializedObject(
                    AssetDatabase.LoadAllAssetsAtPath("ProjectSettings/TagManager.asset")[0]);
                SerializedProperty layers = tagManager.FindProperty("layers");
                int layerIndex = 25;
                string layerName = "AvatarHead";
                // Slot 25 is overwritten whatever user layer name it held, as long as it differs
                // from "AvatarHead".
                if (layers.GetArrayElementAtIndex(layerIndex).stringValue != layerName)
                {
                    layers.GetArrayElementAtIndex(layerIndex).stringValue = layerName;
                    // apply the modification
                    tagManager.ApplyModifiedProperties();
                }
            }
            // Collapsing to the group index taken at the start turns every creation above into a
            // single undo step.
            Undo.CollapseUndoOperations(groupIndex);
        }

        /// <summary>
        /// Hide the scene AI Navigation overlay
        /// </summary>
        static void RemoveAiNavigationOverlay()
        {
            // Hide the AI navigation overlay in the scene editor
            if (SceneView.lastActiveSceneView.TryGetOverlay("AINavigationOverlay", out Overlay overlay))
            {
                overlay.displayed = false;
            }
        }



        /// <summary>
        /// Validation function for both items: they are greyed out during play mode.
        /// </summary>
        [MenuItem(MAIN_MENU + "Create New Simulation", true)]
        [MenuItem(MAIN_MENU + "Add Player", true)]
        public static bool DisableMenuItemInPlaymode()
        {
            return !EditorApplication.isPlaying;
        }


        /// <summary>
        /// Entry point fot the Avatar Import
        /// </summary>
        [MenuItem(MAIN_MENU + "Add Player", false, Priority.START + 1)]
        public static async void AddPlayer()
        {        
            if (!await InteractEditorUtility.ValidateLicense() || !InteractEditorUtility.ValidateSimulation())
            {
                return;
            }

            Rect l_position = new Rect(600, 400, 1030, 570);
            InteractWindow.OpenPopup(typeof(AddPlayerWindow), l_position, "Add Player");
        }


        /// <summary>
        /// Log a message at the specified logging level
        /// </summary>
        /// <param name="p_level">The logging level</param>
        /// <param name="p_message">The message</param>
        /// <param name="p_go">The parent game object</param>
        internal static void LogIssue(Issue.LEVEL p_level, string p_message, GameObject p_go = null)
        {
            // FATAL is logged the same as ERROR; any other level writes nothing.
            switch (p_level)
            {
                case Issue.LEVEL.INFO:
                    Debug.Log(p_message, p_go);
                    break;
                case Issue.LEVEL.WARNING:
                    Debug.LogWarning(p_message, p_go);
                    break;
                case Issue.LEVEL.ERROR:
                case Issue.LEVEL.FATAL:
                    Debug.LogError(p_message, p_go);
                    break;
            }
        }

        /// <summary>
        /// Builds a standalone executable.
        /// </summary>
        [MenuItem(MAIN_MENU + "Build Executable", false, Priority.FOOTER + 100)]
        public static async void BuildExecutable()
        {
            bool valid = await InteractEditorUtility.ValidateLicense();
            if (!valid)
            {
                return;
            }

            // A build needs at least one PlayerInfo in the scene; otherwise the user is told and
            // nothing is built.
            if (!Object.FindFirstObjectByType<Interact.PlayerInfo>())
            {
                EditorUtility.DisplayDialog("No player",
                    "Your scene does not contain any INTERACT players", "OK");
                return;
            }

            InteractBuilder.BuildExecutable(null, null);
        }

        [MenuItem(MAIN_MENU + "Documentation", false, Priority.FOOTER + 201)]
        public static void Documentation()
        {
            Application.OpenURL("https://docs.vendor.example/interact/");
        }

        [MenuItem(MAIN_MENU + "License Manager", false, Priority.FOOTER + 202)]
        public static void OpenEmbeddedLicenseManager()
        {
            LicenseManagerWindow.OpenEmbeddedLicenseManager();
        }

        [MenuItem(MAIN_MENU + "About", false, Priority.FOOTER + 203)]
        public static void About()
        {
            AboutMenu.Display();
        }

        [MenuItem(MAIN_MENU + "Settings", false, Priority.FOOTER + 204)]
        public static void ShowSettings()
        {
            SettingsService.OpenProjectSettings("Project/INTERACT");
        }

        [MenuItem(MAIN_MENU + "Preferences", false, Priority.FOOTER + 205)]
        public static void ShowPreferences()
        {
            SettingsService.OpenUserPreferences("Preferences/INTERACT");
        }



        /// <summary>
        /// Custom Editor Settings for Displaying Gizmos
        /// </summary>
        private static void SetGizmoDisplay()
        {
            // GetWindow opens or focuses a scene view, so this also brings a scene view to the
            // front.
            SceneView window = EditorWindow.GetWindow<SceneView>();
            window.drawGizmos = true;
            HashSet<string> show = new HashSet<string>()
            {
                "PostProcessDebug",
                "PostProcessProfile",
                "PostProcessLayer",
                "PostProcessVolume",
                "InputSystemUIInputModule",
                "XdeCircularBeamAttach",
                "XdeMeshCollider",
                "XdeAsbPart",
                "XdeRigidBody",
                "XdeCircularBeam",
                "CableGenerator",
            };

            HashSet<string> hide = new HashSet<string>()
            {
                "SteamVR_PlayArea",
                "PostProcessDebug",
                "PostProcessProfile",
                "PostProcessLayer",
                "PostProcessVolume",
            };

            // Access the AnnotationUtility type using reflection
            Type type = Assembly.GetAssembly(typeof(Editor)).GetType("UnityEditor.AnnotationUtility");

            if (type != null)
            {
                // Set the 'use3dGizmos' static property
                PropertyInfo use3dGizmosProperty = type.GetProperty("use3dGizmos", BindingFlags.Static | BindingFlags.NonPublic);
                if (use3dGizmosProperty != null)
                {
                    use3dGizmosProperty.SetValue(null, false);
                }

                // Set the 'showGrid' static property
                PropertyInfo showGridProperty = type.GetProperty("showGrid", BindingFlags.Static | BindingFlags.NonPublic);
                if (showGridProperty != null)
                {
                    showGridProperty.SetValue(null, false);
                }

                // Access the 'GetAnnotations' method
                MethodInfo getAnnotationsMethod = type.GetMethod("GetAnnotations", BindingFlags.Static | BindingFlags.NonPublic);

                // Access the 'SetIconEnabled' and 'SetGizmoEnabled' methods
                MethodInfo setIconEnabled = type.GetMethod("SetIconEnabled", BindingFlags.Static | BindingFlags.NonPublic);
                MethodInfo setGizmoEnabled = type.GetMethod("SetGizmoEnabled", BindingFlags.Static | BindingFlags.NonPublic);

                // If the annotations method is found, go through the annotations
                if (getAnnotationsMethod != null)
                {
                    // GetAnnotations, SetIconEnabled and SetGizmoEnabled are internal editor
                    // members reached through reflection; each lookup is null-checked, so a
                    // renamed member silently skips its step instead of throwing.
                    foreach (var annotation in (System.Collections.IEnumerable)getAnnotationsMethod.Invoke(null, null))
                    {
                        var annotationType = annotation.GetType();
                        FieldInfo classIdField = annotationType.GetField("classID", BindingFlags.Public | BindingFlags.Instance);
                        FieldInfo scriptClassField = annotationType.GetField("scriptClass", BindingFlags.Public | BindingFlags.Instance);

                        if (classIdField != null && scriptClassField != null)
                        {
                            // The same classID and scriptClass pair read here is passed back to
                            // the editor to identify which annotation to change.
                            int classId = (int)classIdField.GetValue(annotation);
                            string scriptClass = (string)scriptClassField.GetValue(annotation);
                            
                            
                            // A class in both sets, such as the PostProcess ones, gets its icon
                            // turned off here and then its gizmo turned off in the next block.
                            if (show.Contains(scriptClass)) 
                            {
                                // Call 'SetIconEnabled' with 'enabled = 0' for 'Green' icons
                                setIconEnabled?.Invoke(null, new object[] { classId, scriptClass, 0 });
                            }

                            if (hide.Contains(scriptClass))
                            {
                                // Call 'SetGizmoEnabled' with 'designerMode = 0' for 'Red' icons
                                setGizmoEnabled?.Invoke(null, new object[] { classId, scriptClass, 0, false});
                            }
                        }
                    }
                }
                
                // Camera icons
                setIconEnabled?.Invoke(null, new object[] { 20, "", 0 });
                // Light icons
                setIconEnabled?.Invoke(null, new object[] { 108, "", 0 });
                // Reflection probe icons
                setIconEnabled?.Invoke(null, new object[] { 215, "", 0 });
            }
        }

        // See
        // http://docs.unity3d.com/ScriptReference/MenuItem.html
        // for more information about this technique.
        /// <summary>
        /// Create a new Pendulum.
        /// </summary>
        [MenuItem(CONTEXT_MENU + "Create pendulum", false, Priority.CONTEXT)]
        static async void CreatePendulum()
        {
            if (!await InteractEditorUtility.ValidateLicense() || !InteractEditorUtility.ValidateSimulation())
            {
                return;
            }

            Undo.SetCurrentGroupName("Create Pendulum");
            
            // Create a sphere object
            GameObject entityObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Undo.RegisterCreatedObjectUndo(entityObject, "Create Pendulum");
            
            // Update its name
            entityObject.name = "Pendulum";

            // Transform it
            entityObject.transform.Translate(new Vector3(0.0f, 2.0f, 2.0f));
            entityObject.transform.Rotate(new Vector3(0.0f, 90.0f, 0.0f));
            
            // Add an entity collider
            Undo.AddComponent<XdeMeshCollider>(entityObject);
            
            // Add a hinge joint
            XdeHingeJoint joint = Undo.AddComponent<XdeHingeJoint>(entityObject);
            // The hinge center is offset by -2 on z relative to the sphere, which was placed at z
            // = 2.
            joint.center = new Vector3(0.0f, 0.0f, -2.0f);

            // Add a rigid body
            XdeRigidBody rigidBody = Undo.AddComponent<XdeRigidBody>(entityObject);
            // Without a physics manager the body keeps no collision group.
            if (InteractPhysicsManager.TryGetInstance(out InteractPhysicsManager instance)) 
            {
                rigidBody.collisionGroups.Add(instance.DefaultCollisionGroup);
            }
            
            // Select the object
            Selection.activeGameObject = entityObject;

            // Add an assembly part
            Undo.AddComponent<RalmeTor.Assembly.XdeAsbPart>(entityObject);
        }
        
        // The point-cloud menu items (same menu paths) are built from InteractEditor.PointCloud.UI.Menu.PointCloudMenu; these stay out.
#if INTERACT_UI_PCL_MENU
        [MenuItem(CONTEXT_MENU + "Point Cloud/Import existing database", false, 1)]
        static async void CreateNewPointCloud()
        {
            if (!await InteractEditorUtility.ValidateLicense())
            {
                return;
            };
            PointCloudSettings settings = new PointCloudSettings();

            // Import Database
            string extension = "Database files; *.db";
            string filePath = EditorUtility.OpenFilePanel("Select Database", "", extension);
            // OpenFilePanel returns an empty string on cancel, which ends the import before
            // anything is created.
            if (filePath.Length != 0)
            {
                settings.m_filePath = filePath;
            }
            else
            {
                return;
            }

            Undo.SetCurrentGroupName("Create new Point Cloud");

            // The object is named after the file, for example "site.db" becomes "site".
            GameObject pcObject = new GameObject(Path.GetFileNameWithoutExtension(settings.m_filePath));
            Undo.RegisterCreatedObjectUndo(pcObject, $"Create new Pointer Cloud");
            OctopclTreeServer oct = Undo.AddComponent<OctopclTreeServer>(pcObject);
            OctopclAppearance appear = Undo.AddComponent<OctopclAppearance>(pcObject);
            Undo.AddComponent<OctopclTreeCollider>(pcObject);
            Undo.AddComponent<PointCloudManager>(pcObject);

            // Set all values
            oct.filePath = settings.m_filePath;
            oct.pointBudget = settings.m_pointBudget;
            oct.pointBudgetMem = settings.m_pointBudgetMem;
            appear.appearance = Appearance.ELEVATION;

            // Initialize runs before LoadFile, and the material is refreshed after loading so the
            // ELEVATION appearance applies.
            oct.Initialize();
            oct.LoadFile();
            appear.UpdateMaterial();
        }

        [MenuItem(CONTEXT_MENU + "Point Cloud/Check intersection", false, 2)]
        private static async void CheckPclIntersection()
        {
            if (!await InteractEditorUtility.ValidateLicense())
            {
                return;
            }

            Undo.SetCurrentGroupName("Check PCL Intersection");
            // Add Raycast and collision rules
            OctopclRaycastScene[] scene = Object.FindObjectsByType<OctopclRaycastScene>(FindObjectsSortMode.None);
            // Only the first raycast scene found gets the collision scene; with none, the command
            // does nothing.
            if (scene.Length > 0)
            {
                // Add a collision scene component if it doesn't exist
                if (scene[0].gameObject.GetComponent<OctopclCollisionScene>() == null)
                {
                    Undo.AddComponent<OctopclCollisionScene>(scene[0].gameObject);
                }
            }
            else
            {
                return;
            }

            // Every MeshFilter under each selected object is covered, including nested children.
            foreach (GameObject obj in Selection.gameObjects)
            {
                foreach (MeshFilter mf in obj.GetComponentsInChildren<MeshFilter>())
                {
                    // Add mesh collider if not present
                    if (mf.gameObject.GetComponent<OctopclMeshCollider>() == null)
                    {
                        // Create the mesh collider
                        MeshColliderRenderer display = Undo.AddComponent<MeshColliderRenderer>(mf.gameObject);
                        display.m_meshCollider = Undo.AddComponent<OctopclMeshCollider>(mf.gameObject);
                    }
                }
            }
        }
#endif
    }
}
