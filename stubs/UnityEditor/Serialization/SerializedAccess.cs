// Stand-in for the Unity editor: reading and writing an object's serialized fields by reflection, by property path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    // A place holding a value: how to read it, write it, its declared type and the field it comes from.
    internal sealed class Slot
    {
        public Type type;
        public FieldInfo field;
        public string name;
        public Func<object> get;
        public Action<object> set;
        public bool isArrayNode;   // the hidden "Array" level under an array/list
        public bool isSize;        // "Array.size"
        public int index = -1;     // "Array.data[i]"
    }

    internal static class SerializedAccess
    {
        public const int MaxDepth = 10;

        // ---- which fields are serialized (as Unity does: public or [SerializeField], not static/readonly/[NonSerialized]) ----
        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        public static List<FieldInfo> SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out List<FieldInfo> list)) return list;
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
                list = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerializedField(f)) list.Add(f);
                s_Fields[type] = list;
                return list;
            }
        }

        static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            bool marked = f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
            if (!f.IsPublic && !marked) return false;
            return IsSerializableType(f.FieldType, true);
        }

        public static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPointer || t.IsByRef || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal))) return false;
            // An interface or abstract field type is rejected here even when the field has
            // [SerializeReference], which Unity serializes as a managed reference.
            if (t.IsAbstract || t.IsInterface) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal) && (t.IsValueType || IsSerializableFlag(t))) return true;
            return IsSerializableFlag(t);
        }

        static bool IsSerializableFlag(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

        public static bool IsList(Type t) => t != null && (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)));
        public static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        // ---- property paths ----
        public static List<string> SplitPath(string path)
        {
            var parts = new List<string>();
            if (string.IsNullOrEmpty(path)) return parts;
            foreach (string p in path.Split('.')) parts.Add(p);
            return parts;
        }

        public static Slot Root(Object target) => new Slot { type = target.GetType(), get = () => target, name = "" };

        // Resolves a path from the target; null when the path names no serialized field.
        public static Slot Resolve(Object target, string path)
        {
            if (target == null) return null;
            Slot cur = Root(target);
            if (string.IsNullOrEmpty(path)) return cur;
            // In this stub m_Script always reads null and ignores writes, whereas in Unity it
            // holds the MonoScript of the behaviour or scriptable object.
            if (path == "m_Script") return new Slot { type = typeof(Object), name = "m_Script", get = () => null, set = _ => { } };
            foreach (string part in SplitPath(path))
            {
                cur = Step(cur, part);
                if (cur == null) return null;
            }
            return cur;
        }

        public static Slot Step(Slot parent, string part)
        {
            if (parent.set == null && parent.name == "" && NativeSlot(parent.get() as Object, part) is Slot native) return native;
            if (parent.isArrayNode)
            {
                if (part == "size") return SizeSlot(parent);
                if (part.StartsWith("data[", StringComparison.Ordinal) && part.EndsWith("]", StringComparison.Ordinal)
                    && int.TryParse(part.Substring(5, part.Length - 6), out int index))
                    return ElementSlot(parent, index);
                return null;
            }
            if (IsList(parent.type))
            {
                if (part != "Array") return null;
                return new Slot { type = parent.type, field = parent.field, name = "Array", get = () => ListValue(parent), set = parent.set, isArrayNode = true };
            }
            if (parent.type == typeof(string) || parent.type.IsPrimitive || parent.type.IsEnum) return null;
            if (typeof(Object).IsAssignableFrom(parent.type) && parent.set != null) return null; // references are not entered
            Type runtimeType = parent.get()?.GetType() ?? parent.type;
            FieldInfo f = SerializedFields(runtimeType).FirstOrDefault(x => x.Name == part);
            if (f != null) return FieldSlot(parent, f);
            // fields of engine value types (Vector3.x, Color.r...) and their properties (Rect.width)
            if (runtimeType.IsValueType && runtimeType.Namespace != null && runtimeType.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal))
            {
                FieldInfo pf = runtimeType.GetField(part, BindingFlags.Instance | BindingFlags.Public);
                if (pf != null) return FieldSlot(parent, pf);
                PropertyInfo pp = runtimeType.GetProperty(part, BindingFlags.Instance | BindingFlags.Public);
                if (pp != null && pp.CanRead && pp.CanWrite && pp.GetIndexParameters().Length == 0)
                    return new Slot
                    {
                        type = pp.PropertyType, name = part,
                        get = () => pp.GetValue(parent.get()),
                        set = v => { object box = parent.get(); pp.SetValue(box, v); parent.set?.Invoke(box); }
                    };
            }
            return null;
        }

        // The engine's own serialized properties (Unity's names) of a Transform, a GameObject, a component's enabled box and the graphics settings, kept by
        // the engine rather than in script fields: read and written through its API.
        static Slot NativeSlot(Object o, string part)
        {
            Slot Native<T>(Func<T> get, Action<T> set) => new Slot { type = typeof(T), name = part, get = () => get(), set = v => set((T)v) };
            switch (o)
            {
                case Transform t when part == "m_LocalPosition": return Native(() => t.localPosition, v => t.localPosition = v);
                case Transform t when part == "m_LocalRotation": return Native(() => t.localRotation, v => t.localRotation = v);
                case Transform t when part == "m_LocalScale": return Native(() => t.localScale, v => t.localScale = v);
                case GameObject go when part == "m_Name": return Native(() => go.name, v => go.name = v);
                case GameObject go when part == "m_TagString": return Native(() => go.tag, v => go.tag = v);
                case GameObject go when part == "m_Layer": return Native(() => go.layer, v => go.layer = v);
                case GameObject go when part == "m_IsActive": return Native(() => go.activeSelf, go.SetActive);
                case Behaviour b when part == "m_Enabled": return Native(() => b.enabled, v => b.enabled = v);
                case Collider c when part == "m_Enabled": return Native(() => c.enabled, v => c.enabled = v);
                case UnityEngine.Rendering.GraphicsSettings when part == "m_CustomRenderPipeline":
                    return Native(() => UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline, v => UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline = v);
                default: return null;
            }
        }

        static Slot FieldSlot(Slot parent, FieldInfo f)
        {
            var slot = new Slot { type = f.FieldType, field = f, name = f.Name };
            slot.set = v =>
            {
                object owner = parent.get();
                if (owner == null) return;
                f.SetValue(owner, Coerce(v, f.FieldType));
                if (parent.type.IsValueType || owner.GetType().IsValueType) parent.set?.Invoke(owner);
            };
            slot.get = () =>
            {
                object owner = parent.get();
                if (owner == null) return null;
                object v = f.GetValue(owner);
                if (v == null && NeedsInstance(f.FieldType) && !f.IsDefined(typeof(SerializeReference), true))
                {
                    // Unity never keeps null for a serializable class, array or list: it makes an empty one.
                    v = NewEmpty(f.FieldType);
                    slot.set(v);
                }
                return v;
            };
            return slot;
        }

        static bool NeedsInstance(Type t) => t == typeof(string) || IsList(t) || (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null || IsSerializableFlag(t)));

        public static object NewEmpty(Type t)
        {
            if (t == typeof(string)) return string.Empty;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            // a serializable class without a parameterless constructor is made as Unity's serializer makes it: its fields zeroed
            object made = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null || IsList(t)
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            if (!IsList(t)) Cloner.InitSerializedFields(made); // its own serializable fields are made too, as Unity's serializer does
            return made;
        }

        static IList ListValue(Slot listSlot) => listSlot.get() as IList;

        static Slot SizeSlot(Slot arrayNode) => new Slot
        {
            type = typeof(int), name = "size", field = arrayNode.field, isSize = true,
            get = () => (arrayNode.get() as IList)?.Count ?? 0,
            set = v => Resize(arrayNode, Convert.ToInt32(v))
        };

        static Slot ElementSlot(Slot arrayNode, int index)
        {
            Type et = ElementType(arrayNode.type);
            var slot = new Slot { type = et, field = arrayNode.field, name = "data[" + index + "]", index = index };
            slot.get = () =>
            {
                var list = arrayNode.get() as IList;
                if (list == null || index < 0 || index >= list.Count) return null;
                object v = list[index];
                if (v == null && NeedsInstance(et)) { v = NewEmpty(et); list[index] = v; }
                return v;
            };
            slot.set = v =>
            {
                var list = arrayNode.get() as IList;
                if (list == null || index < 0 || index >= list.Count) return;
                list[index] = Coerce(v, et);
            };
            return slot;
        }

        // Resizing as the inspector does: new elements copy the last one (or are empty), extra ones are dropped.
        public static void Resize(Slot arrayNode, int size)
        {
            size = Math.Max(0, size);
            Type t = arrayNode.type, et = ElementType(t);
            var list = arrayNode.get() as IList;
            int count = list?.Count ?? 0;
            if (count == size) return;
            if (t.IsArray)
            {
                Array arr = Array.CreateInstance(et, size);
                for (int i = 0; i < size; i++)
                    arr.SetValue(i < count ? list[i] : (count > 0 ? CloneValue(list[count - 1]) : DefaultElement(et)), i);
                arrayNode.set(arr);
            }
            else
            {
                if (list == null) { list = (IList)Activator.CreateInstance(t); arrayNode.set(list); }
                while (list.Count > size) list.RemoveAt(list.Count - 1);
                while (list.Count < size) list.Add(list.Count > 0 ? CloneValue(list[list.Count - 1]) : DefaultElement(et));
            }
        }

        public static void Insert(Slot arrayNode, int index)
        {
            Type t = arrayNode.type, et = ElementType(t);
            var list = arrayNode.get() as IList;
            int count = list?.Count ?? 0;
            index = Math.Max(0, Math.Min(index, count));
            object item = count > 0 ? CloneValue(list[Math.Min(index, count - 1)]) : DefaultElement(et);
            if (t.IsArray)
            {
                Array arr = Array.CreateInstance(et, count + 1);
                for (int i = 0, j = 0; i < count + 1; i++) arr.SetValue(i == index ? item : list[j++], i);
                arrayNode.set(arr);
            }
            else
            {
                if (list == null) { list = (IList)Activator.CreateInstance(t); arrayNode.set(list); }
                list.Insert(index, item);
            }
        }

        public static void Delete(Slot arrayNode, int index)
        {
            Type t = arrayNode.type, et = ElementType(t);
            var list = arrayNode.get() as IList;
            if (list == null || index < 0 || index >= list.Count) return;
            if (t.IsArray)
            {
                Array arr = Array.CreateInstance(et, list.Count - 1);
                for (int i = 0, j = 0; i < list.Count; i++) if (i != index) arr.SetValue(list[i], j++);
                arrayNode.set(arr);
            }
            else list.RemoveAt(index);
        }

        public static void Move(Slot arrayNode, int src, int dst)
        {
            var list = arrayNode.get() as IList;
            if (list == null || src < 0 || dst < 0 || src >= list.Count || dst >= list.Count || src == dst) return;
            object item = list[src];
            if (src < dst) for (int i = src; i < dst; i++) list[i] = list[i + 1];
            else for (int i = src; i > dst; i--) list[i] = list[i - 1];
            list[dst] = item;
        }

        static object DefaultElement(Type et) => NeedsInstance(et) ? NewEmpty(et) : (et.IsValueType ? Activator.CreateInstance(et) : null);

        // Deep copy of serialized data (classes, structs, arrays, lists); engine objects are kept as references.
        public static object CloneValue(object v, int depth = 0)
        {
            if (v == null || v is string || v is Object || v.GetType().IsPrimitive || v.GetType().IsEnum || depth > MaxDepth) return v;
            Type t = v.GetType();
            if (t.IsArray)
            {
                var src = (Array)v;
                if (src.Rank > 1) return src.Clone(); // not serialized by Unity: a shallow copy keeps its shape
                Array arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(CloneValue(src.GetValue(i), depth + 1), i);
                return arr;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(CloneValue(item, depth + 1));
                return copy;
            }
            if (t.IsValueType || !IsSerializableFlag(t) || v is Delegate || (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)))
                return v; // a boxed struct is already a copy; system objects are kept
            object clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(clone, CloneValue(f.GetValue(v), depth + 1));
            return clone;
        }

        // Converts a value to a field's type (numbers between numeric types and enums).
        public static object Coerce(object v, Type t)
        {
            if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(v)) return v;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v));
            if (v is Enum && t.IsPrimitive) return Convert.ChangeType(Convert.ToInt64(v), t);
            if (t.IsPrimitive && v is IConvertible) return Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return null;
            return v;
        }

        // ---- property kinds ----
        public static SerializedPropertyType KindOf(Type t)
        {
            if (t == null) return SerializedPropertyType.Generic;
            if (t == typeof(bool)) return SerializedPropertyType.Boolean;
            if (t == typeof(float) || t == typeof(double)) return SerializedPropertyType.Float;
            if (t == typeof(char)) return SerializedPropertyType.Character;
            if (t.IsEnum) return SerializedPropertyType.Enum;
            if (t.IsPrimitive) return SerializedPropertyType.Integer;
            if (t == typeof(string)) return SerializedPropertyType.String;
            if (typeof(Object).IsAssignableFrom(t)) return SerializedPropertyType.ObjectReference;
            if (t == typeof(Color)) return SerializedPropertyType.Color;
            if (t == typeof(Vector2)) return SerializedPropertyType.Vector2;
            if (t == typeof(Vector3)) return SerializedPropertyType.Vector3;
            if (t == typeof(Vector4)) return SerializedPropertyType.Vector4;
            if (t == typeof(Quaternion)) return SerializedPropertyType.Quaternion;
            if (t == typeof(Rect)) return SerializedPropertyType.Rect;
            if (t == typeof(Bounds)) return SerializedPropertyType.Bounds;
            if (t == typeof(Vector2Int)) return SerializedPropertyType.Vector2Int;
            if (t == typeof(Vector3Int)) return SerializedPropertyType.Vector3Int;
            if (t.Name == "LayerMask" && t.Namespace == "UnityEngine") return SerializedPropertyType.LayerMask;
            // AnimationCurve, Gradient, RectInt, BoundsInt and [SerializeReference] fields come
            // out as Generic here, whereas Unity gives them kinds of their own.
            return SerializedPropertyType.Generic;
        }

        // ---- children, for iteration and drawing ----
        // The child names of a node, in order (Unity's tree: array -> Array -> size, data[0..]).
        public static List<string> ChildNames(Slot slot, bool visibleOnly)
        {
            var names = new List<string>();
            if (slot.isSize || slot.index >= 0 && !HasChildrenType(slot.type)) return names;
            if (slot.isArrayNode)
            {
                names.Add("size");
                int n = (slot.get() as IList)?.Count ?? 0;
                for (int i = 0; i < n; i++) names.Add("data[" + i + "]");
                return names;
            }
            if (IsList(slot.type)) { names.Add("Array"); return names; }
            if (!HasChildrenType(slot.type) && slot.set != null) return names;
            Type runtimeType = slot.get()?.GetType() ?? slot.type;
            // For a behaviour only m_Script and its script fields are listed, whereas Unity's full
            // iteration also visits engine properties such as m_ObjectHideFlags, m_GameObject and
            // m_Enabled.
            if (slot.set == null && typeof(Object).IsAssignableFrom(runtimeType) && (runtimeType.IsSubclassOf(typeof(MonoBehaviour)) || runtimeType.IsSubclassOf(typeof(ScriptableObject))))
                names.Add("m_Script");
            foreach (FieldInfo f in SerializedFields(runtimeType))
                if (!visibleOnly || !f.IsDefined(typeof(HideInInspector), true)) names.Add(f.Name);
            return names;
        }

        static bool HasChildrenType(Type t) =>
            t != null && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
            && KindOf(t) == SerializedPropertyType.Generic;

        public static string ParentPath(string path)
        {
            int dot = path.LastIndexOf('.');
            return dot < 0 ? "" : path.Substring(0, dot);
        }

        public static string LastPart(string path)
        {
            int dot = path.LastIndexOf('.');
            return dot < 0 ? path : path.Substring(dot + 1);
        }

        // "m_myFieldName" -> "My Field Name", as the inspector shows field names.
        public static string Nicify(string name)
        {
            if (string.IsNullOrEmpty(name)) return name ?? "";
            if (name.StartsWith("m_", StringComparison.Ordinal)) name = name.Substring(2);
            else if (name.Length > 1 && name[0] == 'k' && char.IsUpper(name[1])) name = name.Substring(1);
            if (name.StartsWith("<", StringComparison.Ordinal) && name.Contains(">k__BackingField")) name = name.Substring(1, name.IndexOf('>') - 1);
            name = name.TrimStart('_');
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '_') { if (sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' '); continue; }
                if (i > 0 && sb.Length > 0 && sb[sb.Length - 1] != ' ')
                {
                    char prev = name[i - 1];
                    bool upper = char.IsUpper(c), nextLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
                    if (upper && (char.IsLower(prev) || char.IsDigit(prev) || (char.IsUpper(prev) && nextLower))) sb.Append(' ');
                    else if (char.IsDigit(c) && char.IsLetter(prev)) sb.Append(' ');
                }
                sb.Append(sb.Length == 0 ? char.ToUpperInvariant(c) : c);
            }
            return sb.ToString();
        }
    }
}
