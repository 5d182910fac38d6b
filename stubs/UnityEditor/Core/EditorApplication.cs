// Stand-in for the Unity editor: EditorApplication (play mode and its events, update/delayCall, menu items run by path).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum PlayModeStateChange { EnteredEditMode = 0, ExitingEditMode = 1, EnteredPlayMode = 2, ExitingPlayMode = 3 }
    public enum PauseState { Paused = 0, Unpaused = 1 }

    public sealed class EditorApplication
    {
        public delegate void CallbackFunction();
        public delegate void HierarchyWindowItemCallback(int instanceID, Rect selectionRect);

        public static CallbackFunction update;
        public static CallbackFunction delayCall;
        public static HierarchyWindowItemCallback hierarchyWindowItemOnGUI;
        public static event Action hierarchyChanged;
        public static event Action<PlayModeStateChange> playModeStateChanged;
        public static event Action<PauseState> pauseStateChanged;
        public static event Action quitting;
        public static event Action<GenericMenu, SerializedProperty> contextualPropertyMenu;

        static bool s_WillChange;

        public static bool isPlaying
        {
            get => Application.isPlaying;
            set { if (value) EnterPlaymode(); else ExitPlaymode(); }
        }

        static bool s_Paused;

        // The toolbar's Pause: while paused the player runs no frame (the editor still updates).
        public static bool isPaused
        {
            get => s_Paused;
            set
            {
                if (s_Paused == value) return;
                s_Paused = value;
                Raise(pauseStateChanged, value ? PauseState.Paused : PauseState.Unpaused);
            }
        }

        // The toolbar's Step: pauses, and runs the player one frame.
        public static void Step()
        {
            if (!Application.isPlaying) return;
            isPaused = true;
            PlayLoop.Frame();
        }
        public static bool isPlayingOrWillChangePlaymode => Application.isPlaying || s_WillChange;

        // Play mode through the engine's loop, with the editor's state events around it.
        public static void EnterPlaymode()
        {
            if (Application.isPlaying) return;
            s_WillChange = true;
            Raise(playModeStateChanged, PlayModeStateChange.ExitingEditMode);
            PlayLoop.EnterPlayMode();
            s_WillChange = false;
            Raise(playModeStateChanged, PlayModeStateChange.EnteredPlayMode);
        }

        public static void ExitPlaymode()
        {
            if (!Application.isPlaying) return;
            Raise(playModeStateChanged, PlayModeStateChange.ExitingPlayMode);
            Object[] selected = Selection.objects;
            PlayLoop.ExitPlayMode();
            Selection.objects = selected.Select(o => PlayLoop.Restored(o) ?? o).Where(o => o != null).ToArray();
            isPaused = false;
            Raise(playModeStateChanged, PlayModeStateChange.EnteredEditMode);
        }

        static void Raise<T>(Action<T> handlers, T state) => Raise(handlers, handler => handler(state));

        // Each handler's exception is logged, as the editor does, and the others still run.
        internal static void Raise<D>(D handlers, Action<D> call) where D : Delegate
        {
            foreach (D handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { call(handler); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void LockReloadAssemblies() { }
        public static void UnlockReloadAssemblies() { }
        public static void RepaintHierarchyWindow() { }

        static bool s_HierarchyChanged;

        // One editor tick: the delayed calls (once), the change events, then update and the open windows' Update.
        internal static void Tick()
        {
            CallbackFunction calls = delayCall;
            delayCall = null;
            Raise(calls, call => call());
            ObjectChangeEvents.Publish();
            UIElements.BindingExtensions.RefreshAll();
            if (s_HierarchyChanged)
            {
                s_HierarchyChanged = false;
                Raise(hierarchyChanged, handler => handler());
                EditorWindow.NotifyAll("OnHierarchyChange");
                // something in the scene changed: its [ExecuteInEditMode] behaviours update (Start before the first Update)
                foreach (MonoBehaviour mb in isPlaying ? new List<MonoBehaviour>() : PlayLoop.AllBehaviours(false))
                    if (Lifecycle.RunsInEditMode(mb.GetType()) && mb.m_Awoken && mb.isActiveAndEnabled)
                    {
                        if (!mb.m_Started && (mb.m_Started = true)) Lifecycle.Call(mb, "Start");
                        if (!mb.m_Destroyed) Lifecycle.Call(mb, "Update");
                    }
            }
            Raise(update, handler => handler());
            EditorWindow.NotifyAll("Update");
        }

        internal static void MarkHierarchyChanged() => s_HierarchyChanged = true;
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void RaisePropertyMenu(GenericMenu menu, SerializedProperty property) => contextualPropertyMenu?.Invoke(menu, property);
        internal static void ClearDelayCalls() { delayCall = null; s_HierarchyChanged = false; } // between test cases: no delayed call or hierarchy change is left over

        // ---- menu items ----
        internal static List<(MethodInfo method, MenuItem attribute)> MenuItems() =>
            EditorReflection.StaticMethodsWith<MenuItem>().OrderBy(m => m.attribute.priority).ToList();

        static readonly Dictionary<string, PrimitiveType?> s_BuiltIn = new Dictionary<string, PrimitiveType?>
        {
            { "GameObject/Create Empty", null },
            { "GameObject/3D Object/Cube", PrimitiveType.Cube },
            { "GameObject/3D Object/Sphere", PrimitiveType.Sphere },
            { "GameObject/3D Object/Capsule", PrimitiveType.Capsule },
            { "GameObject/3D Object/Cylinder", PrimitiveType.Cylinder },
            { "GameObject/3D Object/Plane", PrimitiveType.Plane },
            { "GameObject/3D Object/Quad", PrimitiveType.Quad },
        };

        internal static IEnumerable<string> BuiltInPaths => s_BuiltIn.Keys;

        // The engine's own components, at their Component menu paths.
        static readonly Dictionary<string, Type> s_BuiltInComponents = new Dictionary<string, Type>
        {
            { "Physics/Rigidbody", typeof(Rigidbody) },
            { "Physics/Box Collider", typeof(BoxCollider) },
            { "Physics/Sphere Collider", typeof(SphereCollider) },
            { "Physics/Capsule Collider", typeof(CapsuleCollider) },
            { "Physics/Mesh Collider", typeof(MeshCollider) },
            { "Physics/Character Controller", typeof(CharacterController) },
            { "Mesh/Mesh Filter", typeof(MeshFilter) },
            { "Mesh/Mesh Renderer", typeof(MeshRenderer) },
            { "Rendering/Camera", typeof(Camera) },
            { "Rendering/Light", typeof(Light) },
            { "Audio/Audio Source", typeof(AudioSource) },
            { "Effects/Line Renderer", typeof(LineRenderer) },
        };

        // A menu path without its shortcut suffix (" #g", " %&x", " _g"...): ExecuteMenuItem takes the path without it.
        internal static string WithoutShortcut(string path)
        {
            int space = path.LastIndexOf(' ');
            if (space < 0 || space + 1 >= path.Length || "%#&^_".IndexOf(path[space + 1]) < 0) return path;
            string key = path.Substring(space + 1).TrimStart('%', '#', '&', '^', '_');
            return key.Length > 0 && key.IndexOf('/') < 0 ? path.Substring(0, space) : path;
        }

        // Runs the [MenuItem] with this path (its validate function first) or one of the built-in GameObject items.
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            List<(MethodInfo method, MenuItem attribute)> items = MenuItems().Where(m => m.attribute.menuItem == menuItemPath || WithoutShortcut(m.attribute.menuItem) == menuItemPath).ToList();
            var run = items.FirstOrDefault(m => !m.attribute.validate);
            if (run.method == null)
            {
                if (s_BuiltIn.TryGetValue(menuItemPath, out PrimitiveType? primitive))
                {
                    GameObject go = primitive.HasValue ? GameObject.CreatePrimitive(primitive.Value) : new GameObject("GameObject");
                    Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
                    Selection.activeGameObject = go;
                    ObjectChangeEvents.Created(go);
                    MarkHierarchyChanged();
                    return true;
                }
                // Component/<AddComponentMenu path>: adds that component to the selected objects, as the editor's Component menu does
                // (a class's own path: a subclass without one stands under Scripts)
                Type added = menuItemPath.StartsWith("Component/", StringComparison.Ordinal) ? EditorReflection.AllTypes().FirstOrDefault(t =>
                    typeof(Component).IsAssignableFrom(t) && (t.GetCustomAttribute<AddComponentMenu>(false)?.componentMenu ?? ScriptsPath(t)) == menuItemPath.Substring("Component/".Length)) : null;
                if (added == null && menuItemPath.StartsWith("Component/", StringComparison.Ordinal)) s_BuiltInComponents.TryGetValue(menuItemPath.Substring("Component/".Length), out added);
                if (added != null && Selection.gameObjects.Length > 0)
                {
                    foreach (GameObject go in Selection.gameObjects)
                        Undo.AddComponent(go, added);
                    return true;
                }
                // Assets/Create/<menuName>: a new asset of that [CreateAssetMenu] type, as the Project window's Create menu makes it
                Type asset = menuItemPath.StartsWith("Assets/Create/", StringComparison.Ordinal) ? EditorReflection.AllTypes().FirstOrDefault(t =>
                    typeof(ScriptableObject).IsAssignableFrom(t) && t.GetCustomAttribute<CreateAssetMenuAttribute>()?.menuName == menuItemPath.Substring("Assets/Create/".Length)) : null;
                if (asset != null)
                {
                    CreateAssetOf(asset);
                    return true;
                }
                Console.WriteLine("ExecuteMenuItem failed because there is no menu named '" + menuItemPath + "'");
                return false;
            }
            // "GameObject/..." with objects selected runs as the Hierarchy's context menu runs it: once per selected object, with
            // that object as the command's context (from the main menu, with nothing selected, the context is null)
            bool perObject = menuItemPath.StartsWith("GameObject/", StringComparison.Ordinal) && run.method.GetParameters().Length == 1 && Selection.gameObjects.Length > 0;
            var validate = items.FirstOrDefault(m => m.attribute.validate);
            bool ran = false;
            foreach (Object context in perObject ? Selection.gameObjects : new[] { ContextFor(menuItemPath) })
            {
                MenuCommand command = new MenuCommand(context);
                if (validate.method != null)
                {
                    object ok = validate.method.Invoke(null, validate.method.GetParameters().Length == 1 ? new object[] { command } : null);
                    if (ok is bool b && !b)
                    {
                        Console.WriteLine("Menu item '" + menuItemPath + "' is disabled (its validate function returned false)");
                        continue;
                    }
                }
                EditorReflection.Invoke(run.method, null, run.method.GetParameters().Length == 1 ? new object[] { command } : null);
                ran = true;
            }
            return ran;
        }

        // The new asset goes in the selected folder (or the selected asset's folder, else Assets) under the attribute's file name
        // ("New <Type>" without one), made unique as the Project window does, and is selected.
        static void CreateAssetOf(Type type)
        {
            string name = type.GetCustomAttribute<CreateAssetMenuAttribute>().fileName;
            ScriptableObject created = ScriptableObject.CreateInstance(type);
            AssetDatabase.CreateAsset(created, NewAssetPath(string.IsNullOrEmpty(name) ? "New " + type.Name : name));
            Selection.activeObject = created;
        }

        internal static string NewAssetPath(string name, string extension = ".asset")
        {
            string selected = AssetDatabase.GetAssetPath(Selection.activeObject), folder = "Assets";
            if (selected.Length > 0) folder = AssetDatabase.IsValidFolder(selected) ? selected : System.IO.Path.GetDirectoryName(selected).Replace('\\', '/');
            string path = folder + "/" + name + extension;
            for (int i = 1; AssetDatabase.LoadAssetAtPath(path, typeof(Object)) != null; i++) path = folder + "/" + name + " " + i + extension;
            return path;
        }

        // A script without an AddComponentMenu path stands under Component/Scripts/<namespace>/<class>.
        static string ScriptsPath(Type t) => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType
            ? "Scripts/" + (string.IsNullOrEmpty(t.Namespace) ? "" : t.Namespace + "/") + t.Name : null;

        // "CONTEXT/Type/Item" runs on the selected object's component of that type.
        static Object ContextFor(string path)
        {
            if (!path.StartsWith("CONTEXT/", StringComparison.Ordinal)) return null;
            string typeName = path.Split('/')[1];
            GameObject go = Selection.activeGameObject;
            if (go != null)
                foreach (Component c in go.GetComponents<Component>())
                    for (Type t = c.GetType(); t != null; t = t.BaseType)
                        if (t.Name == typeName) return c;
            return Selection.activeObject;
        }
    }
}
