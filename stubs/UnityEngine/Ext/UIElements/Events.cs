// Stand-in for the Unity UI Toolkit package (UnityEngine.UIElements): the event types the code registers, dispatched along the element tree.
using System;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }

    public enum PropagationPhase { None = 0, TrickleDown = 1, AtTarget = 2, DefaultActionAtTarget = 5, BubbleUp = 3, DefaultAction = 4 }

    public abstract class EventBase : IDisposable
    {
        protected EventBase() { }

        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; } = true;
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where disposing a pooled event returns it to
        /// its pool.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Makes a new event on each call, unlike Unity, which hands out an event taken from a
        /// pool.
        /// </summary>
        public static T GetPooled() => new T();
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public ChangeEvent() { bubbles = true; }

        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            ChangeEvent<T> e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public class AttachToPanelEvent : EventBase<AttachToPanelEvent>
    {
        public AttachToPanelEvent() { bubbles = false; tricklesDown = false; }
    }

    public class DetachFromPanelEvent : EventBase<DetachFromPanelEvent>
    {
        public DetachFromPanelEvent() { bubbles = false; tricklesDown = false; }
    }

    public class FocusEvent : EventBase<FocusEvent>
    {
        public FocusEvent() { bubbles = false; }
    }

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        protected KeyboardEventBase() { bubbles = true; }

        public EventModifiers modifiers { get; protected set; }
        public char character { get; protected set; }
        public KeyCode keyCode { get; protected set; }

        public static T GetPooled(char c, KeyCode keyCode, EventModifiers modifiers)
        {
            T e = GetPooled();
            e.character = c;
            e.keyCode = keyCode;
            e.modifiers = modifiers;
            return e;
        }
    }

    public class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }

    public class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }
}
