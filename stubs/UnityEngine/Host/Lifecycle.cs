// Stand-in for the Unity engine: the message dispatch of MonoBehaviours (Awake, OnEnable, OnDisable, OnDestroy...). Internal.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine.Host
{
    /// <summary>
    /// Dispatches MonoBehaviour messages by reflection, caching lookups per type, name and
    /// parameter count, and drives the lifecycle: Awake once, then OnEnable while the object is
    /// active in the hierarchy, OnDisable on deactivation and OnDestroy on destruction. Destroying
    /// a GameObject first disables every behaviour in it and its descendants, then sends OnDestroy
    /// and detaches it from its parent or scene. It then stops coroutines and invokes and cancels
    /// destroy tokens before marking everything destroyed.
    /// </summary>
    internal static class Lifecycle
    {
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
        static readonly ConcurrentDictionary<Type, bool> s_EditMode = new ConcurrentDictionary<Type, bool>();
        static readonly ConcurrentDictionary<Type, int> s_Order = new ConcurrentDictionary<Type, int>();
        static readonly ConditionalWeakTable<MonoBehaviour, CancellationTokenSource> s_DestroyTokens = new ConditionalWeakTable<MonoBehaviour, CancellationTokenSource>();

        // Finds a message method by name on the type or its base types (private, protected or public), with paramCount
        // parameters (-1: any count up to 1).
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            return s_Methods.GetOrAdd((type, name, paramCount), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != key.Item2 || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        if (key.Item3 < 0 ? n <= 1 : n == key.Item3) return m;
                    }
                }
                return null;
            });
        }

        internal static bool RunsInEditMode(Type t) => s_EditMode.GetOrAdd(t, x =>
            Attribute.IsDefined(x, typeof(ExecuteInEditMode), true) || Attribute.IsDefined(x, typeof(ExecuteAlways), true));

        internal static bool CanRun(MonoBehaviour mb) => Application.isPlaying || RunsInEditMode(mb.GetType());

        /// <summary>
        /// In this stub, only the DefaultExecutionOrder attribute sets the order, and the default
        /// is 0. Unity also takes orders from the project's Script Execution Order settings.
        /// </summary>
        internal static int ExecutionOrder(Type t) => s_Order.GetOrAdd(t, x =>
            ((DefaultExecutionOrder)Attribute.GetCustomAttribute(x, typeof(DefaultExecutionOrder), true))?.order ?? 0);

        // Calls a parameterless message; returns what it returned (null if absent).
        internal static object Call(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, 0);
            if (m == null) return null;
            try
            {
                return m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
            }
            return null;
        }

        internal static void CallWith(MonoBehaviour mb, string message, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, 1);
            if (m == null) return;
            try
            {
                m.Invoke(mb, new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
            }
        }

        internal static bool SendMessageTo(MonoBehaviour mb, string methodName, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), methodName, -1);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            try
            {
                object r = m.Invoke(mb, args);
                if (r is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
            }
            return true;
        }

        // Awake (once) then OnEnable, if the behaviour may run now.
        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !CanRun(mb) || !mb.m_GameObject.activeInHierarchy) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (!mb.m_Destroyed && mb.m_Enabled && !mb.m_OnEnableCalled && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) Activate(mb);
        }

        internal static void OnBecameActive(GameObject go)
        {
            foreach (GameObject g in go.SelfAndDescendants(false).ToList())
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) Activate(mb);
        }

        internal static void OnBecameInactive(GameObject go)
        {
            foreach (GameObject g in go.SelfAndDescendants(true).ToList())
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        Deactivate(mb);
                        mb.StopAllCoroutines();
                    }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject == null) return;
            if (mb.m_Enabled) Activate(mb);
            else Deactivate(mb);
        }

        internal static void NotifyParentChanged(Transform t)
        {
            foreach (GameObject g in t.m_GameObject.SelfAndDescendants(true).ToList())
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && CanRun(mb)) Call(mb, "OnTransformParentChanged");
            if (t.m_Parent != null)
                foreach (Component c in t.m_Parent.m_GameObject.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && CanRun(mb)) Call(mb, "OnTransformChildrenChanged");
        }

        static void Teardown(MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            mb.CancelInvoke();
            if (s_DestroyTokens.TryGetValue(mb, out CancellationTokenSource cts))
            {
                try { cts.Cancel(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                Teardown(mb);
            }
            c.m_GameObject?.RemoveComponent(c);
            c.MarkDestroyed();
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            List<GameObject> all = go.SelfAndDescendants(true).ToList();
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) Deactivate(mb);
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                    {
                        mb.m_Awoken = false;
                        Call(mb, "OnDestroy");
                    }
            if (go.m_Destroyed) return;
            Transform t = go.m_Transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else go.m_Scene?.roots.Remove(go);
            go.m_Scene = null;
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb) Teardown(mb);
                    c.MarkDestroyed();
                }
                g.MarkDestroyed();
            }
        }

        internal static CancellationToken DestroyToken(MonoBehaviour mb)
        {
            CancellationTokenSource cts = s_DestroyTokens.GetValue(mb, _ => new CancellationTokenSource());
            if (mb.m_Destroyed) cts.Cancel();
            return cts.Token;
        }

        internal static void ResetState(MonoBehaviour mb)
        {
            mb.m_Awoken = false;
            mb.m_OnEnableCalled = false;
            mb.m_Started = false;
            mb.m_Coroutines.Clear();
            mb.m_Invokes.Clear();
        }
    }
}
