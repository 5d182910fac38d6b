// Stand-in for the Unity editor: Selection (the selected objects; selectionChanged fires on each change).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [Flags]
    public enum SelectionMode { Unfiltered = 0, TopLevel = 1, Deep = 2, ExcludePrefab = 4, Editable = 8, Assets = 16, DeepAssets = 32 }

    public sealed class Selection
    {
        static readonly List<Object> s_Objects = new List<Object>();
        static Object s_Active;

        public static Action selectionChanged;

        static List<Object> Live => s_Objects.Where(o => o != null).ToList();

        static void Set(IEnumerable<Object> objects, Object active)
        {
            List<Object> list = objects.Where(o => o != null).Distinct().ToList();
            if (active == null) active = list.FirstOrDefault();
            if (active != null && !list.Contains(active)) list.Insert(0, active);
            bool same = list.SequenceEqual(Live) && active == s_Active;
            s_Objects.Clear();
            s_Objects.AddRange(list);
            s_Active = active;
            if (same) return;
            selectionChanged?.Invoke();
            EditorWindow.NotifyAll("OnSelectionChange");
        }

        public static Object activeObject
        {
            get => s_Active != null ? s_Active : null;
            set => Set(value != null ? new[] { value } : new Object[0], value);
        }

        public static GameObject activeGameObject
        {
            get => activeObject as GameObject;
            set => activeObject = value;
        }

        // The active object when it is a scene object (not an asset).
        public static Transform activeTransform
        {
            get
            {
                GameObject go = activeGameObject;
                return go != null && !AssetDatabase.Contains(go) ? go.transform : null;
            }
            set => activeObject = value != null ? value.gameObject : null;
        }

        public static Object[] objects
        {
            get => Live.ToArray();
            set => Set(value ?? new Object[0], value != null && value.Length > 0 ? value[0] : null);
        }

        public static GameObject[] gameObjects => Live.OfType<GameObject>().ToArray();

        // Selected scene transforms without those whose parent is selected too.
        public static Transform[] transforms
        {
            get
            {
                List<Transform> all = Live.OfType<GameObject>().Where(g => !AssetDatabase.Contains(g)).Select(g => g.transform).ToList();
                return all.Where(t => !all.Any(o => o != t && t.IsChildOf(o))).ToArray();
            }
        }

        public static EntityId[] entityIds => Live.Select(o => (EntityId)o.GetInstanceID()).ToArray();
        public static int count => Live.Count;

        public static bool Contains(Object obj) => obj != null && Live.Contains(obj);

        /// <summary>
        /// TopLevel and DeepAssets have no effect in this stub, and Editable or ExcludePrefab drop
        /// every asset unless Assets is set, while Unity applies each of these modes on its own.
        /// </summary>
        public static T[] GetFiltered<T>(SelectionMode mode)
        {
            var result = new List<T>();
            foreach (Object o in Live)
            {
                if ((mode & SelectionMode.Assets) != 0 && !AssetDatabase.Contains(o)) continue;
                if ((mode & (SelectionMode.Editable | SelectionMode.ExcludePrefab)) != 0 && AssetDatabase.Contains(o) && (mode & SelectionMode.Assets) == 0) continue;
                if (o is T t) result.Add(t);
                else if (o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)))
                {
                    IEnumerable<Component> comps = (mode & SelectionMode.Deep) != 0 ? go.GetComponentsInChildren(typeof(T), true) : go.GetComponents(typeof(T));
                    result.AddRange(comps.OfType<T>());
                }
            }
            return result.Distinct().ToArray();
        }

        internal static void Reset()
        {
            s_Objects.Clear();
            s_Active = null;
        }
    }
}
