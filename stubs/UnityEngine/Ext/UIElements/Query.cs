// Stand-in for the Unity UI Toolkit package (UnityEngine.UIElements): UQuery (Q, Query) searching the element tree by type, name and class.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement m_Root;
        readonly string m_Name;
        readonly string[] m_Classes;
        readonly Func<T, bool> m_Where;

        public UQueryBuilder(VisualElement visualElement) : this(visualElement, null, null, null) { }

        internal UQueryBuilder(VisualElement root, string name, string[] classes, Func<T, bool> where)
        {
            m_Root = root;
            m_Name = name;
            m_Classes = classes;
            m_Where = where;
        }

        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate)
        {
            Func<T, bool> previous = m_Where;
            return new UQueryBuilder<T>(m_Root, m_Name, m_Classes,
                previous == null ? selectorPredicate : e => previous(e) && selectorPredicate(e));
        }

        // Depth-first, the root first, children in order.
        IEnumerable<T> Matches()
        {
            if (m_Root == null) yield break;
            var stack = new Stack<VisualElement>();
            stack.Push(m_Root);
            while (stack.Count > 0)
            {
                VisualElement e = stack.Pop();
                if (e is T t && Match(t)) yield return t;
                for (int i = e.hierarchy.childCount - 1; i >= 0; i--) stack.Push(e.hierarchy[i]);
            }
        }

        bool Match(T e)
        {
            if (!string.IsNullOrEmpty(m_Name) && e.name != m_Name) return false;
            if (m_Classes != null)
                foreach (string c in m_Classes)
                    if (!string.IsNullOrEmpty(c) && !e.ClassListContains(c)) return false;
            return m_Where == null || m_Where(e);
        }

        public T First() => Matches().FirstOrDefault();
        public List<T> ToList() => Matches().ToList();

        public void ForEach(Action<T> funcCall)
        {
            foreach (T e in Matches().ToList()) funcCall(e);
        }

        public static implicit operator T(UQueryBuilder<T> s) => s.First();
    }

    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement =>
            e.Query<T>(name, classes).First();

        public static T Q<T>(this VisualElement e, string name, string className) where T : VisualElement =>
            e.Query<T>(name, className).First();

        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) =>
            e.Query<VisualElement>(name, classes).First();

        public static VisualElement Q(this VisualElement e, string name, string className) =>
            e.Query<VisualElement>(name, className).First();

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) =>
            e.Query<VisualElement>(name, classes);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            return new UQueryBuilder<T>(e, name, classes, null);
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name, string className) where T : VisualElement =>
            e.Query<T>(name, className == null ? null : new[] { className });
    }
}
