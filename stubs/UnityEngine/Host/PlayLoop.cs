// Stand-in for the Unity engine: the player loop that the host (stubs/UnityHost) and the tests drive. Not a Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.Host
{
    public static class PlayLoop
    {
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly List<(SceneData scene, List<GameObject> roots)> s_Backup = new List<(SceneData, List<GameObject>)>();
        static readonly Dictionary<Object, Object> s_BackupOf = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        static SynchronizationContext s_Previous;
        static bool s_Restore;

        /// Makes the calling thread the main thread and installs Context on it (as Unity's editor has one in edit mode too);
        /// EnterPlayMode does this; the host may call it at start so edit-mode awaits come back to the main thread.
        public static void InstallMainThreadContext()
        {
            if (SynchronizationContext.Current != Context) s_Previous = SynchronizationContext.Current;
            Context.SetMainThread();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static bool IsPlaying => Application.isPlaying;

        /// The main-thread context: continuations posted to it run in Pump().
        public static MainThreadContext Context { get; private set; } = new MainThreadContext();

        public static void EnterPlayMode()
        {
            if (Application.isPlaying) return;
            s_Restore = SynchronizationContext.Current != Context;
            InstallMainThreadContext();
            s_Backup.Clear();
            s_BackupOf.Clear();
            foreach (SceneData s in SceneManager.LoadedSceneData().Where(s => !s.isDontDestroyOnLoad).ToList())
                s_Backup.Add((s, Cloner.Backup(s.roots.Where(r => !r.m_Destroyed && !DontSave(r)).ToList(), s_BackupOf)));
            foreach (MonoBehaviour mb in AllBehaviours(true))
            {
                Lifecycle.Deactivate(mb);
                Lifecycle.ResetState(mb);
            }
            Time.ResetForPlay();
            Triggers.Reset();
            Application.SetPlaying(true);

            RunRuntimeInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
            RunRuntimeInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunRuntimeInitializers(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunRuntimeInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            // Entering play mode serializes the edited scene and reads it back, as the editor does.
            foreach (SceneData s in SceneManager.LoadedSceneData().ToList())
                foreach (MonoBehaviour mb in s.roots.ToList().SelectMany(root => root.SelfAndDescendants(true).ToList())
                             .SelectMany(g => g.m_Components.OfType<MonoBehaviour>().ToList()))
                {
                    (mb as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                    Cloner.InitSerializedFields(mb);
                    (mb as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
            // The objects of a loaded scene wake in script execution order ([DefaultExecutionOrder]), then hierarchy order.
            List<MonoBehaviour> loaded = SceneManager.LoadedSceneData().ToList().SelectMany(s => s.roots.ToList())
                .Where(root => !root.m_Destroyed && root.m_ActiveSelf)
                .SelectMany(root => root.SelfAndDescendants(false).ToList()).SelectMany(g => g.m_Components.OfType<MonoBehaviour>().ToList())
                .OrderBy(mb => Lifecycle.ExecutionOrder(mb.GetType())).ToList();
            foreach (MonoBehaviour mb in loaded)
                Lifecycle.Activate(mb);
            foreach (SceneData s in SceneManager.LoadedSceneData().Where(s => !s.isDontDestroyOnLoad).ToList())
                SceneManager.RaiseSceneLoaded(s, LoadSceneMode.Single);
            RunRuntimeInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Frame()
        {
            if (!Application.isPlaying) EnterPlayMode();
            InputState.BeginFrame();
            InputSystem.InputSystem.Update();
            List<MonoBehaviour> list = AllBehaviours(false);

            foreach (MonoBehaviour mb in list)
            {
                if (mb.m_Destroyed || mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                if (Lifecycle.Call(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
            }

            Time.BeginFixedStep();
            foreach (MonoBehaviour mb in list)
                if (Runs(mb)) Lifecycle.Call(mb, "FixedUpdate");
            Triggers.Step();
            StepCoroutines(list, CoroutineWait.Phase.FixedUpdate);
            Time.EndFixedStep();

            foreach (MonoBehaviour mb in list)
                if (Runs(mb)) Lifecycle.Call(mb, "Update");
            StepCoroutines(list, CoroutineWait.Phase.Update);
            RunInvokes(list);

            foreach (MonoBehaviour mb in list)
                if (Runs(mb)) Lifecycle.Call(mb, "LateUpdate");
            SendGuiEvents(list);

            ProcessDestroys(false);
            StepCoroutines(list, CoroutineWait.Phase.EndOfFrame);
            Pump();
            ProcessDestroys(false);
            InputState.EndFrame();
            Time.EndFrame();
        }

        /// The object put back on leaving play mode for this edit-mode object (the editor keeps its selection so), else null.
        public static Object Restored(Object original) => !ReferenceEquals(original, null) && s_BackupOf.TryGetValue(original, out Object copy) && !copy.m_Destroyed ? copy : null;

        /// Runs the queued main-thread continuations (SynchronizationContext posts).
        public static void Pump() => Context.Pump();

        public static void ExitPlayMode()
        {
            if (!Application.isPlaying) return;
            foreach (MonoBehaviour mb in AllBehaviours(false))
                if (!mb.m_Destroyed) Lifecycle.Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            ProcessDestroys(true);
            List<MonoBehaviour> all = AllBehaviours(true);
            foreach (MonoBehaviour mb in all) Lifecycle.Deactivate(mb);
            foreach (MonoBehaviour mb in all)
                if (mb.m_Awoken && !mb.m_Destroyed) Lifecycle.Call(mb, "OnDestroy");
            foreach (MonoBehaviour mb in all) Lifecycle.ResetState(mb);
            Pump();
            Application.SetPlaying(false);
            RestoreScenes();
            if (s_Restore && SynchronizationContext.Current == Context) SynchronizationContext.SetSynchronizationContext(s_Previous);
        }

        /// Destroys every object, clears the scenes, Time, input and Application.isPlaying, and gives the next world its own main-thread context (between test cases).
        public static void ResetWorld()
        {
            s_PendingDestroy.Clear();
            s_Backup.Clear();
            s_BackupOf.Clear();
            foreach (Object o in Object.LiveObjects()) o.MarkDestroyed();
            SceneManager.ResetScenes();
            Time.ResetForPlay();
            Triggers.Reset();
            InputState.Reset();
            HostXr.Disconnect();
            InputSystem.InputSystem.ResetActions();
            Context.Clear();
            Application.SetPlaying(false);
            if (SynchronizationContext.Current == Context) SynchronizationContext.SetSynchronizationContext(s_Previous);
            Context = new MainThreadContext(); // what the last world's awaits post later (after a delay, a server's reply) goes to the old one, which drops it
        }

        // An editor object kept out of the scene file (the scene view's camera, previews) lives on through play mode.
        static bool DontSave(GameObject root) => (root.hideFlags & HideFlags.DontSaveInEditor) != 0;

        // Leaving play mode puts the edited scenes back as they were before play (their backup), as the editor reloads them;
        // what play left in the DontDestroyOnLoad scene goes.
        static void RestoreScenes()
        {
            foreach (SceneData s in SceneManager.LoadedSceneData().ToList())
                foreach (GameObject root in s.roots.Where(r => !DontSave(r)).ToList())
                {
                    foreach (GameObject g in root.SelfAndDescendants(true).ToList())
                    {
                        foreach (Component c in g.m_Components) c.MarkDestroyed();
                        g.MarkDestroyed();
                    }
                    s.roots.Remove(root);
                }
            foreach ((SceneData scene, List<GameObject> roots) in s_Backup)
                foreach (GameObject root in roots)
                {
                    Cloner.Restore(root);
                    scene.AddRoot(root);
                }
            // the whole scene is back before its edit-mode scripts awake (they may reach any object of it)
            foreach (GameObject root in s_Backup.SelectMany(b => b.roots).Where(r => r.activeInHierarchy).ToList())
                Lifecycle.OnBecameActive(root);
            s_Backup.Clear();
        }

        // The player's OnGUI: the key and mouse events of the frame, each its own call, then the repaint.
        static void SendGuiEvents(List<MonoBehaviour> list)
        {
            List<MonoBehaviour> gui = list.Where(mb => Lifecycle.FindMethod(mb.GetType(), "OnGUI", 0) != null).ToList();
            foreach (Event e in InputState.TakeGuiEvents().Append(new Event { type = EventType.Repaint }))
                foreach (MonoBehaviour mb in gui)
                {
                    if (!Runs(mb) || e.type == EventType.Used) continue;
                    Event.current = e;
                    Lifecycle.Call(mb, "OnGUI");
                }
            Event.current = null;
        }

        static bool Runs(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled;

        internal static List<MonoBehaviour> AllBehaviours(bool includeInactive)
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in SceneManager.AllSceneObjects(includeInactive))
                foreach (Component c in go.m_Components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            return list.Select((mb, i) => (mb, i)).OrderBy(p => Lifecycle.ExecutionOrder(p.mb.GetType())).ThenBy(p => p.i).Select(p => p.mb).ToList();
        }

        static void StepCoroutines(List<MonoBehaviour> list, CoroutineWait.Phase phase)
        {
            var owners = new HashSet<MonoBehaviour>(list);
            foreach (GameObject go in SceneManager.AllSceneObjects(false))
                foreach (Component c in go.m_Components)
                    if (c is MonoBehaviour mb && mb.m_Coroutines.Count > 0) owners.Add(mb);
            foreach (MonoBehaviour mb in owners.ToList())
            {
                if (mb.m_Destroyed) continue;
                foreach (Coroutine co in mb.m_Coroutines.ToArray()) co.Step(phase);
            }
        }

        static void RunInvokes(List<MonoBehaviour> list)
        {
            foreach (MonoBehaviour mb in list)
            {
                if (mb.m_Destroyed || mb.m_Invokes.Count == 0 || !mb.m_GameObject.activeInHierarchy) continue;
                foreach (MonoBehaviour.InvokeEntry e in mb.m_Invokes.ToArray())
                {
                    if (Time.time < e.time) continue;
                    if (e.repeatRate > 0f) e.time += e.repeatRate;
                    else mb.m_Invokes.Remove(e);
                    if (mb.m_Enabled || e.repeatRate <= 0f) Lifecycle.SendMessageTo(mb, e.method, null);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            lock (s_PendingDestroy) s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void ProcessDestroys(bool all)
        {
            List<(Object obj, float time)> due;
            lock (s_PendingDestroy)
            {
                due = s_PendingDestroy.Where(p => all || p.time <= Time.time).ToList();
                s_PendingDestroy.RemoveAll(p => all || p.time <= Time.time);
            }
            foreach ((Object obj, float _) in due)
                if (!ReferenceEquals(obj, null) && !obj.m_Destroyed) obj.DestroyNow();
        }

        static void RunRuntimeInitializers(RuntimeInitializeLoadType when)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !ReferencesEngine(asm)) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr == null || attr.loadType != when || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
            }
        }

        static bool ReferencesEngine(Assembly asm)
        {
            if (asm == typeof(Object).Assembly) return false;
            string engine = typeof(Object).Assembly.GetName().Name;
            return asm.GetReferencedAssemblies().Any(a => a.Name == engine);
        }
    }

    /// The main thread's SynchronizationContext (as Unity's): Post queues, Pump runs the queue on the main thread.
    public sealed class MainThreadContext : SynchronizationContext
    {
        readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback cb, object state, ManualResetEventSlim done)> m_Queue
            = new System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)>();
        int m_MainThread = Thread.CurrentThread.ManagedThreadId;

        internal void SetMainThread() { m_MainThread = Thread.CurrentThread.ManagedThreadId; }
        public bool IsMainThread => Thread.CurrentThread.ManagedThreadId == m_MainThread;
        public int PendingCount => m_Queue.Count;

        bool m_Cleared;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!m_Cleared) m_Queue.Enqueue((d, state, null));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            if (m_Cleared) return;
            using var done = new ManualResetEventSlim(false);
            m_Queue.Enqueue((d, state, done));
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// Runs what was queued before this call (what those post runs on the next Pump).
        public void Pump()
        {
            SynchronizationContext prev = Current;
            SetSynchronizationContext(this);
            try
            {
                int n = m_Queue.Count;
                for (int i = 0; i < n && m_Queue.TryDequeue(out var item); i++)
                {
                    try { item.cb(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                    finally { item.done?.Set(); }
                }
            }
            finally
            {
                SetSynchronizationContext(prev);
            }
        }

        // A world's context ends with it: it drops what is posted to it afterwards.
        internal void Clear()
        {
            m_Cleared = true;
            while (m_Queue.TryDequeue(out var item)) item.done?.Set();
        }
    }
}
