// Stand-in for the Unity engine: JsonUtility (public and [SerializeField] fields, Unity's serialization rules), on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Serializes objects to JSON and reads them back with reflection over System.Text.Json. Fields
    /// picks the instance fields to use, walking from the highest base type below the engine's own
    /// bases down to the type itself. WriteObject and WriteValue recurse through those fields: a
    /// null string is written as an empty string, a null object reference as instanceID 0, and a
    /// null nested object as a fresh default instance. Deeper than about ten levels, the writer
    /// emits null instead. FromJson creates an instance through Cloner and then overwrites it in
    /// place; ReadInto and ReadValue assign only the fields present in the JSON.
    /// ISerializationCallbackReceiver hooks run before writing and after reading.
    /// </summary>
    public static class JsonUtility
    {
        const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsArray || t.IsEnum)
                throw new ArgumentException("JSON must represent an object type.");
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj, 0);
            string s = Encoding.UTF8.GetString(ms.ToArray());
            // Utf8JsonWriter indents by two spaces; doubling each pair gives the four-space
            // indentation that Unity's prettyPrint output uses.
            return prettyPrint ? s.Replace("  ", "    ") : s;
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object o = Cloner.Create(type);
            FromJsonOverwrite(json, o, ref o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            FromJsonOverwrite(json, objectToOverwrite, ref objectToOverwrite);
        }
        static void FromJsonOverwrite(string json, object target, ref object boxed)
        {
            if (string.IsNullOrEmpty(json)) return;
            using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: the root must be an object.");
            ReadInto(doc.RootElement, boxed, 0);
            (boxed as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var stack = new Stack<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component)
                                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                stack.Push(t);
            bool engineStruct = type.IsValueType && type.Assembly == typeof(Object).Assembly;
            foreach (Type t in stack)
                foreach (FieldInfo f in t.GetFields(kFields))
                    if (!f.IsStatic && !f.IsLiteral && (engineStruct || Cloner.IsSerialized(f))) yield return f;
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type declared, int depth)
        {
            switch (v)
            {
                case null:
                    if (declared == typeof(string)) w.WriteStringValue(string.Empty);
                    else if (typeof(Object).IsAssignableFrom(declared)) { w.WriteStartObject(); w.WriteNumber("instanceID", 0); w.WriteEndObject(); }
                    else if (declared.IsArray || (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))) { w.WriteStartArray(); w.WriteEndArray(); }
                    else if (depth < 10 && !declared.IsAbstract && !declared.IsInterface) WriteObject(w, Cloner.Create(declared), depth);
                    else w.WriteNullValue();
                    return;
                case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e, CultureInfo.InvariantCulture)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case char c: w.WriteNumberValue((int)c); return;
                case ulong ul: w.WriteNumberValue(ul); return;
                case IConvertible when v.GetType().IsPrimitive: w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return;
                case IList list:
                {
                    Type et = declared.IsArray ? declared.GetElementType() : declared.IsGenericType ? declared.GetGenericArguments()[0] : typeof(object);
                    w.WriteStartArray();
                    foreach (object item in list) WriteValue(w, item, et, depth + 1);
                    w.WriteEndArray();
                    return;
                }
                default:
                    if (depth > 10) { w.WriteNullValue(); return; }
                    WriteObject(w, v, depth);
                    return;
            }
        }

        static void ReadInto(JsonElement e, object target, int depth)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (!e.TryGetProperty(f.Name, out JsonElement pe)) continue;
                object current = f.GetValue(target);
                f.SetValue(target, ReadValue(pe, f.FieldType, current, depth + 1));
            }
        }

        static object ReadValue(JsonElement e, Type t, object current, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("instanceID", out JsonElement id))
                {
                    int iid = id.GetInt32();
                    foreach (Object o in Object.LiveObjects()) if (o.GetInstanceID() == iid && t.IsInstanceOfType(o)) return o;
                }
                return null;
            }
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (t.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.String && Enum.TryParse(t, e.GetString(), true, out object ev)) return ev;
                return Enum.ToObject(t, e.ValueKind == JsonValueKind.Number ? e.GetInt64() : 0);
            }
            if (t.IsPrimitive)
            {
                if (e.ValueKind != JsonValueKind.Number) return current ?? Activator.CreateInstance(t);
                if (t == typeof(float)) return (float)e.GetDouble();
                if (t == typeof(double)) return e.GetDouble();
                if (t == typeof(ulong)) return e.GetUInt64();
                if (t == typeof(char)) return (char)e.GetInt32();
                return Convert.ChangeType(e.GetDecimal(), t, CultureInfo.InvariantCulture);
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                if (e.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in e.EnumerateArray()) items.Add(ReadValue(item, et, null, depth + 1));
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(t);
                foreach (object item in items) l.Add(item);
                return l;
            }
            if (e.ValueKind != JsonValueKind.Object || depth > 10) return current;
            object target = current ?? Cloner.Create(t);
            ReadInto(e, target, depth);
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }
    }
}
