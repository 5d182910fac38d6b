// Stand-in for the Unity editor: Undo (records and makes the change; groups of operations with their names; undo and redo of recorded state).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    // The state of an object as the undo system keeps it: its serialized data (transforms: local pose and parent).
    internal sealed class UndoSnapshot
    {
        public Object target;
        readonly List<(FieldInfo, object)> m_Fields = new List<(FieldInfo, object)>();
        string m_Name;
        bool m_Enabled, m_Active;
        Vector3 m_Pos, m_Scale;
        Quaternion m_Rot;
        Transform m_Parent;
        int m_Sibling, m_Layer;
        string m_Tag;

        static bool IsBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(EditorWindow) || t == typeof(Editor);

        /// <summary>
        /// Every instance field declared below the engine base types is copied, including private
        /// and [NonSerialized] ones; readonly fields are skipped. Unity records only an object's
        /// serialized data.
        /// </summary>
        public static UndoSnapshot Take(Object o)
        {
            var s = new UndoSnapshot { target = o, m_Name = o.name };
            switch (o)
            {
                case Transform t:
                    s.m_Pos = t.localPosition; s.m_Rot = t.localRotation; s.m_Scale = t.localScale; s.m_Parent = t.parent; s.m_Sibling = t.GetSiblingIndex();
                    break;
                case GameObject go:
                    s.m_Active = go.activeSelf; s.m_Tag = go.tag; s.m_Layer = go.layer;
                    break;
                case Behaviour b:
                    s.m_Enabled = b.enabled;
                    break;
            }
            for (Type t = o.GetType(); t != null && !IsBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral) s.m_Fields.Add((f, SerializedAccess.CloneValue(f.GetValue(o))));
            return s;
        }

        // The recorded data onto another object of the same type (a pasted component).
        public void RestoreFieldsTo(Object other)
        {
            foreach ((FieldInfo f, object v) in m_Fields) f.SetValue(other, SerializedAccess.CloneValue(v));
            if (other is Behaviour b && target is Behaviour) b.enabled = m_Enabled;
        }

        public void Restore()
        {
            if (target == null) return;
            foreach ((FieldInfo f, object v) in m_Fields) f.SetValue(target, SerializedAccess.CloneValue(v));
            target.name = m_Name;
            switch (target)
            {
                case Transform t:
                    if (t.parent != m_Parent && (m_Parent == null || m_Parent)) t.SetParent(m_Parent, false);
                    t.SetSiblingIndex(m_Sibling);
                    t.localPosition = m_Pos; t.localRotation = m_Rot; t.localScale = m_Scale;
                    break;
                case GameObject go:
                    go.tag = m_Tag; go.layer = m_Layer; go.SetActive(m_Active);
                    break;
                case Behaviour b:
                    b.enabled = m_Enabled;
                    break;
            }
        }
    }

    // One recorded operation: how to undo it and (where the state is still there) redo it.
    internal sealed class UndoOperation
    {
        public string name;
        public string kind;
        public Object target;
        public UndoSnapshot before, after;

        public override string ToString() => kind + " " + (target != null ? target.name : "(destroyed)") + " (" + name + ")";
    }

    internal sealed class UndoGroup
    {
        public int index;
        public string name;
        public readonly List<UndoOperation> operations = new List<UndoOperation>();
        public string DisplayName => !string.IsNullOrEmpty(name) ? name : operations.Select(o => o.name).FirstOrDefault() ?? "";
    }

    public class Undo
    {
        public delegate void UndoRedoCallback();

        public static UndoRedoCallback undoRedoPerformed;

        static readonly List<UndoGroup> s_Groups = new List<UndoGroup>();
        static readonly List<UndoGroup> s_Redo = new List<UndoGroup>();
        static int s_Current;
        static string s_CurrentName;

        internal static IReadOnlyList<UndoGroup> Groups => s_Groups;

        static void Add(UndoOperation op)
        {
            UndoGroup g = s_Groups.LastOrDefault();
            if (g == null || g.index != s_Current)
            {
                g = new UndoGroup { index = s_Current, name = s_CurrentName };
                s_Groups.Add(g);
            }
            g.operations.Add(op);
            s_Redo.Clear();
        }

        internal static void RegisterSnapshots(UndoSnapshot[] before, string name)
        {
            foreach (UndoSnapshot s in before) Add(new UndoOperation { kind = "Modify", name = name, target = s.target, before = s });
        }

        // ---- recording ----
        public static void RecordObject(Object objectToUndo, string name)
        {
            if (objectToUndo == null) return;
            Add(new UndoOperation { kind = "Modify", name = name, target = objectToUndo, before = UndoSnapshot.Take(objectToUndo) });
            EditorUtility.SetDirty(objectToUndo);
        }

        public static void RecordObjects(Object[] objectsToUndo, string name)
        {
            foreach (Object o in objectsToUndo) RecordObject(o, name);
        }

        public static void RegisterCompleteObjectUndo(Object objectToUndo, string name) => RecordObject(objectToUndo, name);

        public static void RegisterCreatedObjectUndo(Object objectToUndo, string name)
        {
            if (objectToUndo == null) return;
            Add(new UndoOperation { kind = "Create", name = name, target = objectToUndo });
            if (objectToUndo is GameObject go)
            {
                ObjectChangeEvents.Created(go);
                EditorApplication.MarkHierarchyChanged();
            }
        }

        public static Component AddComponent(GameObject gameObject, Type type)
        {
            Component c = gameObject.AddComponent(type);
            if (c != null) Add(new UndoOperation { kind = "Create", name = "Add " + type.Name, target = c });
            if (!Application.isPlaying) EditorReflection.CallMessage(c, "Reset"); // the editor resets a component it adds in edit mode
            (c as ISerializationCallbackReceiver)?.OnBeforeSerialize(); // and serializes it, as it records it for undo
            return c;
        }

        public static T AddComponent<T>(GameObject gameObject) where T : Component => (T)AddComponent(gameObject, typeof(T));

        public static void DestroyObjectImmediate(Object objectToUndo)
        {
            if (objectToUndo == null) return;
            Add(new UndoOperation { kind = "Destroy", name = "Destroy " + objectToUndo.name, target = objectToUndo });
            Object.DestroyImmediate(objectToUndo);
            EditorApplication.MarkHierarchyChanged();
        }

        public static void SetTransformParent(Transform transform, Transform newParent, string name)
        {
            Add(new UndoOperation { kind = "Modify", name = name, target = transform, before = UndoSnapshot.Take(transform) });
            transform.SetParent(newParent, true);
            EditorApplication.MarkHierarchyChanged();
        }

        // ---- groups ----
        public static int GetCurrentGroup() => s_Current;
        public static string GetCurrentGroupName() => s_Groups.LastOrDefault(g => g.index == s_Current)?.DisplayName ?? s_CurrentName ?? "";

        public static void IncrementCurrentGroup()
        {
            s_Current++;
            s_CurrentName = null;
        }

        public static void SetCurrentGroupName(string name)
        {
            s_CurrentName = name;
            UndoGroup g = s_Groups.LastOrDefault();
            if (g != null && g.index == s_Current) g.name = name;
        }

        // Everything recorded since groupIndex becomes one undo step.
        public static void CollapseUndoOperations(int groupIndex)
        {
            List<UndoGroup> later = s_Groups.Where(g => g.index >= groupIndex).ToList();
            if (later.Count < 2) return;
            UndoGroup first = later[0];
            string name = later.Last().name ?? first.name;
            foreach (UndoGroup g in later.Skip(1))
            {
                first.operations.AddRange(g.operations);
                s_Groups.Remove(g);
            }
            first.name = name;
            first.index = s_Current;
        }

        public static void RevertAllDownToGroup(int group)
        {
            while (s_Groups.Count > 0 && s_Groups.Last().index >= group)
            {
                UndoGroup g = s_Groups.Last();
                s_Groups.RemoveAt(s_Groups.Count - 1);
                Revert(g);
            }
            undoRedoPerformed?.Invoke();
        }

        // ---- undo / redo ----
        public static void PerformUndo()
        {
            UndoGroup g = s_Groups.LastOrDefault();
            if (g == null) return;
            s_Groups.RemoveAt(s_Groups.Count - 1);
            Revert(g);
            s_Redo.Add(g);
            IncrementCurrentGroup();
            undoRedoPerformed?.Invoke();
        }

        /// <summary>
        /// Only Modify operations are redone here, from the state captured when they were undone.
        /// Created or destroyed objects are not made again, while Unity's redo restores them.
        /// </summary>
        public static void PerformRedo()
        {
            UndoGroup g = s_Redo.LastOrDefault();
            if (g == null) return;
            s_Redo.RemoveAt(s_Redo.Count - 1);
            foreach (UndoOperation op in g.operations)
            {
                if (op.kind == "Modify" && op.after != null) op.after.Restore();
                else if (op.kind != "Modify") Debug.Log("Undo: cannot redo '" + op.name + "' (" + op.kind + ")");
            }
            s_Groups.Add(g);
            IncrementCurrentGroup();
            undoRedoPerformed?.Invoke();
        }

        static void Revert(UndoGroup g)
        {
            for (int i = g.operations.Count - 1; i >= 0; i--)
            {
                UndoOperation op = g.operations[i];
                switch (op.kind)
                {
                    case "Modify":
                        if (op.target == null) break;
                        op.after = UndoSnapshot.Take(op.target);
                        op.before.Restore();
                        break;
                    case "Create":
                        if (op.target != null) Object.DestroyImmediate(op.target);
                        break;
                    // Undoing a destroy only logs a message in this stub, while Unity brings the
                    // destroyed object back.
                    case "Destroy":
                        Debug.Log("Undo: cannot restore the destroyed object of '" + op.name + "'");
                        break;
                }
            }
        }

        internal static void Reset()
        {
            s_Groups.Clear();
            s_Redo.Clear();
            s_Current = 0;
            s_CurrentName = null;
        }
    }
}
