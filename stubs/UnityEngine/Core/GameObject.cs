// Stand-in for the Unity engine: UnityEngine.GameObject (components, activation, hierarchy search, primitives).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Host;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        int m_Layer;
        string m_Tag = "Untagged";

        internal GameObject(bool raw, string name, Type transformType)
        {
            this.name = name;
            m_Transform = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(false, name, null)
        {
            SceneManager.GetActiveSceneData().AddRoot(this);
        }
        public GameObject(string name, params Type[] components) : this(false, name, components != null && components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : null)
        {
            SceneManager.GetActiveSceneData().AddRoot(this);
            if (components != null)
                foreach (Type t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal List<Component> ComponentList => m_Components;

        public GameObject gameObject => this;
        public Transform transform => m_Transform;

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool parentActive = m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy;
            m_ActiveSelf = value;
            if (!parentActive) return;
            if (value) Lifecycle.OnBecameActive(this);
            else Lifecycle.OnBecameInactive(this);
        }

        /// <summary>
        /// Any int is stored as the layer. Unity accepts only layers 0 to 31 and reports an error
        /// for other values.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// Any non-empty string is accepted as a tag, and null or empty becomes "Untagged". Unity
        /// reports an error when the tag is not defined in its tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        /// <summary>
        /// A plain string comparison: an undefined tag just gives false. Unity's CompareTag also
        /// logs an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;
        public bool isStatic { get; set; }

        public Scene scene
        {
            get
            {
                Transform root = m_Transform.root;
                SceneData s = root.m_GameObject.m_Scene;
                return s != null ? new Scene(s.handle) : default;
            }
        }

        internal void MoveToScene(SceneData target)
        {
            if (m_Scene == target) return;
            m_Scene?.roots.Remove(this);
            target?.AddRoot(this);
        }

        // ---- components ----
        public Component AddComponent(Type componentType) => AddComponentInternal(componentType, true);
        public T AddComponent<T>() where T : Component => (T)AddComponentInternal(typeof(T), true);

        internal Component AddComponentInternal(Type type, bool runMessages)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (!typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type '" + type.Name + "'");
                return null;
            }
            if (type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("Cannot add component of abstract type '" + type.Name + "'");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) return ReplaceTransform(typeof(RectTransform));
                return type.IsInstanceOfType(m_Transform) ? m_Transform : null;
            }
            if (Attribute.IsDefined(type, typeof(DisallowMultipleComponent), true))
            {
                foreach (Component c in m_Components)
                {
                    Type ct = c.GetType();
                    if (ct == type || (Attribute.IsDefined(ct, typeof(DisallowMultipleComponent), true) && (ct.IsAssignableFrom(type) || type.IsAssignableFrom(ct))))
                    {
                        Debug.LogWarning("The component " + type.Name + " can't be added to '" + name + "' because it already contains the same component.");
                        return null;
                    }
                }
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt == null || rt == type) continue;
                    if (GetComponent(rt) == null)
                    {
                        Type concrete = rt;
                        if (concrete.IsAbstract)
                        {
                            if (concrete == typeof(Collider)) concrete = typeof(BoxCollider);
                            else if (concrete == typeof(Renderer)) concrete = typeof(MeshRenderer);
                            else continue;
                        }
                        AddComponentInternal(concrete, runMessages);
                    }
                }
            }
            var comp = (Component)Activator.CreateInstance(type, true);
            Cloner.InitSerializedFields(comp);
            comp.m_GameObject = this;
            if (comp is MeshCollider mc) mc.sharedMesh = GetComponent<MeshFilter>()?.sharedMesh; // as the engine does: the object's mesh
            m_Components.Add(comp);
            if (runMessages) Lifecycle.OnComponentAdded(comp);
            return comp;
        }

        Component ReplaceTransform(Type type)
        {
            Transform old = m_Transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            t.CopyFrom(old);
            m_Components[m_Components.IndexOf(old)] = t;
            m_Transform = t;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
            foreach (Transform c in t.m_Children) c.m_Parent = t;
            old.MarkDestroyed();
            return t;
        }

        internal void RemoveComponent(Component c) => m_Components.Remove(c);

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }
        public Component[] GetComponents(Type type) => m_Components.Where(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => m_Components.Where(c => c is T).Cast<T>().ToArray();
        public void GetComponents(Type type, List<Component> results)
        {
            results.Clear();
            results.AddRange(m_Components.Where(type.IsInstanceOfType));
        }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(m_Components.OfType<T>());
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                foreach (GameObject g in child.m_GameObject.SelfAndDescendants(includeInactive)) yield return g;
            }
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject g in SelfAndDescendants(includeInactive))
            {
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
            => SelfAndDescendants(includeInactive).SelectMany(g => g.m_Components.Where(type.IsInstanceOfType)).ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.m_Components.OfType<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy) yield return t.m_GameObject;
        }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (GameObject g in SelfAndAncestors(includeInactive))
            {
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component[] GetComponentsInParent(Type type) => GetComponentsInParent(type, false);
        public Component[] GetComponentsInParent(Type type, bool includeInactive)
            => SelfAndAncestors(includeInactive).SelectMany(g => g.m_Components.Where(type.IsInstanceOfType)).ToArray();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors(includeInactive).SelectMany(g => g.m_Components.OfType<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour mb) any |= Lifecycle.SendMessageTo(mb, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (GameObject g in SelfAndDescendants(false).ToArray())
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) any |= Lifecycle.SendMessageTo(mb, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // ---- search ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            IEnumerable<GameObject> candidates = rooted
                ? SceneManager.LoadedSceneData().SelectMany(s => s.roots.ToArray()).Where(g => g.activeInHierarchy)
                : SceneManager.AllSceneObjects(false);
            foreach (GameObject g in candidates)
            {
                if (g.name != first) continue;
                if (rest == null) return g;
                Transform t = g.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that no object has gives null here, and an empty array from
        /// FindGameObjectsWithTag, whether or not the tag would be defined. Unity throws a
        /// UnityException for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => SceneManager.AllSceneObjects(false).FirstOrDefault(g => g.m_Tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => SceneManager.AllSceneObjects(false).Where(g => g.m_Tag == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMeshes.Get(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh; break;
            }
            return go;
        }

        internal override void DestroyNow() => Lifecycle.DestroyGameObject(this);
    }
}
