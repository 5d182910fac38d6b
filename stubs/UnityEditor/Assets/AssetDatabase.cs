// Stand-in for the Unity editor: AssetDatabase (assets as files under the project folder; objects created this run kept by path).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [Flags]
    public enum ImportAssetOptions { Default = 0, ForceUpdate = 1, ForceSynchronousImport = 8, ImportRecursive = 256, DontDownloadFromCacheServer = 8192, ForceUncompressedImport = 16384 }

    public sealed class AssetDatabase
    {
        // path -> objects of the asset (main object first, then sub-assets)
        static readonly Dictionary<string, List<Object>> s_Assets = new Dictionary<string, List<Object>>();
        static readonly Dictionary<Object, string> s_PathOf = new Dictionary<Object, string>();
        static readonly Dictionary<string, string> s_Guids = new Dictionary<string, string>();

        public static event Action<string[]> onImportPackageItemsCompleted;

        // ---- paths ----
        static string Root => EditorReflection.ProjectFolder;

        // "Assets/x" relative to the project folder, with forward slashes.
        internal static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            path = path.Replace('\\', '/');
            if (Path.IsPathRooted(path))
            {
                string full = Path.GetFullPath(path).Replace('\\', '/');
                if (full.StartsWith(Root + "/", StringComparison.Ordinal)) path = full.Substring(Root.Length + 1);
            }
            while (path.Contains("//")) path = path.Replace("//", "/");
            return path.TrimEnd('/');
        }

        internal static string FullPath(string assetPath) => Path.Combine(Root, Normalize(assetPath));

        /// <summary>
        /// The GUID of a path is the MD5 hex of the path text unless a package import recorded one
        /// for it, so it changes when an asset is moved or renamed. Unity instead keeps each
        /// asset's GUID in its .meta file, where it survives moves and renames.
        /// </summary>
        static string GuidOf(string path)
        {
            if (s_Guids.TryGetValue(path, out string g)) return g;
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(path)).Select(b => b.ToString("x2")));
        }

        static bool Exists(string path) => s_Assets.ContainsKey(path) || File.Exists(FullPath(path)) || Directory.Exists(FullPath(path));

        // ---- the objects kept by path ----
        internal static bool Contains(Object obj) => obj != null && s_PathOf.ContainsKey(obj);

        static void Register(Object obj, string path, bool main)
        {
            if (!s_Assets.TryGetValue(path, out List<Object> list)) s_Assets[path] = list = new List<Object>();
            if (main) list.Insert(0, obj); else list.Add(obj);
            s_PathOf[obj] = path;
            Prefabs.MarkAsset(obj);
        }

        static void Forget(string path)
        {
            if (!s_Assets.TryGetValue(path, out List<Object> list)) return;
            foreach (Object o in list) s_PathOf.Remove(o);
            s_Assets.Remove(path);
        }

        static void WriteFile(string path)
        {
            string full = FullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            if (new FileInfo(full).LinkTarget != null) File.Delete(full); // a shipped asset linked into the project is replaced, not written through
            File.WriteAllText(full, AssetText.Write(s_Assets[path]));
        }

        internal static void KeepAsset(Object obj, string path)
        {
            path = Normalize(path);
            Forget(path);
            Register(obj, path, true);
            WriteFile(path);
        }

        public static void CreateAsset(Object asset, string path)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            path = Normalize(path);
            if (!path.StartsWith("Assets/", StringComparison.Ordinal) && !path.StartsWith("Packages/", StringComparison.Ordinal))
            {
                Debug.LogError("Couldn't create asset file at " + path + ": the path must be under the Assets folder");
                return;
            }
            if (Contains(asset))
            {
                Debug.LogError("Couldn't create asset file because the object " + asset.name + " is already an asset at " + s_PathOf[asset]);
                return;
            }
            asset.name = Path.GetFileNameWithoutExtension(path);
            KeepAsset(asset, path);
        }

        public static void AddObjectToAsset(Object objectToAdd, string path)
        {
            path = Normalize(path);
            if (objectToAdd == null || !s_Assets.ContainsKey(path))
            {
                Debug.LogError("AddObjectToAsset: no asset at " + path);
                return;
            }
            if (Contains(objectToAdd)) return;
            Register(objectToAdd, path, false);
            WriteFile(path);
        }

        // The path itself when nothing stands there, else the first free "name N.ext" beside it.
        public static string GenerateUniqueAssetPath(string path)
        {
            path = Normalize(path);
            string stem = path.Substring(0, path.Length - Path.GetExtension(path).Length);
            for (int i = 1; Exists(path); i++) path = stem + " " + i + Path.GetExtension(path);
            return path;
        }

        public static void AddObjectToAsset(Object objectToAdd, Object assetObject) => AddObjectToAsset(objectToAdd, GetAssetPath(assetObject));

        public static string GetAssetPath(Object assetObject) =>
            assetObject != null && s_PathOf.TryGetValue(assetObject, out string p) ? p : "";

        public static string GetAssetPath(int instanceID) => GetAssetPath(EditorUtility.EntityIdToObject(instanceID));

        public static bool TryGetGUIDAndLocalFileIdentifier(Object obj, out string guid, out long localId)
        {
            guid = "";
            localId = 0;
            string path = GetAssetPath(obj);
            if (path.Length == 0) return false;
            guid = GuidOf(path);
            // The local identifier is the object's position in the asset's list plus one: the main
            // object gets 1 and the first sub-asset gets 2. Unity's local file identifiers come
            // from the serialized asset instead.
            localId = s_Assets[path].IndexOf(obj) + 1;
            return true;
        }

        public static string AssetPathToGUID(string path)
        {
            path = Normalize(path);
            return Exists(path) ? GuidOf(path) : "";
        }

        public static string GUIDToAssetPath(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return "";
            foreach (string p in AllPaths()) if (GuidOf(p) == guid) return p;
            return "";
        }

        // ---- loading ----
        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => (T)LoadAssetAtPath(assetPath, typeof(T));

        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            string path = Normalize(assetPath);
            if (path.Length == 0) return null;
            if (!s_Assets.ContainsKey(path)) LoadFile(path);
            return s_Assets.TryGetValue(path, out List<Object> list) ? list.FirstOrDefault(o => o != null && type.IsInstanceOfType(o))
                ?? (typeof(Component).IsAssignableFrom(type) ? list.OfType<GameObject>().FirstOrDefault()?.GetComponent(type) : null) : null;
        }

        public static Object[] LoadAllAssetsAtPath(string assetPath)
        {
            string path = Normalize(assetPath);
            if (!s_Assets.ContainsKey(path)) LoadFile(path);
            return s_Assets.TryGetValue(path, out List<Object> list) ? list.Where(o => o != null).ToArray() : new Object[0];
        }

        public static Type GetMainAssetTypeAtPath(string assetPath)
        {
            string path = Normalize(assetPath);
            if (s_Assets.TryGetValue(path, out List<Object> list) && list.Count > 0) return list[0].GetType();
            return File.Exists(FullPath(path)) ? FileType(path) : null;
        }

        static Type EngineType(string fullName) =>
            typeof(Object).Assembly.GetType(fullName) ?? EditorReflection.AllTypes().FirstOrDefault(t => t.FullName == fullName);

        static readonly string[] s_TextExtensions = { ".txt", ".json", ".xml", ".csv", ".bytes", ".html", ".htm", ".md", ".yaml", ".urdf" };
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".exr", ".bmp", ".tif", ".tiff" };

        static Type TypeForExtension(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (s_TextExtensions.Contains(ext)) return EngineType("UnityEngine.TextAsset");
            if (s_ImageExtensions.Contains(ext)) return typeof(Texture2D);
            switch (ext)
            {
                case ".uxml": return EngineType("UnityEngine.UIElements.VisualTreeAsset");
                case ".uss": return EngineType("UnityEngine.UIElements.StyleSheet");
                case ".prefab": case ".fbx": case ".obj": case ".3ds": return typeof(GameObject);
                case ".inputactions": return typeof(UnityEngine.InputSystem.InputActionAsset);
                case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
                default: return typeof(Object);
            }
        }

        static Type FileType(string path) => AssetText.MainType(FullPath(path)) ?? TypeForExtension(path);

        // Files not created in this run: assets in their text form (AssetText), input actions (.inputactions JSON), text files as TextAsset (when the engine has it), images as Texture2D, sounds as AudioClip, models as their root object, layouts and style sheets by name.
        static void LoadFile(string path)
        {
            if (path.StartsWith("ProjectSettings/", StringComparison.Ordinal))
            {
                Object settings = ProjectSettingsAssets.Load(path);
                if (settings != null) Register(settings, path, true);
                return;
            }
            string full = FullPath(path);
            if (!File.Exists(full)) return;
            if (TypeForExtension(path) == typeof(UnityEngine.InputSystem.InputActionAsset))
            {
                // as the Input System's importer: the actions asset from its JSON, then an InputActionReference per action ("Map/Action")
                var actions = UnityEngine.InputSystem.InputActionAsset.FromJson(File.ReadAllText(full));
                actions.name = Path.GetFileNameWithoutExtension(path);
                Register(actions, path, true);
                foreach (UnityEngine.InputSystem.InputActionMap map in actions.actionMaps)
                    foreach (UnityEngine.InputSystem.InputAction action in map.actions) Register(UnityEngine.InputSystem.InputActionReference.Create(action), path, false);
                return;
            }
            if (File.ReadAllText(full).StartsWith(AssetText.Header, StringComparison.Ordinal))
            {
                List<Object> objects = AssetText.Read(File.ReadAllText(full), path);
                if (objects.Count > 0 && string.IsNullOrEmpty(objects[0].name)) objects[0].name = Path.GetFileNameWithoutExtension(path);
                for (int i = 0; i < objects.Count; i++) Register(objects[i], path, i == 0);
                return;
            }
            Type t = TypeForExtension(path);
            Object obj = null;
            if (t != null && t.FullName == "UnityEngine.TextAsset") obj = (Object)Activator.CreateInstance(t, File.ReadAllText(full));
            else if (t == typeof(Texture2D))
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(full));
                obj = tex;
            }
            else if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) obj = ScriptableObject.CreateInstance(t);
            else if (t == typeof(AudioClip)) obj = new AudioClip(); // a sound: its clip (nothing is heard)
            else if (t == typeof(GameObject) && !path.EndsWith(".prefab", StringComparison.Ordinal)) obj = new GameObject(true, "", null); // a model: its root (nothing is drawn)
            if (obj is UnityEngine.UIElements.VisualTreeAsset layout) layout.uxml = File.ReadAllText(full);
            if (obj == null) return;
            obj.name = Path.GetFileNameWithoutExtension(path);
            Register(obj, path, true);
        }

        // ---- searching ----
        static IEnumerable<string> AllPaths()
        {
            var paths = new HashSet<string>(s_Assets.Keys);
            foreach (string top in new[] { "Assets", "Packages" })
            {
                string dir = Path.Combine(Root, top);
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.EnumerateFileSystemEntries(dir, "*", SearchOption.AllDirectories))
                    if (!f.EndsWith(".meta", StringComparison.Ordinal)) paths.Add(Normalize(f));
            }
            return paths.OrderBy(p => p, StringComparer.Ordinal);
        }

        public static string[] GetAllAssetPaths() => AllPaths().ToArray();

        public static string[] FindAssets(string filter) => FindAssets(filter, null);

        // "t:Type" (the type or a subclass; several are or'ed) and words of the name, in the given folders.
        public static string[] FindAssets(string filter, string[] searchInFolders)
        {
            string[] words = (filter ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] typeNames = words.Where(w => w.StartsWith("t:", StringComparison.OrdinalIgnoreCase)).Select(w => w.Substring(2)).ToArray();
            string[] names = words.Where(w => !w.Contains(":")).ToArray();
            string[] folders = searchInFolders?.Select(Normalize).ToArray();
            var result = new List<string>();
            foreach (string path in AllPaths())
            {
                if (folders != null && !folders.Any(f => path.StartsWith(f + "/", StringComparison.Ordinal))) continue;
                string fileName = Path.GetFileNameWithoutExtension(path);
                if (!names.All(n => fileName.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                if (typeNames.Length > 0)
                {
                    IEnumerable<Type> types = s_Assets.TryGetValue(path, out List<Object> list)
                        ? list.Where(o => o != null).Select(o => o.GetType())
                        : Directory.Exists(FullPath(path)) ? Enumerable.Empty<Type>() : new[] { FileType(path) };
                    if (!types.Any(t => typeNames.Any(n => IsOrDerives(t, n)))) continue;
                }
                result.Add(GuidOf(path));
            }
            return result.ToArray();
        }

        static bool IsOrDerives(Type t, string name)
        {
            for (; t != null; t = t.BaseType) if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // ---- folders and files ----
        public static bool IsValidFolder(string path)
        {
            path = Normalize(path);
            return (path == "Assets" || path.StartsWith("Assets/", StringComparison.Ordinal) || path.StartsWith("Packages/", StringComparison.Ordinal))
                && Directory.Exists(FullPath(path));
        }

        public static string CreateFolder(string parentFolder, string newFolderName)
        {
            string parent = Normalize(parentFolder);
            if (!IsValidFolder(parent))
            {
                Debug.LogError("Parent directory must exist before creating a folder: " + parentFolder);
                return "";
            }
            string path = parent + "/" + newFolderName;
            for (int i = 1; Directory.Exists(FullPath(path)); i++) path = parent + "/" + newFolderName + " " + i;
            Directory.CreateDirectory(FullPath(path));
            return GuidOf(path);
        }

        public static bool DeleteAsset(string path)
        {
            path = Normalize(path);
            string full = FullPath(path);
            bool found = s_Assets.ContainsKey(path) || File.Exists(full) || Directory.Exists(full);
            foreach (string p in s_Assets.Keys.Where(k => k == path || k.StartsWith(path + "/", StringComparison.Ordinal)).ToList())
            {
                foreach (Object o in s_Assets[p].ToList()) if (o != null) Object.DestroyImmediate(o, true);
                Forget(p);
            }
            if (File.Exists(full)) File.Delete(full);
            else if (Directory.Exists(full)) Directory.Delete(full, true);
            if (File.Exists(full + ".meta")) File.Delete(full + ".meta");
            return found;
        }

        public static void SaveAssets()
        {
            foreach (string p in s_Assets.Keys.ToList()) if (s_Assets[p].Any(EditorUtility.IsDirty)) SaveAsset(p);
        }

        public static void SaveAssetIfDirty(Object obj)
        {
            string p = GetAssetPath(obj);
            if (p.Length > 0 && s_Assets[p].Any(EditorUtility.IsDirty)) SaveAsset(p);
        }

        static void SaveAsset(string path)
        {
            if (!path.StartsWith("ProjectSettings/", StringComparison.Ordinal)) WriteFile(path);
            foreach (Object o in s_Assets[path]) EditorUtility.ClearDirty(o);
        }

        /// <summary>
        /// These four do nothing, unlike Unity, where Refresh and ImportAsset re-import changed
        /// files and Start/StopAssetEditing batch imports. A file changed on disk is only read when
        /// its path is not yet held in memory.
        /// </summary>
        public static void Refresh() { }
        public static void ImportAsset(string path, ImportAssetOptions options) { }
        public static void StartAssetEditing() { }
        public static void StopAssetEditing() { }

        // Opens the asset in its editor: here, selects it.
        public static bool OpenAsset(Object target)
        {
            if (target == null) return false;
            Selection.activeObject = target;
            return true;
        }

        // A .unitypackage is a gzipped tar of <guid>/pathname + <guid>/asset entries: the assets are written to their paths.
        public static void ImportPackage(string packagePath, bool interactive)
        {
            // The interactive argument is ignored and no dialog is shown, unlike Unity, which
            // opens its import window when it is true. Each entry's asset.meta is read but never
            // written out. The entry's folder name is kept as the asset's GUID instead.
            if (!File.Exists(packagePath))
            {
                Debug.LogError("Failed to import package with error: Couldn't decompress package " + packagePath);
                return;
            }
            var byGuid = new Dictionary<string, Dictionary<string, byte[]>>();
            using (FileStream fs = File.OpenRead(packagePath))
            using (var gz = new GZipStream(fs, CompressionMode.Decompress))
            using (var tar = new System.Formats.Tar.TarReader(gz))
            {
                System.Formats.Tar.TarEntry entry;
                while ((entry = tar.GetNextEntry()) != null)
                {
                    if (entry.DataStream == null) continue;
                    string[] parts = entry.Name.Replace('\\', '/').TrimStart('.', '/').Split('/');
                    if (parts.Length != 2) continue;
                    var ms = new MemoryStream();
                    entry.DataStream.CopyTo(ms);
                    if (!byGuid.TryGetValue(parts[0], out Dictionary<string, byte[]> files)) byGuid[parts[0]] = files = new Dictionary<string, byte[]>();
                    files[parts[1]] = ms.ToArray();
                }
            }
            var imported = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, byte[]>> item in byGuid)
            {
                if (!item.Value.TryGetValue("pathname", out byte[] pathBytes)) continue;
                string path = Normalize(Encoding.UTF8.GetString(pathBytes).Split('\n')[0].Trim());
                string full = FullPath(path);
                if (item.Value.TryGetValue("asset", out byte[] data))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(full));
                    File.WriteAllBytes(full, data);
                }
                else Directory.CreateDirectory(full);
                Forget(path);
                s_Guids[path] = item.Key;
                imported.Add(path);
            }
            onImportPackageItemsCompleted?.Invoke(imported.ToArray());
        }

        internal static void Reset()
        {
            s_Assets.Clear();
            s_PathOf.Clear();
            s_Guids.Clear();
        }
    }
}
