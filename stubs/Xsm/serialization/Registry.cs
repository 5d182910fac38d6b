// Stands in for Registry of the server maker's serialization library (xsm.serialization.msgpack): the
// serializers by type, used for the stream form (fields of generated types, call arguments and results).
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MessagePack;

namespace xsm.serialization.msgpack
{
    public static class Registry
    {
        private static readonly Dictionary<Type, object> s_serializers = new Dictionary<Type, object>();

        static Registry()
        {
            Register<bool>(new Primitive<bool>((ref MessagePackWriter w, bool v) => w.Write(v), (ref MessagePackReader r) => r.ReadBoolean()));
            Register<int>(new Primitive<int>((ref MessagePackWriter w, int v) => w.Write(v), (ref MessagePackReader r) => r.ReadInt32()));
            Register<uint>(new Primitive<uint>((ref MessagePackWriter w, uint v) => w.Write(v), (ref MessagePackReader r) => r.ReadUInt32()));
            Register<long>(new Primitive<long>((ref MessagePackWriter w, long v) => w.Write(v), (ref MessagePackReader r) => r.ReadInt64()));
            Register<float>(new Primitive<float>((ref MessagePackWriter w, float v) => w.Write(v), (ref MessagePackReader r) => r.ReadSingle()));
            Register<double>(new Primitive<double>((ref MessagePackWriter w, double v) => w.Write(v), (ref MessagePackReader r) => r.ReadDouble()));
            Register<string>(new Primitive<string>((ref MessagePackWriter w, string v) => w.Write(v ?? ""), (ref MessagePackReader r) => r.ReadString() ?? "", () => ""));
            Register<byte[]>(new Primitive<byte[]>((ref MessagePackWriter w, byte[] v) => w.Write(v), (ref MessagePackReader r) => r.ReadBytes() is ReadOnlySequence<byte> b ? b.ToArray() : null, () => new byte[0]));
        }

        public static void Register<T>(ISerializer<T> serializer)
        {
            lock (s_serializers)
                s_serializers[typeof(T)] = serializer;
        }

        public static bool IsRegistered(Type type)
        {
            lock (s_serializers)
                return s_serializers.ContainsKey(type);
        }

        public static void Write<T>(Stream dest, T value)
        {
            Get<T>().Write(dest, value);
        }

        /// <summary>Reads into value; a null value of a class type is first made from the serializer's default.</summary>
        public static void Read<T>(Stream src, ref T value)
        {
            var s = Get<T>();
            if (value == null)
                value = s.DefaultValue();
            s.Read(src, ref value);
        }

        /// <summary>The out form some generated files use (C# can't overload on ref/out alone, hence the unused last parameter).</summary>
        public static void Read<T>(Stream src, out T value, bool outForm = true)
        {
            value = default(T);
            Read(src, ref value);
        }

        /// <summary>An enum goes as its int value.</summary>
        public static void WriteEnum<T>(Stream dest, T value) where T : struct, Enum
        {
            int v = Convert.ToInt32(value);
            Pack.ToStream(dest, (ref MessagePackWriter w) => w.Write(v));
        }

        public static void ReadEnum<T>(Stream src, ref T value) where T : struct, Enum
        {
            int v = Pack.FromStream(src, (ref MessagePackReader r) => r.ReadInt32());
            value = (T)Enum.ToObject(typeof(T), v);
        }

        /// <summary>The out form (see Read).</summary>
        public static void ReadEnum<T>(Stream src, out T value, bool outForm = true) where T : struct, Enum
        {
            value = default(T);
            ReadEnum(src, ref value);
        }

        /// <summary>
        /// The serializer of T: a registered one; else, for an enum, its int form; for XSMList&lt;U&gt;, an
        /// array of U; else the generated class implementing ISerializer&lt;T&gt; found among the loaded
        /// assemblies (registered on first use).
        /// </summary>
        private static ISerializer<T> Get<T>()
        {
            Type t = typeof(T);
            lock (s_serializers)
            {
                if (s_serializers.TryGetValue(t, out object found))
                    return (ISerializer<T>)found;
            }
            object s = null;
            if (t.IsEnum)
                s = Activator.CreateInstance(typeof(EnumSerializer<>).MakeGenericType(t));
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(XSMList<>))
                s = Activator.CreateInstance(typeof(ListSerializer<>).MakeGenericType(t.GetGenericArguments()[0]));
            else
                s = FindGenerated(typeof(ISerializer<T>));
            if (s == null)
                throw new InvalidOperationException("no msgpack serializer registered for " + t.FullName);
            lock (s_serializers)
                s_serializers[t] = s;
            return (ISerializer<T>)s;
        }

        private static object FindGenerated(Type serializerInterface)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (var type in types)
                {
                    if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                        && serializerInterface.IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                        return Activator.CreateInstance(type);
                }
            }
            return null;
        }

        private delegate void WriteValue<T>(ref MessagePackWriter writer, T value);

        private class Primitive<T> : ISerializer<T>
        {
            private readonly WriteValue<T> m_write;
            private readonly ReadFunc<T> m_read;
            private readonly Func<T> m_default;

            public Primitive(WriteValue<T> write, ReadFunc<T> read, Func<T> defaultValue = null)
            {
                m_write = write;
                m_read = read;
                m_default = defaultValue ?? (() => default(T));
            }

            public void Write(Stream dest, T value) { Pack.ToStream(dest, (ref MessagePackWriter w) => m_write(ref w, value)); }
            public void Read(Stream src, ref T value) { value = Pack.FromStream(src, m_read); }
            public T DefaultValue() { return m_default(); }
        }

        private class EnumSerializer<T> : ISerializer<T> where T : struct, Enum
        {
            public void Write(Stream dest, T value) { WriteEnum(dest, value); }
            public void Read(Stream src, ref T value) { ReadEnum(src, ref value); }
            public T DefaultValue() { return default(T); }
        }

        /// <summary>An XSMList goes as a msgpack array of its elements.</summary>
        private class ListSerializer<U> : ISerializer<XSMList<U>>
        {
            public void Write(Stream dest, XSMList<U> value)
            {
                int n = value == null ? 0 : value.Count;
                xsm_headers.WriteArrayHeader(n, dest);
                for (int i = 0; i < n; i++)
                    Registry.Write(dest, value[i]);
            }

            public void Read(Stream src, ref XSMList<U> value)
            {
                int n = xsm_headers.ReadArrayHeader(src);
                if (value == null) value = new XSMList<U>(n);
                if (value.Capacity < n) value.Capacity = n;
                value.Count = n;
                for (int i = 0; i < n; i++)
                {
                    U item = value.Data[i];
                    Registry.Read(src, ref item);
                    value.Data[i] = item;
                }
            }

            public XSMList<U> DefaultValue() { return new XSMList<U>(); }
        }
    }
}
