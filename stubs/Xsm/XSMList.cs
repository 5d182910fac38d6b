// Stands in for XSMList<T> of the server maker's SDK: a list over a growable array that the generated
// deserializers fill in place (Capacity and Count are set by them, Data gives the backing array).
using System;
using System.Collections;
using System.Collections.Generic;

public class XSMList<T> : IEnumerable<T>
{
    private T[] m_data;
    private int m_count;

    public XSMList() : this(0) { }

    /// <summary>An empty list with room for n elements; [i] can be assigned for i below n before Count is set.</summary>
    public XSMList(int n)
    {
        m_data = new T[Math.Max(n, 0)];
        m_count = 0;
    }

    /// <summary>The backing array; its length is the Capacity, the first Count elements are the list.</summary>
    public T[] Data { get { return m_data; } }

    public int Count
    {
        get { return m_count; }
        set
        {
            if (value < 0) throw new ArgumentOutOfRangeException("value");
            if (value > m_data.Length) Capacity = value;
            m_count = value;
        }
    }

    public int Capacity
    {
        get { return m_data.Length; }
        set
        {
            if (value < m_count) throw new ArgumentOutOfRangeException("value", "capacity below count");
            if (value != m_data.Length) Array.Resize(ref m_data, value);
        }
    }

    /// <summary>Reaches any slot of the backing array (below Capacity), as the deserializers fill new slots before setting Count.</summary>
    public T this[int i]
    {
        get { return m_data[i]; }
        set { m_data[i] = value; }
    }

    public void Add(T item)
    {
        if (m_count == m_data.Length) Capacity = Math.Max(4, m_data.Length * 2);
        m_data[m_count++] = item;
    }

    /// <summary>A copy of the Count elements.</summary>
    public T[] ToArray()
    {
        T[] a = new T[m_count];
        Array.Copy(m_data, a, m_count);
        return a;
    }

    /// <summary>Empties the list (the capacity stays).</summary>
    public void Clear()
    {
        Array.Clear(m_data, 0, m_count);
        m_count = 0;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < m_count; i++) yield return m_data[i];
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
