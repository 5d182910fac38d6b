// Stand-in for Unity.Collections and Unity.Jobs: NativeArray over managed memory, jobs run on the calling thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class WriteOnlyAttribute : Attribute { }

    /// An array of T over a managed byte buffer, so views of another element type (Reinterpret) share the data.
    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal byte[] m_Buffer;
        internal int m_Offset;
        internal int m_Length;

        static int Size => Marshal.SizeOf<T>();

        /// <summary>
        /// The allocator is ignored and the memory is a managed array left to the garbage
        /// collector, so an undisposed array does not leak and Allocator.Invalid does not throw as
        /// it does in Unity.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            m_Buffer = new byte[length * Size];
            m_Offset = 0;
            m_Length = length;
        }
        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator) { CopyFrom(array); }
        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator) { CopyFrom(array); }
        internal NativeArray(byte[] buffer, int offset, int length) { m_Buffer = buffer; m_Offset = offset; m_Length = length; }

        Span<T> Span => m_Buffer == null ? Span<T>.Empty : MemoryMarshal.Cast<byte, T>(m_Buffer.AsSpan(m_Offset, m_Length * Size));

        public int Length => m_Length;
        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException("Index " + index + " is out of range of '" + m_Length + "' Length.");
                return Span[index];
            }
            set
            {
                if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException("Index " + index + " is out of range of '" + m_Length + "' Length.");
                Span[index] = value;
            }
        }

        /// <summary>
        /// Only this copy of the struct is cleared: other copies and Reinterpret views still read
        /// the buffer, whereas Unity's safety checks make every copy throw after disposal.
        /// </summary>
        public void Dispose() { m_Buffer = null; m_Length = 0; }
        public void CopyFrom(T[] array) => array.AsSpan().CopyTo(Span);
        public void CopyFrom(NativeArray<T> array) => array.Span.CopyTo(Span);
        public void CopyTo(T[] array) => Span.CopyTo(array);
        public void CopyTo(NativeArray<T> array) => Span.CopyTo(array.Span);
        public T[] ToArray() => Span.ToArray();
        public Span<T> AsSpan() => Span;
        public NativeArray<U> Reinterpret<U>() where U : struct
            => new NativeArray<U>(m_Buffer, m_Offset, m_Length * Size / Marshal.SizeOf<U>());
        public NativeArray<U> Reinterpret<U>(int expectedTypeSize) where U : struct => Reinterpret<U>();

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++) yield return this[i];
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> other) => m_Buffer == other.m_Buffer && m_Offset == other.m_Offset && m_Length == other.m_Length;
        public override bool Equals(object obj) => obj is NativeArray<T> o && Equals(o);
        public override int GetHashCode() => (m_Buffer?.GetHashCode() ?? 0) ^ m_Offset ^ (m_Length << 8);
        public static bool operator ==(NativeArray<T> a, NativeArray<T> b) => a.Equals(b);
        public static bool operator !=(NativeArray<T> a, NativeArray<T> b) => !a.Equals(b);
    }
}

namespace Unity.Jobs
{
    public interface IJobParallelFor { void Execute(int index); }

    public struct JobHandle
    {
        public void Complete() { }
    }

    public static class IJobParallelForExtensions
    {
        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
        }
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            Run(jobData, arrayLength);
            return default;
        }
    }
}
