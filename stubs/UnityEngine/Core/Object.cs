// Stand-in for the Unity engine: UnityEngine.Object (instance ids, Unity null semantics, Destroy, Instantiate, Find*).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Host;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    [Serializable]
    public class Object
    {
        static int s_NextInstanceID;
        static readonly Dictionary<int, Object> s_Live = new Dictionary<int, Object>();
        internal static readonly object s_Lock = new object();

        int m_InstanceID;
        internal bool m_Destroyed;
        string m_Name;
        HideFlags m_HideFlags;

        public Object()
        {
            Register();
        }

        internal void Register()
        {
            lock (s_Lock)
            {
                m_InstanceID = ++s_NextInstanceID;
                s_Live[m_InstanceID] = this;
            }
            m_Destroyed = false;
        }

        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            lock (s_Lock) s_Live.Remove(m_InstanceID);
        }

        internal static List<Object> LiveObjects()
        {
            lock (s_Lock) return s_Live.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();
        }

        public virtual string name
        {
            get => m_Name ?? string.Empty;
            set => m_Name = value;
        }

        public HideFlags hideFlags { get => m_HideFlags; set => m_HideFlags = value; }

        public int GetInstanceID() => m_InstanceID;
        public EntityId GetEntityId() => new EntityId(m_InstanceID);

        internal bool IsAlive => !m_Destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn && yn) return true;
            if (xn || yn) return false;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_Destroyed;
        }
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            // When the application is not playing, this stub destroys the object at once through
            // DestroyImmediate. Unity instead logs an edit-mode error telling the caller to use
            // DestroyImmediate, and leaves the object alive.
            if (Application.isPlaying) PlayLoop.ScheduleDestroy(obj, t);
            else DestroyImmediate(obj);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// In this stub, allowDestroyingAssets is ignored and never passed on to DestroyNow, so
        /// assets are destroyed like any other object. Unity refuses to destroy an asset unless
        /// this flag is true, and logs an error instead.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() => MarkDestroyed();

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.GetDontDestroyOnLoadScene());
        }

        // ---- instantiation ----
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, false, position, rotation);

        // ---- search ----
        internal static List<Object> FindAll(Type type, bool includeInactive, FindObjectsSortMode sort)
        {
            var result = new List<Object>();
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in SceneManagement.SceneManager.AllSceneObjects(includeInactive)) result.Add(go);
            }
            else if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (GameObject go in SceneManagement.SceneManager.AllSceneObjects(includeInactive))
                    foreach (Component c in go.ComponentList)
                        if (type.IsInstanceOfType(c)) result.Add(c);
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                foreach (Object o in LiveObjects())
                    if (type.IsInstanceOfType(o) && !(o is Component) && !(o is GameObject) && !o.IsAsset && !result.Contains(o)) result.Add(o);
            }
            if (sort == FindObjectsSortMode.InstanceID) result.Sort((a, b) => a.m_InstanceID.CompareTo(b.m_InstanceID));
            return result;
        }

        internal virtual bool IsAsset => false;
        internal virtual Object CloneForInstantiate() => Cloner.CloneAsset(this);

        static T[] Cast<T>(List<Object> list) => list.OfType<T>().ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Cast<T>(FindAll(typeof(T), false, sortMode));
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Cast<T>(FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, sortMode));
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => FindAll(type, false, sortMode).ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
            => FindAll(type, findObjectsInactive == FindObjectsInactive.Include, sortMode).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => (T)FindAll(typeof(T), false, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static Object FindFirstObjectByType(Type type) => FindAll(type, false, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static Object FindFirstObjectByType(Type type, FindObjectsInactive findObjectsInactive)
            => FindAll(type, findObjectsInactive == FindObjectsInactive.Include, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => (T)FindAll(typeof(T), false, FindObjectsSortMode.None).FirstOrDefault();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => (T)FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault();
        public static Object FindAnyObjectByType(Type type) => FindAll(type, false, FindObjectsSortMode.None).FirstOrDefault();
        public static Object FindAnyObjectByType(Type type, FindObjectsInactive findObjectsInactive)
            => FindAll(type, findObjectsInactive == FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
            => (T)FindAll(typeof(T), includeInactive, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindFirstObjectByType(type);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindAll(type, includeInactive, FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.InstanceID);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Cast<T>(FindAll(typeof(T), includeInactive, FindObjectsSortMode.InstanceID));
        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false, FindObjectsSortMode.InstanceID).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => FindAll(type, includeInactive, FindObjectsSortMode.InstanceID).ToArray();
    }

    public struct EntityId : IEquatable<EntityId>
    {
        readonly int m_Id;
        internal EntityId(int id) { m_Id = id; }
        public static implicit operator int(EntityId id) => id.m_Id;
        public static implicit operator EntityId(int id) => new EntityId(id);
        public bool Equals(EntityId other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is EntityId e && Equals(e);
        public override int GetHashCode() => m_Id;
        public override string ToString() => m_Id.ToString();
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }
}
