// Stand-in for the Unity editor: the text form of an asset file (prefab, material, scriptable object), of Unity's own kind.
// One entry per object: "--- &ID Type", then "  field: value" lines. A GameObject has m_Name, m_Father (the id of its
// parent, 0 at the root), m_TagString, m_Layer, m_IsActive; a component has m_GameObject (its object's id), m_Enabled
// and its serialized fields by name. Values are Unity's flow style: 1.5, text, {x: 0, y: 1, z: 0}, [a, b], and a
// reference {fileID: ID} to an object of the file (0: none) or {path: Assets/…, fileID: N} to an asset (N: its Nth object), or
// {path: Assets/…, name: NAME} to its object of that name (an input action's reference in a .inputactions file: Map/Action).
// A field left out keeps the value the class gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    internal static class AssetText
    {
        internal const string Header = "%YAML 1.1";
        const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        // ---- writing ----
        internal static string Write(IList<Object> assetObjects)
        {
            var objects = new List<Object>();
            foreach (Object o in assetObjects.Where(o => o != null))
            {
                if (!(o is GameObject go)) { objects.Add(o); continue; }
                Transform[] tree = go.GetComponentsInChildren<Transform>(true);
                objects.AddRange(tree.Select(t => t.gameObject));
                foreach (Transform t in tree) objects.AddRange(t.GetComponents<Component>().Where(c => c != null));
            }
            var ids = new Dictionary<Object, int>();
            foreach (Object o in objects) ids[o] = ids.Count + 1;
            var sb = new StringBuilder(Header + " (Unity editor stand-in: asset text)\n");
            foreach (Object o in objects)
            {
                sb.Append("--- &").Append(ids[o]).Append(' ').Append(o.GetType().FullName).Append('\n');
                foreach ((string name, string value) in Fields(o, r => Reference(r, ids)))
                    sb.Append("  ").Append(name).Append(": ").Append(value).Append('\n');
            }
            return sb.ToString();
        }

        static string Reference(Object r, Dictionary<Object, int> ids)
        {
            if (r == null) return "{fileID: 0}";
            if (ids.TryGetValue(r, out int id)) return "{fileID: " + id + "}";
            string path = AssetDatabase.GetAssetPath(r);
            if (path.Length == 0) return "{fileID: 0}";
            int n = AssetDatabase.LoadAllAssetsAtPath(path).ToList().IndexOf(r) + 1;
            // Another asset is written as its path and, past its first object, its place among the
            // objects at that path. Unity instead writes {fileID, guid, type}, with the asset's
            // GUID taken from its .meta file.
            return "{path: " + Scalar(path, true) + (n > 1 ? ", fileID: " + n : "") + "}";
        }

        static IEnumerable<(string, string)> Fields(Object o, Func<Object, string> reference)
        {
            if (o is GameObject go)
            {
                yield return ("m_Name", Scalar(go.name, false));
                Transform father = go.transform.parent;
                // The GameObject entry holds its parent's object id here. In Unity, the Transform
                // holds m_Father and m_Children, and the GameObject lists its components in
                // m_Component.
                if (father != null) yield return ("m_Father", reference(father.gameObject).Substring(9).TrimEnd('}'));
                yield return ("m_TagString", Scalar(go.tag, false));
                yield return ("m_Layer", go.layer.ToString(Inv));
                yield return ("m_IsActive", go.activeSelf ? "1" : "0");
                yield break;
            }
            if (o is Component c) yield return ("m_GameObject", reference(c.gameObject).Substring(9).TrimEnd('}'));
            else yield return ("m_Name", Scalar(o.name, false));
            if (o is Behaviour b) yield return ("m_Enabled", b.m_Enabled ? "1" : "0");
            if (o is Transform t)
            {
                yield return ("m_LocalPosition", Value(t.m_LocalPosition, reference, 0));
                yield return ("m_LocalRotation", Value(t.m_LocalRotation, reference, 0));
                yield return ("m_LocalScale", Value(t.m_LocalScale, reference, 0));
            }
            if (o is Material m)
            {
                // The shader is written by name here, unlike Unity, which writes a reference to
                // the shader asset.
                yield return ("m_Shader", Scalar(m.shader != null ? m.shader.name : "", false));
                yield return ("m_Floats", Map(m.m_Props.floats, v => Value(v, reference, 0)));
                yield return ("m_Colors", Map(m.m_Props.colors, v => Value(v, reference, 0)));
                yield return ("m_Vectors", Map(m.m_Props.vectors, v => Value(v, reference, 0)));
                // Each texture slot keeps only its texture here. Unity's m_TexEnvs entries also
                // hold m_Scale and m_Offset, and Unity nests all four maps under
                // m_SavedProperties.
                yield return ("m_TexEnvs", Map(m.m_Props.textures, v => reference(v)));
                yield break;
            }
            foreach (FieldInfo f in SerializedFieldsOf(o.GetType()))
                if (Writable(f.FieldType)) yield return (f.Name, Value(f.GetValue(o), reference, 0));
        }

        static string Map<T>(Dictionary<int, T> values, Func<T, string> value) =>
            "{" + string.Join(", ", values.Select(kv => Scalar(Shader.IdToName(kv.Key), true) + ": " + value(kv.Value))) + "}";

        // The project's classes: their serialized fields; the engine's own: all fields kept (as Object.Instantiate copies them).
        static IEnumerable<FieldInfo> SerializedFieldsOf(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                 && t != typeof(ScriptableObject) && t != typeof(Transform) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(kFields))
                    if (!f.IsLiteral && !f.IsStatic && (t.Assembly == s_Engine ? !f.IsNotSerialized : Cloner.IsSerialized(f))) yield return f;
        }

        static bool Writable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Writable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Writable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                   || (!typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !t.IsInterface && !t.IsAbstract
                       && (t.IsSerializable || (t.Assembly == s_Engine && t.IsValueType)));
        }

        static string Value(object v, Func<Object, string> reference, int depth)
        {
            if (depth > 10) return "{}"; // as Unity's serializer, no deeper than its depth limit
            switch (v)
            {
                case null: return "{fileID: 0}";
                case Object o: return reference(o);
                case string s: return Scalar(s, true);
                case bool b: return b ? "1" : "0";
                case Enum e: return System.Convert.ToInt64(e, Inv).ToString(Inv);
                case float f: return f.ToString("R", Inv);
                case double d: return d.ToString("R", Inv);
                case IConvertible n when v.GetType().IsPrimitive: return n.ToString(Inv);
                case IList list: return "[" + string.Join(", ", list.Cast<object>().Select(x => Value(x, reference, depth + 1))) + "]";
            }
            Type t = v.GetType();
            IEnumerable<FieldInfo> fields = t.Assembly == s_Engine && t.IsValueType
                ? t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                : SerializedFieldsOf(t).Where(f => Writable(f.FieldType));
            return "{" + string.Join(", ", fields.Select(f => f.Name + ": " + Value(f.GetValue(v), reference, depth + 1))) + "}";
        }

        // Plain text as it stands; text that the flow style would misread, quoted.
        static string Scalar(string s, bool inFlow)
        {
            if (s == null) s = "";
            bool plain = s.Length > 0 && s.Trim() == s && "{[\"".IndexOf(s[0]) < 0 && !s.Any(char.IsControl)
                         && (!inFlow || s.IndexOfAny(new[] { ',', ':', '{', '}', '[', ']' }) < 0);
            return plain ? s : System.Text.Json.JsonSerializer.Serialize(s);
        }

        // ---- reading ----
        sealed class Entry
        {
            public int id;
            public Type type;
            public readonly Dictionary<string, object> fields = new Dictionary<string, object>();
            public Object obj;
        }

        // The type of an asset file's main object, read from its first entry (null for a file in another form).
        internal static Type MainType(string file)
        {
            using (var reader = new System.IO.StreamReader(file))
            {
                if (reader.ReadLine()?.StartsWith(Header, StringComparison.Ordinal) != true) return null;
                for (string line; (line = reader.ReadLine()) != null;)
                    if (line.StartsWith("--- &", StringComparison.Ordinal)) return FindType(line.Substring(line.IndexOf(' ', 5) + 1).Trim());
            }
            return null;
        }

        static Type FindType(string name) =>
            s_Engine.GetType(name) ?? s_Engine.GetType("UnityEngine." + name) ?? EditorReflection.AllTypes().FirstOrDefault(t => t.FullName == name);

        internal static List<Object> Read(string text, string path)
        {
            var entries = new List<Entry>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.StartsWith("--- &", StringComparison.Ordinal))
                {
                    string[] head = line.Substring(5).Split(new[] { ' ' }, 2);
                    Type type = FindType(head[1].Trim());
                    if (type == null) Debug.LogWarning("The referenced script (" + head[1].Trim() + ") in " + path + " is missing");
                    entries.Add(new Entry { id = int.Parse(head[0], Inv), type = type });
                }
                else if (entries.Count > 0 && line.StartsWith("  ", StringComparison.Ordinal) && line.Contains(':'))
                {
                    int colon = line.IndexOf(':');
                    string value = line.Substring(colon + 1).Trim();
                    int i = 0;
                    entries[entries.Count - 1].fields[line.Substring(0, colon).Trim()] = value.Length > 0 && "{[\"".IndexOf(value[0]) >= 0 ? Parse(value, ref i) : value;
                }
            }
            var byId = entries.ToDictionary(e => e.id);
            GameObject GoOf(Entry e) => byId.TryGetValue(Int(e.fields.GetValueOrDefault("m_GameObject")), out Entry g) ? g.obj as GameObject : null;

            // the objects and their hierarchy first (a RectTransform given at creation), then the components, then the values
            foreach (Entry e in entries.Where(e => e.type == typeof(GameObject)))
            {
                Type transform = entries.FirstOrDefault(c => c.type != null && typeof(Transform).IsAssignableFrom(c.type) && Int(c.fields.GetValueOrDefault("m_GameObject")) == e.id)?.type;
                var go = new GameObject(true, Text(e.fields.GetValueOrDefault("m_Name")) ?? "GameObject", transform);
                go.tag = Text(e.fields.GetValueOrDefault("m_TagString"));
                go.layer = Int(e.fields.GetValueOrDefault("m_Layer"));
                go.m_ActiveSelf = !e.fields.ContainsKey("m_IsActive") || Int(e.fields["m_IsActive"]) != 0;
                e.obj = go;
            }
            foreach (Entry e in entries.Where(e => e.type == typeof(GameObject)))
                if (byId.TryGetValue(Int(e.fields.GetValueOrDefault("m_Father")), out Entry father) && father.obj is GameObject parent)
                {
                    Transform t = ((GameObject)e.obj).transform;
                    t.m_Parent = parent.transform;
                    parent.transform.m_Children.Add(t);
                }
            // An entry whose type was not found is dropped here, so its component is gone from the
            // object. Unity keeps such a component on the GameObject as a missing script.
            foreach (Entry e in entries.Where(e => e.type != null && e.type != typeof(GameObject)))
            {
                if (typeof(Component).IsAssignableFrom(e.type))
                {
                    GameObject go = GoOf(e);
                    if (go == null) continue;
                    if (typeof(Transform).IsAssignableFrom(e.type)) { e.obj = go.transform; continue; }
                    var c = (Component)Cloner.Create(e.type);
                    c.m_GameObject = go;
                    go.m_Components.Add(c);
                    e.obj = c;
                }
                else if (e.type == typeof(Material)) e.obj = new Material(Shader.Find(Text(e.fields.GetValueOrDefault("m_Shader"))));
                else if (typeof(Object).IsAssignableFrom(e.type)) e.obj = (Object)Cloner.Create(e.type);
                if (e.obj == null) continue;
                if (e.type.Assembly != s_Engine) Cloner.InitSerializedFields(e.obj);
                if (!(e.obj is Component)) e.obj.name = Text(e.fields.GetValueOrDefault("m_Name")) ?? "";
            }
            Object Resolve(Dictionary<string, object> r, Type type)
            {
                string assetPath = Text(r.GetValueOrDefault("path"));
                int id = Int(r.GetValueOrDefault("fileID"));
                if (string.IsNullOrEmpty(assetPath))
                    return byId.TryGetValue(id, out Entry e) && type.IsInstanceOfType(e.obj) ? e.obj : null;
                if (Text(r.GetValueOrDefault("name")) is string name) return AssetDatabase.LoadAllAssetsAtPath(assetPath).FirstOrDefault(o => o.name == name && type.IsInstanceOfType(o));
                if (id > 1) return AssetDatabase.LoadAllAssetsAtPath(assetPath).ElementAtOrDefault(id - 1);
                return AssetDatabase.LoadAssetAtPath(assetPath, type);
            }
            foreach (Entry e in entries.Where(e => e.obj != null && !(e.obj is GameObject)))
                Assign(e.obj, e.fields, Resolve);
            foreach (Entry e in entries.Where(e => e.obj is ScriptableObject)) ScriptableObject.RunCreationMessages((ScriptableObject)e.obj);
            return entries.Where(e => e.obj != null && (e.obj is GameObject go ? go.transform.parent == null : !(e.obj is Component))).Select(e => e.obj).ToList();
        }

        static void Assign(Object o, Dictionary<string, object> fields, Func<Dictionary<string, object>, Type, Object> resolve)
        {
            if (o is Behaviour b && fields.TryGetValue("m_Enabled", out object enabled)) b.m_Enabled = Int(enabled) != 0;
            if (o is Transform t)
            {
                if (fields.TryGetValue("m_LocalPosition", out object p)) t.m_LocalPosition = (Vector3)Convert(p, typeof(Vector3), resolve);
                if (fields.TryGetValue("m_LocalRotation", out object r)) t.m_LocalRotation = (Quaternion)Convert(r, typeof(Quaternion), resolve);
                if (fields.TryGetValue("m_LocalScale", out object s)) t.m_LocalScale = (Vector3)Convert(s, typeof(Vector3), resolve);
            }
            if (o is Material m)
            {
                void Each(string name, Action<int, object> set)
                {
                    if (fields.TryGetValue(name, out object map) && map is Dictionary<string, object> d)
                        foreach (KeyValuePair<string, object> kv in d) set(Shader.PropertyToID(kv.Key), kv.Value);
                }
                Each("m_Floats", (id, v) => m.m_Props.floats[id] = (float)Convert(v, typeof(float), resolve));
                Each("m_Colors", (id, v) => m.m_Props.colors[id] = (Color)Convert(v, typeof(Color), resolve));
                Each("m_Vectors", (id, v) => m.m_Props.vectors[id] = (Vector4)Convert(v, typeof(Vector4), resolve));
                Each("m_TexEnvs", (id, v) => m.m_Props.textures[id] = (Texture)Convert(v, typeof(Texture), resolve));
                return;
            }
            SetFields(o, SerializedFieldsOf(o.GetType()), fields, resolve);
        }

        static void SetFields(object target, IEnumerable<FieldInfo> fieldInfos, Dictionary<string, object> fields, Func<Dictionary<string, object>, Type, Object> resolve)
        {
            foreach (FieldInfo f in fieldInfos)
                if (fields.TryGetValue(f.Name, out object node) && Writable(f.FieldType))
                    f.SetValue(target, Convert(node, f.FieldType, resolve));
        }

        static object Convert(object node, Type type, Func<Dictionary<string, object>, Type, Object> resolve)
        {
            if (typeof(Object).IsAssignableFrom(type)) return node is Dictionary<string, object> r ? resolve(r, type) : null;
            if (type == typeof(string)) return Text(node) ?? "";
            if (type == typeof(bool)) return Text(node) is string b && (b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase));
            if (type.IsEnum)
                return Text(node) is string en && en.Length > 0 ? (char.IsDigit(en[0]) || en[0] == '-' ? Enum.ToObject(type, long.Parse(en, Inv)) : Enum.Parse(type, en)) : Activator.CreateInstance(type);
            if (type.IsPrimitive) return System.Convert.ChangeType(double.Parse(Text(node) ?? "0", NumberStyles.Float, Inv), type, Inv);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                List<object> items = (node as List<object> ?? new List<object>()).Select(x => Convert(x, et, resolve)).ToList();
                if (type.IsArray)
                {
                    Array a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object x in items) list.Add(x);
                return list;
            }
            object value = Cloner.Create(type);
            if (type.Assembly != s_Engine) Cloner.InitSerializedFields(value);
            if (node is Dictionary<string, object> d)
                SetFields(value, type.Assembly == s_Engine && type.IsValueType
                    ? type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    : SerializedFieldsOf(type), d, resolve);
            return value;
        }

        static string Text(object node) => node as string;
        static int Int(object node) => Text(node) is string s && int.TryParse(s, NumberStyles.Integer, Inv, out int i) ? i : 0;

        // Unity's flow style: {key: value, …}, [value, …], "quoted" or plain scalars.
        static object Parse(string s, ref int i)
        {
            while (i < s.Length && s[i] == ' ') i++;
            if (i >= s.Length) return "";
            if (s[i] == '{' || s[i] == '[')
            {
                bool map = s[i] == '{';
                char close = map ? '}' : ']';
                var d = new Dictionary<string, object>();
                var l = new List<object>();
                i++;
                while (true)
                {
                    while (i < s.Length && (s[i] == ' ' || s[i] == ',')) i++;
                    if (i >= s.Length || s[i] == close) { i++; break; }
                    if (map)
                    {
                        string key = (string)Parse(s, ref i);
                        while (i < s.Length && (s[i] == ' ' || s[i] == ':')) i++;
                        d[key] = Parse(s, ref i);
                    }
                    else l.Add(Parse(s, ref i));
                }
                return map ? d : (object)l;
            }
            int start = i;
            if (s[i] == '"')
            {
                for (i++; i < s.Length && s[i] != '"'; i++) if (s[i] == '\\') i++;
                i++;
                return System.Text.Json.JsonSerializer.Deserialize<string>(s.Substring(start, Math.Min(i, s.Length) - start));
            }
            while (i < s.Length && ",:}]".IndexOf(s[i]) < 0) i++;
            return s.Substring(start, i - start).Trim();
        }
    }
}
