// Stand-in for the Unity editor: SerializedObject, SerializedProperty, SerializedPropertyType (an object's serialized fields, by reflection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>
    /// Unity's enum also has ExposedReference, FixedBufferSize, RectInt, BoundsInt and
    /// ManagedReference, which this stub leaves out.
    /// </summary>
    public enum SerializedPropertyType
    {
        Generic = -1, Integer = 0, Boolean = 1, Float = 2, String = 3, Color = 4, ObjectReference = 5, LayerMask = 6, Enum = 7,
        Vector2 = 8, Vector3 = 9, Vector4 = 10, Rect = 11, ArraySize = 12, Character = 13, AnimationCurve = 14, Bounds = 15,
        Gradient = 16, Quaternion = 17, Vector2Int = 20, Vector3Int = 21
    }

    // Edits are written to the targets at once; ApplyModifiedProperties makes them one undo step, marks the targets dirty
    // and calls OnValidate, as the inspector does.
    public class SerializedObject : IDisposable
    {
        readonly Object[] m_Targets;
        readonly List<UndoSnapshot> m_Before = new List<UndoSnapshot>();
        string m_LastModified;

        public SerializedObject(Object obj) : this(new[] { obj }) { }

        public SerializedObject(Object[] objs)
        {
            if (objs == null || objs.Length == 0 || objs.Any(o => o == null)) throw new ArgumentException("Object at index 0 is null");
            m_Targets = objs.ToArray();
        }

        public Object targetObject => m_Targets[0];
        public Object[] targetObjects => m_Targets.ToArray();
        public bool isEditingMultipleObjects => m_Targets.Length > 1;
        public bool hasModifiedProperties => m_Before.Count > 0;

        public SerializedProperty FindProperty(string propertyPath)
        {
            if (SerializedAccess.Resolve(m_Targets[0], propertyPath) == null) return null;
            return new SerializedProperty(this, propertyPath);
        }

        /// <summary>
        /// GetIterator is internal here, while Unity's SerializedObject.GetIterator is public.
        /// </summary>
        internal SerializedProperty GetIterator() => new SerializedProperty(this, "");

        internal void BeforeWrite(string propertyPath)
        {
            if (m_Before.Count == 0)
                foreach (Object t in m_Targets) m_Before.Add(UndoSnapshot.Take(t));
            m_LastModified = propertyPath;
        }

        public bool ApplyModifiedProperties() => Apply(true);
        public bool ApplyModifiedPropertiesWithoutUndo() => Apply(false);

        bool Apply(bool undo)
        {
            if (m_Before.Count == 0) return false;
            if (undo) Undo.RegisterSnapshots(m_Before.ToArray(), "Modified " + SerializedAccess.Nicify(SerializedAccess.LastPart(m_LastModified ?? "")) + " in " + m_Targets[0].name);
            m_Before.Clear();
            foreach (Object t in m_Targets)
            {
                EditorUtility.SetDirty(t);
                EditorReflection.CallMessage(t, "OnValidate");
            }
            return true;
        }

        // Edits are written through at once, so there is nothing to read again.
        public void Update() { }

        /// <summary>
        /// Dispose releases nothing here, unlike Unity, where it frees the native copy that the
        /// SerializedObject holds.
        /// </summary>
        public void Dispose() { }

        internal Object[] Targets => m_Targets;
    }

    public class SerializedProperty
    {
        static readonly Dictionary<(int, string), bool> s_Expanded = new Dictionary<(int, string), bool>();

        readonly SerializedObject m_Object;
        string m_Path;

        internal SerializedProperty(SerializedObject obj, string path)
        {
            m_Object = obj;
            m_Path = path;
        }

        Slot SlotOf(Object target) => SerializedAccess.Resolve(target, m_Path);
        Slot Main => SlotOf(m_Object.Targets[0]) ?? throw new InvalidOperationException("The property '" + m_Path + "' no longer exists.");
        internal FieldInfo Field => Main.field;
        internal Type ValueType => Main.type;

        public SerializedObject serializedObject => m_Object;
        public string propertyPath => m_Path;
        public string name => SerializedAccess.LastPart(m_Path);
        public int depth => m_Path.Length == 0 ? -1 : m_Path.Count(c => c == '.');

        public string displayName
        {
            get
            {
                Slot s = Main;
                if (s.index >= 0) return "Element " + s.index;
                return SerializedAccess.Nicify(s.name);
            }
        }

        public string tooltip => Main.field?.GetCustomAttribute<TooltipAttribute>(true)?.tooltip ?? string.Empty;

        public SerializedPropertyType propertyType
        {
            get
            {
                Slot s = Main;
                if (s.isSize) return SerializedPropertyType.ArraySize;
                return SerializedAccess.KindOf(s.type);
            }
        }

        public bool isArray { get { Slot s = Main; return !s.isArrayNode && SerializedAccess.IsList(s.type); } }

        public bool isExpanded
        {
            get => s_Expanded.TryGetValue((m_Object.Targets[0].GetInstanceID(), m_Path), out bool v) && v;
            set => s_Expanded[(m_Object.Targets[0].GetInstanceID(), m_Path)] = value;
        }

        public bool hasMultipleDifferentValues
        {
            get
            {
                object first = Main.get();
                return m_Object.Targets.Skip(1).Any(t => !Equals(SlotOf(t)?.get(), first));
            }
        }

        // ---- values ----
        internal object Value => Main.get();

        internal void SetValue(object value)
        {
            bool changed = false;
            foreach (Object t in m_Object.Targets)
            {
                Slot s = SlotOf(t);
                if (s?.set == null) continue;
                object v = SerializedAccess.Coerce(value, s.type);
                if (Equals(s.get(), v)) continue;
                if (!changed) m_Object.BeforeWrite(m_Path);
                changed = true;
                s.set(v);
            }
        }

        /// <summary>
        /// Only these typed value properties are given here; Unity's SerializedProperty also has
        /// vector4Value, rectValue, boundsValue, animationCurveValue, vector2IntValue and others,
        /// which this stub lacks.
        /// </summary>
        public int intValue { get => ToInt(Value); set => SetValue(value); }
        public long longValue { get => Value is IConvertible c && !(Value is string) ? Convert.ToInt64(c) : 0L; set => SetValue(value); }
        public float floatValue { get => Value is IConvertible c && !(Value is string) ? Convert.ToSingle(c) : 0f; set => SetValue(value); }
        public double doubleValue { get => Value is IConvertible c && !(Value is string) ? Convert.ToDouble(c) : 0.0; set => SetValue(value); }
        public bool boolValue { get => Value is bool b && b; set => SetValue(value); }
        public string stringValue { get => Value as string ?? (Value is char ch ? ch.ToString() : string.Empty); set => SetValue(value ?? string.Empty); }
        public Vector2 vector2Value { get => Value is Vector2 v ? v : default; set => SetValue(value); }
        public Vector3 vector3Value { get => Value is Vector3 v ? v : default; set => SetValue(value); }
        public Quaternion quaternionValue { get => Value is Quaternion q ? q : default; set => SetValue(value); }
        public Color colorValue { get => Value is Color c ? c : default; set => SetValue(value); }

        static int ToInt(object v) => v is IConvertible c && !(v is string) ? Convert.ToInt32(c) : 0;

        public Object objectReferenceValue
        {
            get => Value as Object;
            set
            {
                Type t = Main.type;
                Object v = value;
                if (v != null && !t.IsInstanceOfType(v))
                {
                    // a GameObject given for a component field stands for its component of that type
                    v = v is GameObject go && typeof(Component).IsAssignableFrom(t) ? go.GetComponent(t) : null;
                }
                SetValue(v);
            }
        }

        // ---- enums ----
        static FieldInfo[] EnumFields(Type t) => t.GetFields(BindingFlags.Public | BindingFlags.Static);

        public string[] enumNames => Main.type.IsEnum ? EnumFields(Main.type).Select(f => f.Name).ToArray() : new string[0];

        public string[] enumDisplayNames => Main.type.IsEnum
            ? EnumFields(Main.type).Select(f => f.GetCustomAttribute<InspectorNameAttribute>()?.displayName ?? SerializedAccess.Nicify(f.Name)).ToArray()
            : new string[0];

        public int enumValueIndex
        {
            get
            {
                Type t = Main.type;
                if (!t.IsEnum) return -1;
                object v = Value;
                FieldInfo[] fields = EnumFields(t);
                for (int i = 0; i < fields.Length; i++) if (Equals(fields[i].GetValue(null), v)) return i;
                return -1;
            }
            set
            {
                Type t = Main.type;
                FieldInfo[] fields = EnumFields(t);
                if (t.IsEnum && value >= 0 && value < fields.Length) SetValue(fields[value].GetValue(null));
            }
        }

        // ---- arrays ----
        Slot ArrayNode()
        {
            Slot s = Main;
            if (s.isArrayNode) return s;
            return SerializedAccess.IsList(s.type) ? SerializedAccess.Step(s, "Array") : null;
        }

        public int arraySize
        {
            get => (ArrayNode()?.get() as IList)?.Count ?? 0;
            set
            {
                if (ArrayNode() == null || arraySize == value) return;
                m_Object.BeforeWrite(m_Path);
                foreach (Object t in m_Object.Targets)
                {
                    Slot s = SlotOf(t);
                    if (s != null) SerializedAccess.Resize(s.isArrayNode ? s : SerializedAccess.Step(s, "Array"), value);
                }
            }
        }

        string ArrayPath => Main.isArrayNode ? m_Path : m_Path + ".Array";

        public SerializedProperty GetArrayElementAtIndex(int index)
        {
            if (ArrayNode() == null || index < 0 || index >= arraySize) return null;
            return new SerializedProperty(m_Object, ArrayPath + ".data[" + index + "]");
        }

        void EditArray(Action<Slot> edit)
        {
            if (ArrayNode() == null) return;
            m_Object.BeforeWrite(m_Path);
            foreach (Object t in m_Object.Targets)
            {
                Slot s = SlotOf(t);
                if (s != null) edit(s.isArrayNode ? s : SerializedAccess.Step(s, "Array"));
            }
        }

        public void InsertArrayElementAtIndex(int index) => EditArray(a => SerializedAccess.Insert(a, index));

        // As the inspector does, deleting a set object reference first clears it; deleting again removes the element.
        public void DeleteArrayElementAtIndex(int index) => EditArray(a =>
        {
            var list = a.get() as IList;
            if (list != null && index >= 0 && index < list.Count && list[index] is Object o && o != null) list[index] = null;
            else SerializedAccess.Delete(a, index);
        });

        public bool MoveArrayElement(int srcIndex, int dstIndex)
        {
            if (srcIndex < 0 || dstIndex < 0 || srcIndex >= arraySize || dstIndex >= arraySize) return false;
            EditArray(a => SerializedAccess.Move(a, srcIndex, dstIndex));
            return true;
        }

        // ---- relatives and iteration ----
        public SerializedProperty FindPropertyRelative(string relativePropertyPath)
        {
            string path = m_Path.Length == 0 ? relativePropertyPath : m_Path + "." + relativePropertyPath;
            return SerializedAccess.Resolve(m_Object.Targets[0], path) == null ? null : new SerializedProperty(m_Object, path);
        }

        public SerializedProperty Copy() => new SerializedProperty(m_Object, m_Path);

        public bool Next(bool enterChildren) => Move(enterChildren, false);
        public bool NextVisible(bool enterChildren) => Move(enterChildren, true);

        List<string> ChildPaths(string path, bool visible)
        {
            Slot s = SerializedAccess.Resolve(m_Object.Targets[0], path);
            if (s == null) return new List<string>();
            string prefix = path.Length == 0 ? "" : path + ".";
            if (visible && !s.isArrayNode && SerializedAccess.IsList(s.type))
                return SerializedAccess.ChildNames(SerializedAccess.Step(s, "Array"), true).Select(n => prefix + "Array." + n).ToList();
            return SerializedAccess.ChildNames(s, visible).Select(n => prefix + n).ToList();
        }

        string ParentOf(string path, bool visible)
        {
            string parent = SerializedAccess.ParentPath(path);
            if (visible && parent.EndsWith(".Array", StringComparison.Ordinal)) parent = SerializedAccess.ParentPath(parent);
            return parent;
        }

        bool Move(bool enterChildren, bool visible)
        {
            if (m_Path.Length == 0 || (enterChildren && depth < SerializedAccess.MaxDepth))
            {
                List<string> children = ChildPaths(m_Path, visible);
                if (children.Count > 0) { m_Path = children[0]; return true; }
                if (m_Path.Length == 0) return false;
            }
            for (string p = m_Path; p.Length > 0; p = ParentOf(p, visible))
            {
                string parent = ParentOf(p, visible);
                List<string> siblings = ChildPaths(parent, visible);
                int i = siblings.IndexOf(p);
                if (i >= 0 && i + 1 < siblings.Count) { m_Path = siblings[i + 1]; return true; }
            }
            return false;
        }

        public override string ToString() => m_Path;
    }
}
