// Stand-in for the Unity UI Toolkit package (UnityEngine.UIElements): VisualElement as a real tree with classes, style, callbacks and a scheduler.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position = 0, Ignore = 1 }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        bool HasTrickleDownHandlers();
        bool HasBubbleUpHandlers();
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Entry
        {
            public Delegate callback;
            public Type eventType;
            public TrickleDown phase;
            public Action<EventBase> invoke;
        }

        readonly List<Entry> m_Callbacks = new List<Entry>();

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null) throw new ArgumentException("callback parameter is null");
            if (m_Callbacks.Any(e => e.callback.Equals(callback) && e.eventType == typeof(TEventType) && e.phase == useTrickleDown)) return;
            m_Callbacks.Add(new Entry
            {
                callback = callback,
                eventType = typeof(TEventType),
                phase = useTrickleDown,
                invoke = e => callback((TEventType)e)
            });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            m_Callbacks.RemoveAll(e => e.callback.Equals(callback) && e.eventType == typeof(TEventType) && e.phase == useTrickleDown);
        }

        public bool HasTrickleDownHandlers() => m_Callbacks.Any(e => e.phase == TrickleDown.TrickleDown);
        public bool HasBubbleUpHandlers() => m_Callbacks.Any(e => e.phase == TrickleDown.NoTrickleDown);

        // Runs the callbacks of this handler for the event; atTarget runs both phases.
        internal void InvokeCallbacks(EventBase evt, bool trickle, bool atTarget)
        {
            foreach (Entry entry in m_Callbacks.ToArray())
            {
                if (evt.isImmediatePropagationStopped) return;
                if (entry.eventType != evt.GetType()) continue;
                if (!atTarget && (entry.phase == TrickleDown.TrickleDown) != trickle) continue;
                if (!m_Callbacks.Contains(entry)) continue;
                evt.currentTarget = this;
                entry.invoke(evt);
            }
        }

        // Sends the event along the tree: trickle down from the root, the target, then bubble up.
        public virtual void SendEvent(EventBase e)
        {
            // Dispatches at once whether or not the element is in a panel, and runs no default
            // actions; Unity hands the event to the panel's dispatcher, so an element outside a
            // panel receives nothing, and runs the element's default-action methods after the
            // callbacks.
            if (e == null) return;
            e.target = this;
            var path = new List<CallbackEventHandler>();
            for (VisualElement p = (this as VisualElement)?.hierarchy.parent; p != null; p = p.hierarchy.parent) path.Add(p);
            if (e.tricklesDown)
            {
                e.propagationPhase = PropagationPhase.TrickleDown;
                for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--) path[i].InvokeCallbacks(e, true, false);
            }
            if (!e.isPropagationStopped)
            {
                e.propagationPhase = PropagationPhase.AtTarget;
                InvokeCallbacks(e, false, true);
            }
            if (e.bubbles)
            {
                e.propagationPhase = PropagationPhase.BubbleUp;
                for (int i = 0; i < path.Count && !e.isPropagationStopped; i++) path[i].InvokeCallbacks(e, false, false);
            }
            e.propagationPhase = PropagationPhase.None;
            e.currentTarget = null;
        }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public virtual bool focusable { get; set; }

        public virtual void Focus()
        {
            // Only sends a FocusEvent: no element is recorded as focused and the element losing
            // focus gets no events, unlike Unity, whose focus controller also sends focus-out,
            // blur and focus-in events.
            if (!focusable) return;
            if (this is VisualElement ve && !ve.enabledInHierarchy) return;
            using (var evt = FocusEvent.GetPooled()) SendEvent(evt);
        }
    }

    public class VisualElement : Focusable
    {
        // ---- hierarchy ----
        readonly List<VisualElement> m_Children = new List<VisualElement>();
        VisualElement m_Parent;
        readonly List<string> m_Classes = new List<string>();
        readonly InlineStyle m_Style = new InlineStyle();
        bool m_EnabledSelf = true;
        VisualElementScheduler m_Scheduler;
        VisualElementStyleSheetSet m_StyleSheets;

        public VisualElement() { }

        public string name { get; set; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; } = PickingMode.Position;

        public struct Hierarchy
        {
            readonly VisualElement m_Owner;
            internal Hierarchy(VisualElement owner) { m_Owner = owner; }

            public VisualElement parent => m_Owner.m_Parent;
            public int childCount => m_Owner.m_Children.Count;
            public VisualElement this[int key] => m_Owner.m_Children[key];
            public int IndexOf(VisualElement element) => m_Owner.m_Children.IndexOf(element);
            public IEnumerable<VisualElement> Children() => m_Owner.m_Children.ToArray();
            public void Add(VisualElement child) => Insert(childCount, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentException("Cannot insert null element");
                if (child == m_Owner) throw new ArgumentException("Cannot insert element as its own child");
                if (child.m_Parent == m_Owner)
                {
                    int old = m_Owner.m_Children.IndexOf(child);
                    m_Owner.m_Children.RemoveAt(old);
                    if (old < index) index--;
                }
                else
                {
                    child.RemoveFromHierarchy();
                }
                if (index < 0 || index > m_Owner.m_Children.Count) throw new ArgumentOutOfRangeException(nameof(index));
                m_Owner.m_Children.Insert(index, child);
                child.m_Parent = m_Owner;
                child.SetPanel(m_Owner.m_InPanel);
            }

            public void Remove(VisualElement child)
            {
                if (child == null) throw new ArgumentException("Cannot remove null element from this container");
                if (child.m_Parent != m_Owner) throw new ArgumentException("This VisualElement is not my child");
                m_Owner.m_Children.Remove(child);
                child.m_Parent = null;
                child.SetPanel(false);
            }

            public void RemoveAt(int index)
            {
                VisualElement child = m_Owner.m_Children[index];
                m_Owner.m_Children.RemoveAt(index);
                child.m_Parent = null;
                child.SetPanel(false);
            }

            public void Clear()
            {
                foreach (VisualElement child in m_Owner.m_Children) { child.m_Parent = null; child.SetPanel(false); }
                m_Owner.m_Children.Clear();
            }
        }

        public Hierarchy hierarchy => new Hierarchy(this);
        public VisualElement parent => m_Parent;
        public virtual VisualElement contentContainer => this;

        public void Add(VisualElement child)
        {
            if (contentContainer == this) hierarchy.Add(child);
            else contentContainer?.Add(child);
        }

        public void Insert(int index, VisualElement element)
        {
            if (contentContainer == this) hierarchy.Insert(index, element);
            else contentContainer?.Insert(index, element);
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this) hierarchy.Remove(element);
            else contentContainer?.Remove(element);
        }

        public void RemoveAt(int index)
        {
            if (contentContainer == this) hierarchy.RemoveAt(index);
            else contentContainer?.RemoveAt(index);
        }

        public void Clear()
        {
            if (contentContainer == this) hierarchy.Clear();
            else contentContainer?.Clear();
        }

        public void RemoveFromHierarchy()
        {
            if (m_Parent != null) m_Parent.hierarchy.Remove(this);
        }

        public int childCount => contentContainer == this ? m_Children.Count : contentContainer.childCount;
        public VisualElement this[int key] => contentContainer == this ? m_Children[key] : contentContainer[key];
        public int IndexOf(VisualElement element) => contentContainer == this ? m_Children.IndexOf(element) : contentContainer.IndexOf(element);
        public IEnumerable<VisualElement> Children() => contentContainer == this ? m_Children.ToArray() : contentContainer.Children();

        // ---- panel ----
        bool m_InPanel;

        // Entering or leaving a panel (an editor panel's root shown or hidden, or a subtree added to or removed from it), the
        // element and each of its descendants get AttachToPanelEvent or DetachFromPanelEvent, as in Unity.
        internal void SetPanel(bool inPanel)
        {
            if (m_InPanel == inPanel) return;
            m_InPanel = inPanel;
            if (inPanel) using (var e = AttachToPanelEvent.GetPooled()) SendEvent(e);
            else using (var e = DetachFromPanelEvent.GetPooled()) SendEvent(e);
            foreach (VisualElement child in m_Children.ToArray()) child.SetPanel(inPanel);
        }

        public bool Contains(VisualElement child)
        {
            for (VisualElement p = child; p != null; p = p.m_Parent) if (p == this) return true;
            return false;
        }

        // ---- classes ----
        public void AddToClassList(string className)
        {
            if (string.IsNullOrEmpty(className)) return;
            if (!m_Classes.Contains(className)) m_Classes.Add(className);
        }

        public void RemoveFromClassList(string className) => m_Classes.Remove(className);
        public bool ClassListContains(string cls) => m_Classes.Contains(cls);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        // ---- style ----
        public IStyle style => m_Style;
        /// <summary>
        /// Sheets added here are only kept; nothing reads them when style values are looked up,
        /// unlike Unity, which applies them to the element and its descendants.
        /// </summary>
        public VisualElementStyleSheetSet styleSheets => m_StyleSheets ??= new VisualElementStyleSheetSet();

        public bool visible
        {
            // Reads only the inline visibility, unlike Unity, which reads the resolved style, so
            // visibility hidden set by a style sheet or inherited from a parent is not seen here.
            get => m_Style.visibility.value != Visibility.Hidden;
            set => m_Style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Does nothing here; in Unity it asks the panel to redraw the element.
        /// </summary>
        public void MarkDirtyRepaint() { }

        // Displayed when no element up the tree has display None.
        internal bool displayedInHierarchy
        {
            get
            {
                for (VisualElement p = this; p != null; p = p.m_Parent)
                    if (p.m_Style.display.value == DisplayStyle.None) return false;
                return true;
            }
        }

        // ---- enabled state ----
        public void SetEnabled(bool value) => m_EnabledSelf = value;
        public bool enabledSelf => m_EnabledSelf;

        public bool enabledInHierarchy
        {
            get
            {
                for (VisualElement p = this; p != null; p = p.m_Parent) if (!p.m_EnabledSelf) return false;
                return true;
            }
        }

        // ---- scheduler ----
        public IVisualElementScheduler schedule => m_Scheduler ??= new VisualElementScheduler(this);

        public override string ToString() => GetType().Name + " " + name;

        // ---- uxml ----
        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits
        {
            readonly UxmlStringAttributeDescription m_Name = new UxmlStringAttributeDescription { name = "name" };
            readonly UxmlStringAttributeDescription m_Tooltip = new UxmlStringAttributeDescription { name = "tooltip" };
            readonly UxmlStringAttributeDescription m_Class = new UxmlStringAttributeDescription { name = "class" };

            /// <summary>
            /// Reads only name, tooltip and class; Unity's traits also read attributes such as
            /// picking-mode, focusable and tabindex, which stay unset here.
            /// </summary>
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                if (ve == null) throw new ArgumentNullException(nameof(ve));
                string n = m_Name.GetValueFromBag(bag, cc);
                if (!string.IsNullOrEmpty(n)) ve.name = n;
                string t = m_Tooltip.GetValueFromBag(bag, cc);
                if (!string.IsNullOrEmpty(t)) ve.tooltip = t;
                string classes = m_Class.GetValueFromBag(bag, cc);
                if (!string.IsNullOrEmpty(classes))
                    foreach (string c in classes.Split(' ', StringSplitOptions.RemoveEmptyEntries)) ve.AddToClassList(c);
            }
        }
    }

    public class BindableElement : VisualElement
    {
        public string bindingPath { get; set; }
    }

    public sealed class VisualElementStyleSheetSet
    {
        readonly List<StyleSheet> m_Sheets = new List<StyleSheet>();

        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) throw new ArgumentNullException(nameof(styleSheet));
            if (!m_Sheets.Contains(styleSheet)) m_Sheets.Add(styleSheet);
        }

        public bool Remove(StyleSheet styleSheet) => m_Sheets.Remove(styleSheet);
        public void Clear() => m_Sheets.Clear();
        public bool Contains(StyleSheet styleSheet) => m_Sheets.Contains(styleSheet);
        public int count => m_Sheets.Count;
        public StyleSheet this[int index] => m_Sheets[index];
    }

    // ---- scheduler ----
    public struct TimerState
    {
        public long start { get; set; }
        public long now { get; set; }
        public long deltaTime => now - start;
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Pause();
        void Resume();
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    sealed class VisualElementScheduler : IVisualElementScheduler
    {
        readonly VisualElement m_Owner;
        public VisualElementScheduler(VisualElement owner) { m_Owner = owner; }

        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent)
        {
            var item = new ScheduledItem(m_Owner, timerUpdateEvent);
            // Queues the item to run once at the next HostUI.Tick, whether or not the element is
            // in a panel; Unity runs scheduled items on the panel's updates and only while the
            // element is attached.
            HostUI.Schedule(item);
            return item;
        }

        public IVisualElementScheduledItem Execute(Action updateEvent) => Execute(_ => updateEvent());
    }

    sealed class ScheduledItem : IVisualElementScheduledItem
    {
        readonly Action<TimerState> m_Action;
        internal readonly long startMs;

        public ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            m_Action = action;
            startMs = HostUI.NowMs;
            isActive = true;
        }

        public VisualElement element { get; }
        public bool isActive { get; private set; }
        public void Pause() => isActive = false;
        public void Resume() => isActive = true;

        // Runs once; returns true when it is done.
        internal bool Run(long nowMs)
        {
            // Tick has already taken the item off the queue, so an item paused when Tick runs is
            // dropped and a later Resume never makes it run, unlike Unity, where resuming puts it
            // back in the schedule.
            if (!isActive) return false;
            isActive = false;
            m_Action?.Invoke(new TimerState { start = startMs, now = nowMs });
            return true;
        }
    }

    /// <summary>Stand-in only (not a Unity API): the hooks the editor stand-in and the host use to drive UI Toolkit.</summary>
    public static class HostUI
    {
        static readonly List<ScheduledItem> s_Scheduled = new List<ScheduledItem>();
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

        internal static long NowMs => s_Clock.ElapsedMilliseconds;

        internal static void Schedule(ScheduledItem item)
        {
            lock (s_Scheduled) s_Scheduled.Add(item);
        }

        /// <summary>Runs the items queued with schedule.Execute (as the panel's next update would).</summary>
        public static void Tick()
        {
            ScheduledItem[] items;
            lock (s_Scheduled)
            {
                items = s_Scheduled.ToArray();
                s_Scheduled.Clear();
            }
            foreach (ScheduledItem item in items) item.Run(NowMs);
        }

        /// <summary>Presses the first displayed, enabled Button under root whose text is the given text: its clicked handlers run.</summary>
        public static bool PressByText(VisualElement root, string text)
        {
            if (root == null) return false;
            Button button = root.Query<Button>().Where(b => b.text == text && b.displayedInHierarchy && b.enabledInHierarchy).First();
            if (button == null) return false;
            button.clickable.SimulateClick();
            return true;
        }
    }
}
