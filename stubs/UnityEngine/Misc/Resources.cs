// Stand-in for the Unity engine: Resources (files under Assets/**/Resources/ and Packages/**/Resources/: images and text; other assets, such as prefabs, from the editor's asset database, as in the editor).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;
        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
        internal override bool IsAsset => true;
    }

    public static class Resources
    {
        static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg" };
        static readonly string[] s_TextExt = { ".txt", ".json", ".xml", ".bytes", ".csv", ".yaml", ".html", ".md" };
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        // The Resources folders of the project's assets and of its installed packages.
        static IEnumerable<string> ResourceFolders()
        {
            foreach (string top in new[] { Application.dataPath, Path.Combine(Application.dataPath, "..", "Packages") })
                if (Directory.Exists(top))
                    foreach (string dir in Directory.EnumerateDirectories(top, "Resources", SearchOption.AllDirectories))
                        yield return dir;
        }

        static IEnumerable<string> Candidates(string path)
        {
            foreach (string dir in ResourceFolders())
            {
                string full = Path.Combine(dir, path.Replace('/', Path.DirectorySeparatorChar));
                string folder = Path.GetDirectoryName(full);
                if (!Directory.Exists(folder)) continue;
                string stem = Path.GetFileName(full);
                foreach (string f in Directory.EnumerateFiles(folder, stem + ".*"))
                    if (!f.EndsWith(".meta")) yield return f;
            }
        }

        static readonly System.Reflection.MethodInfo s_EditorLoad =
            Type.GetType("UnityEditor.AssetDatabase, UnityEditor")?.GetMethod("LoadAssetAtPath", new[] { typeof(string), typeof(Type) });

        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object o = null;
            if (s_ImageExt.Contains(ext) && (type == null || type.IsAssignableFrom(typeof(Texture2D))))
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file)); // a blank placeholder image stays a blank texture, as the editor's asset database gives it
                o = tex;
            }
            else if (s_TextExt.Contains(ext) && (type == null || type.IsAssignableFrom(typeof(TextAsset))))
                o = new TextAsset(File.ReadAllBytes(file));
            else if (ext == ".shader" && (type == null || type.IsAssignableFrom(typeof(Shader))))
                o = Shader.Find(Path.GetFileNameWithoutExtension(file));
            else if (s_EditorLoad != null)
                o = s_EditorLoad.Invoke(null, new object[] { Path.GetRelativePath(Path.Combine(Application.dataPath, ".."), file).Replace('\\', '/'), type ?? typeof(Object) }) as Object;
            if (o != null) o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = path + "|" + systemTypeInstance?.FullName;
            lock (s_Loaded)
            {
                if (s_Loaded.TryGetValue(key, out Object cached) && cached != null) return cached;
                foreach (string f in Candidates(path))
                {
                    Object o = LoadFile(f, systemTypeInstance == typeof(Object) ? null : systemTypeInstance);
                    if (o != null && (systemTypeInstance == null || systemTypeInstance.IsInstanceOfType(o)))
                    {
                        s_Loaded[key] = o;
                        return o;
                    }
                }
            }
            return null;
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).OfType<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            foreach (string dir in ResourceFolders())
            {
                string folder = Path.Combine(dir, path ?? string.Empty);
                if (!Directory.Exists(folder)) continue;
                foreach (string f in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                {
                    if (f.EndsWith(".meta")) continue;
                    Object o = LoadFile(f, systemTypeInstance == typeof(Object) ? null : systemTypeInstance);
                    if (o != null && systemTypeInstance.IsInstanceOfType(o)) list.Add(o);
                }
            }
            return list.ToArray();
        }

        /// Every live object of the type, including assets and inactive objects.
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.LiveObjects().Where(o => !o.m_Destroyed && type.IsInstanceOfType(o)).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.LiveObjects().Where(o => !o.m_Destroyed).OfType<T>().ToArray();
        /// <summary>
        /// Unloads nothing in this stub: the returned operation is already complete and the load
        /// cache keeps every object it holds, whereas Unity frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
