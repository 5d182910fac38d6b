// Stand-in for the Unity engine: Object.Instantiate's copy (hierarchy, components, serialized fields, references remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Host;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = original.CloneForInstantiate();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) ScriptableObject.RunCreationMessages(so);
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyHierarchy(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map.ToList())
                if (kv.Key is Component sc) CopyComponent(sc, (Component)kv.Value, map);

            Transform src = srcGo.transform, t = root.transform;
            SceneManagement.SceneManager.GetActiveSceneData().AddRoot(root);
            if (parent != null)
            {
                if (worldPositionStays)
                {
                    t.m_LocalPosition = src.position; t.m_LocalRotation = src.rotation; t.m_LocalScale = src.lossyScale;
                }
                t.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            if (root.activeInHierarchy) Lifecycle.OnBecameActive(root);
            return map[original];
        }

        // The editor's backup of the edited scene on entering play mode: a copy of these roots with references between them
        // remapped, kept out of the world (Restore puts it back on leaving play mode).
        internal static List<GameObject> Backup(List<GameObject> roots, Dictionary<Object, Object> map)
        {
            List<GameObject> copies = roots.Select(r => CopyHierarchy(r, map)).ToList();
            foreach (KeyValuePair<Object, Object> kv in map.ToList())
                if (kv.Key is Component sc) CopyComponent(sc, (Component)kv.Value, map);
            foreach (Object o in map.Values) o.MarkDestroyed();
            return copies;
        }

        internal static void Restore(GameObject root)
        {
            foreach (GameObject g in root.SelfAndDescendants(true).ToList())
            {
                g.Register();
                foreach (Component c in g.m_Components) c.Register();
            }
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(true, src.name, src.transform.GetType());
            map[src] = go;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src.transform] = go.transform;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                GameObject cgo = CopyHierarchy(child.gameObject, map);
                cgo.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cgo.transform);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            dst.hideFlags = src.hideFlags;
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.m_LocalPosition = st.m_LocalPosition;
                dt.m_LocalRotation = st.m_LocalRotation;
                dt.m_LocalScale = st.m_LocalScale;
            }
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            CopyFields(src, dst, map, 0);
        }

        static bool IsBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                                      || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);

        // Copies the fields of src into dst: all fields of the engine's own types, the serialized ones of the project's types.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && !IsBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (FieldInfo f in t.GetFields(kFields))
                {
                    if (f.IsLiteral) continue;
                    if (engine)
                    {
                        if (f.IsNotSerialized) continue;
                        // an event's persistent calls are the copy's own, their targets remapped, as Unity's serializer copies them
                        object value = f.GetValue(src);
                        f.SetValue(dst, value is Events.UnityEventBase ? CloneValue(value, f.FieldType, map, depth + 1, false) : ShallowCopy(value, map));
                    }
                    else
                    {
                        if (!IsSerialized(f)) continue;
                        f.SetValue(dst, CloneValue(f.GetValue(src), f.FieldType, map, depth + 1, f.IsDefined(typeof(SerializeReference), false)));
                    }
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            bool marked = f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false);
            if (!f.IsPublic && !marked) return false;
            if (f.IsDefined(typeof(SerializeReference), false)) return true;
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (IsList(t)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            if (t.IsAbstract || t.IsInterface) return false;
            return t.IsSerializable || (t.Assembly == s_Engine && t.IsValueType);
        }
        static bool IsSerializableElement(Type e) => !e.IsArray && !IsList(e) && IsSerializableType(e);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object ShallowCopy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                {
                    var na = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < na.Length; i++) na.SetValue(ShallowCopy(na.GetValue(i), map), i);
                    return na;
                }
                case IList l when IsList(value.GetType()):
                {
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in l) nl.Add(ShallowCopy(item, map));
                    return nl;
                }
                case IDictionary d when value.GetType().IsGenericType:
                    return Activator.CreateInstance(value.GetType(), d);
                default: return value;
            }
        }

        // A deep copy of a serialized value, as Unity's serializer would make it.
        internal static object CloneValue(object value, Type declared, Dictionary<Object, Object> map, int depth, bool byReference)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (value is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (depth > 10) return null;
            if (value is Array a)
            {
                Type et = t.GetElementType();
                Array na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), et, map, depth + 1, byReference), i);
                return na;
            }
            if (IsList(t))
            {
                Type et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) nl.Add(CloneValue(item, et, map, depth + 1, byReference));
                return nl;
            }
            if (!byReference && !IsSerializableType(t)) return t.IsValueType ? value : null;
            object copy = t.IsValueType ? value : Create(t);
            CopyFieldsDeep(value, copy, map, depth);
            return copy;
        }

        static void CopyFieldsDeep(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(kFields))
                {
                    if (f.IsLiteral || f.IsStatic) continue;
                    bool engineStruct = t.Assembly == s_Engine && t.IsValueType;
                    if (!engineStruct && !IsSerialized(f)) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), f.FieldType, map, depth + 1, f.IsDefined(typeof(SerializeReference), false)));
                }
        }

        // Unity's serializer never leaves a serialized field null: a new component or asset, or a scene read back, gets empty
        // strings, lists and arrays, and new instances of its serializable classes (UnityEvents among them, and the elements
        // of their arrays and lists), at every depth.
        internal static void InitSerializedFields(object obj, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = obj.GetType(); t != null && t != typeof(object) && t.Assembly != s_Engine; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(kFields))
                {
                    if (!IsSerialized(f) || f.IsDefined(typeof(SerializeReference), false)) continue;
                    Type ft = f.FieldType;
                    if (ft.IsValueType || typeof(Object).IsAssignableFrom(ft)) continue;
                    object value = f.GetValue(obj);
                    if (value == null)
                        f.SetValue(obj, value = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Create(ft));
                    if (value is System.Collections.IList items)
                    {
                        Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                        bool instance = !et.IsValueType && !typeof(Object).IsAssignableFrom(et);
                        for (int i = 0; i < items.Count; i++)
                        {
                            object item = items[i];
                            if (item == null && instance) items[i] = item = et == typeof(string) ? "" : Create(et);
                            if (item != null && !(item is Object) && !(item is string) && !item.GetType().IsValueType) InitSerializedFields(item, depth + 1);
                        }
                    }
                    else if (ft != typeof(string)) InitSerializedFields(value, depth + 1);
                }
        }

        internal static object Create(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // Copy of an object that is not part of a hierarchy (asset, ScriptableObject, mesh, material...).
        internal static Object CloneAsset(Object original)
        {
            Type t = original.GetType();
            var copy = (Object)Create(t);
            copy.hideFlags = original.hideFlags;
            for (Type bt = t; bt != null && bt != typeof(Object) && bt != typeof(ScriptableObject); bt = bt.BaseType)
            {
                bool engine = bt.Assembly == s_Engine;
                foreach (FieldInfo f in bt.GetFields(kFields))
                {
                    if (f.IsLiteral) continue;
                    if (engine)
                    {
                        if (f.IsNotSerialized) continue;
                        f.SetValue(copy, ShallowCopy(f.GetValue(original), null));
                    }
                    else if (IsSerialized(f))
                        f.SetValue(copy, CloneValue(f.GetValue(original), f.FieldType, null, 1, f.IsDefined(typeof(SerializeReference), false)));
                }
            }
            return copy;
        }
    }
}
