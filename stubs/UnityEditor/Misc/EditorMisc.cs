// Stand-in for the Unity editor: small editor services the code calls (scene view, visibility, singletons, type cache, change
// events, importers, files, GUIDs, lighting and serialization settings, assembly reload events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEditor.Overlays;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    // The scene view: a window with its own camera (outside the scenes) and the overlays declared for it.
    public class SceneView : EditorWindow
    {
        /// <summary>
        /// Scene views join a shared list when enabled and leave it when disabled, and each one
        /// lazily makes a hidden camera placed from its pivot, rotation and size. Creations queued
        /// in ObjectChangeEvents go out as one stream per Publish, and importers are cached per
        /// normalized path.
        /// </summary>
        static readonly ArrayList s_SceneViews = new ArrayList();
        GameObject m_CameraObject;
        List<(string id, Overlay overlay)> m_Overlays;

        public static event Action<SceneView> duringSceneGui;
        internal static void Reset() // the handlers of the closed scene views' tools, and the views a reset world destroyed unclosed
        {
            duringSceneGui = null;
            s_SceneViews.Clear();
            lastActiveSceneView = null;
        }
        public static SceneView lastActiveSceneView { get; private set; }
        public static SceneView currentDrawingSceneView { get; private set; }
        public static ArrayList sceneViews => s_SceneViews;

        public bool drawGizmos { get; set; } = true;
        public Vector3 pivot { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity; // the stand-in's view looks along +z (its GUI points cast their rays so)
        public float size { get; set; } = 10f;

        public Camera camera
        {
            get
            {
                if (m_CameraObject == null)
                {
                    m_CameraObject = new GameObject("SceneCamera", typeof(Camera)) { hideFlags = HideFlags.HideAndDontSave };
                    Prefabs.Detach(m_CameraObject);
                    PlaceCamera();
                }
                return m_CameraObject.GetComponent<Camera>();
            }
        }

        void PlaceCamera()
        {
            if (m_CameraObject == null) return;
            m_CameraObject.transform.rotation = rotation;
            m_CameraObject.transform.position = pivot - rotation * Vector3.forward * size * 2f;
        }

        // Shown with the overlays declared for it (those displayed by default have their content built).
        void OnEnable()
        {
            if (!s_SceneViews.Contains(this)) s_SceneViews.Add(this);
            lastActiveSceneView = this;
            TryGetOverlay(null, out _);
        }

        void OnDisable()
        {
            s_SceneViews.Remove(this);
            if (lastActiveSceneView == this) lastActiveSceneView = s_SceneViews.Count > 0 ? (SceneView)s_SceneViews[0] : null;
        }

        void OnDestroy()
        {
            if (m_CameraObject != null) DestroyImmediate(m_CameraObject);
        }

        // One scene GUI pass: the active editor tool, then the tools and handles registered on duringSceneGui, then the view's own
        // picking.
        void OnGUI() => Pass(() =>
        {
            EditorTools.ToolManager.activeTool?.OnToolGUI(this);
            duringSceneGui?.Invoke(this);
            Pick(Event.current);
        });

        bool m_Clicking;

        // A click (down and up without a drag) that no handle or tool took selects the object under the mouse, or nothing.
        void Pick(Event e)
        {
            switch (e.type)
            {
                case EventType.MouseDown:
                    m_Clicking = e.button == 0 && !e.alt && !HandleUtility.mouseTaken;
                    break;
                case EventType.MouseDrag:
                    m_Clicking = false;
                    break;
                case EventType.MouseUp when m_Clicking:
                    m_Clicking = false;
                    Selection.activeGameObject = HandleUtility.PickGameObject(e.mousePosition, true);
                    e.Use();
                    break;
            }
        }

        // Runs a scene GUI pass's work (also an inspector's OnSceneGUI) with this view and its camera current.
        internal void Pass(Action work)
        {
            GUIUtility.BeginPass();
            if (Event.current.type == EventType.Layout) HandleUtility.BeginLayout();
            currentDrawingSceneView = this;
            Camera.current = camera;
            try { work(); }
            finally { currentDrawingSceneView = null; Camera.current = null; }
        }

        public void LookAt(Vector3 point, Quaternion direction, float newSize) => LookAt(point, direction, newSize, false, false);

        /// <summary>
        /// ortho and instant are ignored in this stub, whereas in Unity ortho sets the view's
        /// projection and instant skips the animated move.
        /// </summary>
        public void LookAt(Vector3 point, Quaternion direction, float newSize, bool ortho, bool instant)
        {
            pivot = point;
            rotation = direction;
            size = newSize;
            PlaceCamera();
        }

        // Centres the view on the selected objects.
        public bool FrameSelected()
        {
            Transform[] selected = Selection.transforms;
            if (selected.Length == 0) return false;
            // Only the selected transforms' positions are bounded here, not their renderers'
            // bounds as in Unity, and the size is kept at 1 or more.
            var bounds = new Bounds(selected[0].position, Vector3.zero);
            foreach (Transform t in selected) bounds.Encapsulate(t.position);
            LookAt(bounds.center, rotation, Math.Max(bounds.extents.magnitude, 1f));
            return true;
        }

        public static bool FrameLastActiveSceneView() => lastActiveSceneView != null && lastActiveSceneView.FrameSelected();
        /// <summary>
        /// Does nothing in this stub, whereas Unity repaints every open scene view.
        /// </summary>
        public static void RepaintAll() { }

        public bool TryGetOverlay(string id, out Overlay match)
        {
            if (m_Overlays == null)
            {
                m_Overlays = new List<(string, Overlay)>();
                foreach (Type t in EditorReflection.AllTypes())
                    if (typeof(Overlay).IsAssignableFrom(t) && !t.IsAbstract)
                        foreach (OverlayAttribute a in t.GetCustomAttributes(typeof(OverlayAttribute), false))
                            if (a.editorWindowType != null && a.editorWindowType.IsAssignableFrom(typeof(SceneView)))
                            {
                                var o = (Overlay)Activator.CreateInstance(t, true);
                                o.displayed = a.defaultDisplay;
                                m_Overlays.Add((a.id, o));
                            }
            }
            match = m_Overlays.FirstOrDefault(o => o.id == id).overlay;
            return match != null;
        }

        internal IEnumerable<(string id, Overlay overlay)> Overlays
        {
            get
            {
                TryGetOverlay(null, out _);
                return m_Overlays;
            }
        }
    }

    public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        static T s_Instance;

        // The asset at the [FilePath] path when one was made in this run, else a new instance.
        public static T instance
        {
            get
            {
                if (s_Instance != null) return s_Instance;
                var path = (FilePathAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(FilePathAttribute));
                if (path != null) s_Instance = AssetDatabase.LoadAssetAtPath<T>(path.filepath);
                if (s_Instance == null) s_Instance = CreateInstance<T>();
                return s_Instance;
            }
        }
    }

    // Nothing is hidden or made unpickable in the scene view here.
    public class SceneVisibilityManager : ScriptableSingleton<SceneVisibilityManager>
    {
        public bool IsHidden(GameObject gameObject, bool includeDescendants = false) => false;
        public bool IsPickingDisabled(GameObject gameObject, bool includeDescendants = false) => false;
    }

    public static class TypeCache
    {
        public static IList<Type> GetTypesDerivedFrom<T>() =>
            EditorReflection.AllTypes().Where(t => t != typeof(T) && typeof(T).IsAssignableFrom(t)).ToList();
    }

    public static class GameObjectUtility
    {
        // Parents the child under the parent with a reset local pose and the parent's layer.
        public static void SetParentAndAlign(GameObject child, GameObject parent)
        {
            if (child == null || parent == null) return;
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = Vector3.zero;
            child.transform.localRotation = Quaternion.identity;
            child.transform.localScale = Vector3.one;
            child.layer = parent.layer;
        }
    }

    // ---- change events: creations recorded through Undo are published at the next editor tick ----
    public enum ObjectChangeKind { None = 0, ChangeScene = 1, CreateGameObjectHierarchy = 2, ChangeGameObjectStructureHierarchy = 3, DestroyGameObjectHierarchy = 6 }

    public struct CreateGameObjectHierarchyEventArgs
    {
        public int instanceId { get; }
        public CreateGameObjectHierarchyEventArgs(int instanceId) { this.instanceId = instanceId; }
    }

    public struct ObjectChangeEventStream
    {
        readonly List<(ObjectChangeKind kind, int id)> m_Events;
        internal ObjectChangeEventStream(List<(ObjectChangeKind, int)> events) { m_Events = events; }

        public int length => m_Events?.Count ?? 0;
        public ObjectChangeKind GetEventType(int eventIdx) => m_Events[eventIdx].kind;
        public void GetCreateGameObjectHierarchyEvent(int eventIdx, out CreateGameObjectHierarchyEventArgs data) => data = new CreateGameObjectHierarchyEventArgs(m_Events[eventIdx].id);
    }

    public static class ObjectChangeEvents
    {
        public delegate void ObjectChangeEventsHandler(ref ObjectChangeEventStream stream);

        static readonly List<(ObjectChangeKind, int)> s_Pending = new List<(ObjectChangeKind, int)>();

        public static event ObjectChangeEventsHandler changesPublished;

        /// <summary>
        /// Only creations are queued here, so every published stream holds
        /// CreateGameObjectHierarchy events only, whereas Unity also reports changes, structure
        /// edits and destructions.
        /// </summary>
        internal static void Created(GameObject go)
        {
            if (go != null) s_Pending.Add((ObjectChangeKind.CreateGameObjectHierarchy, go.GetInstanceID()));
        }

        internal static void Publish()
        {
            if (s_Pending.Count == 0) return;
            var stream = new ObjectChangeEventStream(s_Pending.ToList());
            s_Pending.Clear();
            EditorApplication.Raise(changesPublished, handler => handler(ref stream));
        }

        internal static void Reset() => s_Pending.Clear();
    }

    public static class AssemblyReloadEvents
    {
        public delegate void AssemblyReloadCallback();
        /// <summary>
        /// Nothing raises this event in this stub, whereas Unity raises it before scripts are
        /// reloaded.
        /// </summary>
        public static event AssemblyReloadCallback beforeAssemblyReload;
    }

    public enum SerializationMode { Mixed = 0, ForceBinary = 1, ForceText = 2 }

    public sealed class EditorSettings
    {
        public static SerializationMode serializationMode { get; set; } = SerializationMode.ForceText;
    }

    public static class Lightmapping
    {
        public enum GIWorkflowMode { Iterative = 0, OnDemand = 1, Legacy = 2 }

        public static GIWorkflowMode giWorkflowMode { get; set; } = GIWorkflowMode.OnDemand;
        public static bool realtimeGI { get; set; }
        public static bool bakedGI { get; set; } = true;
    }

    // ---- importers: settings of image and model files, kept per path ----
    public enum TextureImporterType { Default = 0, NormalMap = 1, GUI = 2, Sprite = 8, Cursor = 7, Cookie = 4, Lightmap = 6, SingleChannel = 10 }

    public class AssetImporter : Object
    {
        static readonly Dictionary<string, AssetImporter> s_Importers = new Dictionary<string, AssetImporter>();

        public string assetPath { get; private set; }

        public static AssetImporter GetAtPath(string path)
        {
            path = AssetDatabase.Normalize(path);
            if (s_Importers.TryGetValue(path, out AssetImporter imp) && imp != null) return imp;
            if (!File.Exists(AssetDatabase.FullPath(path))) return null;
            string ext = Path.GetExtension(path).ToLowerInvariant();
            // Files with other extensions get a plain AssetImporter here, whereas Unity returns
            // the importer of their own type.
            imp = ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".tga" || ext == ".psd" || ext == ".exr" ? new TextureImporter()
                : ext == ".fbx" || ext == ".obj" || ext == ".glb" || ext == ".gltf" ? new ModelImporter()
                : new AssetImporter();
            imp.assetPath = path;
            imp.name = Path.GetFileName(path);
            s_Importers[path] = imp;
            return imp;
        }

        public void SaveAndReimport() => AssetDatabase.ImportAsset(assetPath, ImportAssetOptions.ForceUpdate);
    }

    public class TextureImporter : AssetImporter
    {
        public TextureImporterType textureType { get; set; }
        public bool mipmapEnabled { get; set; } = true;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class ModelImporter : AssetImporter
    {
        public bool isReadable { get; set; }
    }

    public class AssetPostprocessor
    {
        public string assetPath { get; internal set; }
        public AssetImporter assetImporter => AssetImporter.GetAtPath(assetPath);
    }

    public struct GUID
    {
        readonly Guid m_Value;
        GUID(Guid value) { m_Value = value; }
        public static GUID Generate() => new GUID(Guid.NewGuid());
        public override string ToString() => m_Value.ToString("N");
    }

    public class FileUtil
    {
        // Copies a file or a whole folder; the destination must not exist.
        public static void CopyFileOrDirectory(string source, string dest)
        {
            if (File.Exists(source))
            {
                File.Copy(source, dest);
                return;
            }
            Directory.CreateDirectory(dest);
            foreach (string f in Directory.GetFiles(source)) File.Copy(f, Path.Combine(dest, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(source)) CopyFileOrDirectory(d, Path.Combine(dest, Path.GetFileName(d)));
        }

        public static void ReplaceFile(string src, string dst) => File.Copy(src, dst, true);

        public static void ReplaceDirectory(string src, string dst)
        {
            if (Directory.Exists(dst)) Directory.Delete(dst, true);
            CopyFileOrDirectory(src, dst);
        }

        public static string GetProjectRelativePath(string path)
        {
            string p = AssetDatabase.Normalize(path);
            return Path.IsPathRooted(p) ? "" : p;
        }
    }
}
