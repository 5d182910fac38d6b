// Stand-in for the Unity editor: PrefabUtility (prefab assets as object trees outside the scenes; instances keep a link to their asset).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum PrefabUnpackMode { OutermostRoot = 0, Completely = 1 }
    public enum InteractionMode { AutomatedAction = 0, UserAction = 1 }
    public enum ReplacePrefabOptions { Default = 0, ConnectToPrefab = 1, ReplaceNameBased = 2 }

    // Object trees kept outside the scenes (prefab assets, saved scenes) and the links of prefab instances.
    internal static class Prefabs
    {
        static readonly Dictionary<GameObject, GameObject> s_InstanceRoots = new Dictionary<GameObject, GameObject>();
        static readonly Dictionary<Object, Object> s_Source = new Dictionary<Object, Object>();

        // A copy of a tree that belongs to no scene.
        internal static GameObject DetachedCopy(GameObject original, string name)
        {
            GameObject copy = Object.Instantiate(original);
            copy.name = name;
            Detach(copy);
            return copy;
        }

        internal static void Detach(GameObject go)
        {
            if (go.transform.parent != null) go.transform.SetParent(null, true);
            go.m_Scene?.roots.Remove(go);
            go.m_Scene = null;
        }

        internal static void MarkAsset(Object obj)
        {
            if (obj is GameObject go && go.transform.parent == null && go.m_Scene != null) Detach(go);
        }

        // Pairs each object of an instance with the same object of its source (trees of the same shape).
        internal static void Link(GameObject instance, GameObject source)
        {
            s_InstanceRoots[instance] = source;
            Transform[] a = instance.GetComponentsInChildren<Transform>(true), b = source.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                s_Source[a[i].gameObject] = b[i].gameObject;
                Component[] ca = a[i].GetComponents<Component>(), cb = b[i].GetComponents<Component>();
                for (int j = 0; j < Math.Min(ca.Length, cb.Length); j++) s_Source[ca[j]] = cb[j];
            }
        }

        // Unpacking: the root (and, unless completely, not the nested instances) stop being linked.
        internal static void Unlink(GameObject root, bool completely)
        {
            s_InstanceRoots.Remove(root);
            UnlinkTree(root.transform, completely);
        }

        static void UnlinkTree(Transform t, bool completely)
        {
            s_Source.Remove(t.gameObject);
            foreach (Component c in t.GetComponents<Component>()) s_Source.Remove(c);
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (!completely && s_InstanceRoots.ContainsKey(child.gameObject)) continue;
                s_InstanceRoots.Remove(child.gameObject);
                UnlinkTree(child, completely);
            }
        }

        internal static GameObject GameObjectOf(Object o) => o as GameObject ?? (o as Component)?.gameObject;

        internal static bool IsInstanceRoot(GameObject go) => go != null && s_InstanceRoots.ContainsKey(go) && s_InstanceRoots[go] != null;
        internal static GameObject SourceRoot(GameObject root) => s_InstanceRoots.TryGetValue(root, out GameObject s) ? s : null;
        internal static Object Source(Object o) => o != null && s_Source.TryGetValue(o, out Object s) && s != null ? s : null;

        internal static void Reset()
        {
            s_InstanceRoots.Clear();
            s_Source.Clear();
        }
    }

    public sealed class PrefabUtility
    {
        // Saves a copy of the tree as a prefab asset (outside the scenes); the given object stays as it is. Saved over an existing
        // prefab, the objects added to that asset (meshes, materials) stay in it.
        public static GameObject SaveAsPrefabAsset(GameObject instanceRoot, string assetPath)
        {
            if (instanceRoot == null) throw new ArgumentNullException(nameof(instanceRoot));
            assetPath = AssetDatabase.Normalize(assetPath);
            if (!assetPath.EndsWith(".prefab", StringComparison.Ordinal))
            {
                Debug.LogError("Prefab save failed: the path must use the '.prefab' extension: " + assetPath);
                return null;
            }
            Object[] added = AssetDatabase.LoadAllAssetsAtPath(assetPath).Where(o => !(o is GameObject) && !(o is Component)).ToArray();
            GameObject asset = Prefabs.DetachedCopy(instanceRoot, System.IO.Path.GetFileNameWithoutExtension(assetPath));
            AssetDatabase.KeepAsset(asset, assetPath);
            foreach (Object o in added) AssetDatabase.AddObjectToAsset(o, assetPath);
            return asset;
        }

        public static GameObject CreatePrefab(string path, GameObject go, ReplacePrefabOptions options)
        {
            GameObject asset = SaveAsPrefabAsset(go, path);
            if (asset != null && options == ReplacePrefabOptions.ConnectToPrefab) Prefabs.Link(go, asset);
            return asset;
        }

        // An empty prefab asset at path, which ReplacePrefab later fills.
        public static Object CreateEmptyPrefab(string path)
        {
            var asset = new GameObject(System.IO.Path.GetFileNameWithoutExtension(path));
            AssetDatabase.CreateAsset(asset, path);
            return asset;
        }

        // The prefab's content becomes a copy of go; the objects added to the asset (meshes, materials) stay in it.
        public static GameObject ReplacePrefab(GameObject go, Object targetPrefab, ReplacePrefabOptions options)
        {
            string path = AssetDatabase.GetAssetPath(targetPrefab);
            Object[] added = AssetDatabase.LoadAllAssetsAtPath(path).Where(o => !(o is GameObject) && !(o is Component)).ToArray();
            GameObject asset = CreatePrefab(path, go, options);
            foreach (Object o in added) AssetDatabase.AddObjectToAsset(o, path);
            return asset;
        }

        public static Object InstantiatePrefab(Object assetComponentOrGameObject) => InstantiatePrefab(assetComponentOrGameObject, null);

        // A copy of the prefab in the active scene (or under parent), named as the prefab and linked to it.
        public static Object InstantiatePrefab(Object assetComponentOrGameObject, Transform parent)
        {
            GameObject source = Prefabs.GameObjectOf(assetComponentOrGameObject);
            if (source == null)
            {
                Debug.LogError("InstantiatePrefab: the object is null or not a prefab");
                return null;
            }
            GameObject instance = parent != null ? Object.Instantiate(source, parent, false) : Object.Instantiate(source);
            instance.name = source.name;
            Prefabs.Link(instance, source);
            if (assetComponentOrGameObject is Component c) return instance.GetComponent(c.GetType());
            return instance;
        }

        public static GameObject GetOutermostPrefabInstanceRoot(Object componentOrGameObject)
        {
            GameObject found = null;
            for (Transform t = Prefabs.GameObjectOf(componentOrGameObject)?.transform; t != null; t = t.parent)
                if (Prefabs.IsInstanceRoot(t.gameObject)) found = t.gameObject;
            return found;
        }

        static GameObject NearestInstanceRoot(Object componentOrGameObject)
        {
            for (Transform t = Prefabs.GameObjectOf(componentOrGameObject)?.transform; t != null; t = t.parent)
                if (Prefabs.IsInstanceRoot(t.gameObject)) return t.gameObject;
            return null;
        }

        public static bool IsPartOfPrefabInstance(Object componentOrGameObject) => Prefabs.Source(componentOrGameObject) != null;

        public static bool IsPartOfAnyPrefab(Object componentOrGameObject)
        {
            if (IsPartOfPrefabInstance(componentOrGameObject)) return true;
            Transform t = Prefabs.GameObjectOf(componentOrGameObject)?.transform;
            return t != null && AssetDatabase.Contains(t.root.gameObject);
        }

        public static T GetCorrespondingObjectFromSource<T>(T componentOrGameObject) where T : Object => Prefabs.Source(componentOrGameObject) as T;

        public static string GetPrefabAssetPathOfNearestInstanceRoot(Object instance)
        {
            GameObject root = NearestInstanceRoot(instance);
            return root != null ? AssetDatabase.GetAssetPath(Prefabs.SourceRoot(root)) : "";
        }

        public static void UnpackPrefabInstance(GameObject instanceRoot, PrefabUnpackMode unpackMode, InteractionMode action)
        {
            if (instanceRoot == null || !Prefabs.IsInstanceRoot(instanceRoot))
                throw new ArgumentException("UnpackPrefabInstance must be called with a Prefab instance root.");
            if (action == InteractionMode.UserAction) Undo.RecordObject(instanceRoot, "Unpack Prefab");
            Prefabs.Unlink(instanceRoot, unpackMode == PrefabUnpackMode.Completely);
        }

        // Overrides of instances are not tracked: an instance is its own data.
        public static void RecordPrefabInstancePropertyModifications(Object targetObject) { }
    }
}
