// Stand-in for the Unity engine: coroutines and yield instructions (Coroutine, WaitForSeconds, WaitUntil, AsyncOperation...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    internal static class CoroutineWait
    {
        internal enum Phase { Immediate, FixedUpdate, Update, EndOfFrame }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_WaitUntil;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal bool IsDone => m_Done;

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
            m_Owner.m_Coroutines.Remove(this);
        }

        bool Ready(CoroutineWait.Phase phase)
        {
            switch (m_Wait)
            {
                case null: return phase == CoroutineWait.Phase.Update || phase == CoroutineWait.Phase.Immediate;
                case WaitForSecondsMarker _: return phase == CoroutineWait.Phase.Update && Time.time >= m_WaitUntil;
                case WaitForSecondsRealtimeMarker _: return phase == CoroutineWait.Phase.Update && Time.realtimeSinceStartup >= m_WaitUntil;
                case WaitForFixedUpdate _: return phase == CoroutineWait.Phase.FixedUpdate;
                case WaitForEndOfFrame _: return phase == CoroutineWait.Phase.EndOfFrame;
                case Coroutine c: return c.m_Done && phase == CoroutineWait.Phase.Update;
                case AsyncOperation op: return op.isDone && phase == CoroutineWait.Phase.Update;
                // A yielded Task holds the coroutine until the task completes. Unity gives a Task
                // no special treatment and resumes after one frame, as for any other object.
                case System.Threading.Tasks.Task t: return t.IsCompleted && phase == CoroutineWait.Phase.Update;
                default: return phase == CoroutineWait.Phase.Update;
            }
        }

        sealed class WaitForSecondsMarker { public static readonly WaitForSecondsMarker Instance = new WaitForSecondsMarker(); }
        sealed class WaitForSecondsRealtimeMarker { public static readonly WaitForSecondsRealtimeMarker Instance = new WaitForSecondsRealtimeMarker(); }

        // Runs the coroutine until its next yield, if what it waits for is ready in this phase.
        internal void Step(CoroutineWait.Phase phase)
        {
            if (m_Done) return;
            if (phase != CoroutineWait.Phase.Immediate && !Ready(phase)) return;
            if (phase == CoroutineWait.Phase.Immediate && m_Wait != null) return;
            m_Wait = null;
            while (m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Stop();
                    return;
                }
                if (m_Done) return;
                if (!moved)
                {
                    m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case null:
                        m_Wait = null;
                        return;
                    case WaitForSeconds w:
                        m_Wait = WaitForSecondsMarker.Instance;
                        m_WaitUntil = Time.time + w.m_Seconds;
                        return;
                    case WaitForSecondsRealtime wr:
                        m_Wait = WaitForSecondsRealtimeMarker.Instance;
                        m_WaitUntil = Time.realtimeSinceStartup + wr.waitTime;
                        return;
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case Coroutine c:
                        if (c.m_Done) continue;
                        m_Wait = c;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        m_Wait = op;
                        return;
                    default:
                        m_Wait = current;
                        return;
                }
            }
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public float progress => m_Progress;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
            Action<AsyncOperation> c = m_Completed;
            m_Completed = null;
            c?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }
}
