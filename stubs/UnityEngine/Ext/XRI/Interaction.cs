// Stand-in for the XR Interaction Toolkit 3 package (UnityEngine.XR.Interaction.Toolkit): interaction manager, interactors and interactables raising select and hover events; each frame the manager has its enabled interactors hover their valid targets and select on their select input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Filtering;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace UnityEngine.XR.Interaction.Toolkit
{
    /// <summary>
    /// Hover and select pass through the manager's enter and exit methods, which fill the lists on
    /// both interactor and interactable before their UnityEvents fire. Interactors and
    /// interactables register with one manager when enabled and are released by it when disabled.
    /// </summary>
    [Serializable]
    public struct InteractionLayerMask : IEquatable<InteractionLayerMask>
    {
        [SerializeField] uint m_Bits;

        public int value
        {
            get => (int)m_Bits;
            set => m_Bits = (uint)value;
        }

        public static implicit operator int(InteractionLayerMask mask) => mask.value;
        public static implicit operator InteractionLayerMask(int intVal) => new InteractionLayerMask { value = intVal };

        public bool Equals(InteractionLayerMask other) => m_Bits == other.m_Bits;
        public override bool Equals(object obj) => obj is InteractionLayerMask m && Equals(m);
        public override int GetHashCode() => (int)m_Bits;
    }

    public abstract class BaseInteractionEventArgs
    {
        public IXRInteractor interactorObject { get; set; }
        public IXRInteractable interactableObject { get; set; }
    }

    public class SelectEnterEventArgs : BaseInteractionEventArgs
    {
        public new IXRSelectInteractor interactorObject
        {
            get => (IXRSelectInteractor)base.interactorObject;
            set => base.interactorObject = value;
        }

        public new IXRSelectInteractable interactableObject
        {
            get => (IXRSelectInteractable)base.interactableObject;
            set => base.interactableObject = value;
        }

        public XRInteractionManager manager { get; set; }
    }

    public class SelectExitEventArgs : BaseInteractionEventArgs
    {
        public new IXRSelectInteractor interactorObject
        {
            get => (IXRSelectInteractor)base.interactorObject;
            set => base.interactorObject = value;
        }

        public new IXRSelectInteractable interactableObject
        {
            get => (IXRSelectInteractable)base.interactableObject;
            set => base.interactableObject = value;
        }

        public XRInteractionManager manager { get; set; }
        public bool isCanceled { get; set; }
    }

    public class HoverEnterEventArgs : BaseInteractionEventArgs
    {
        public new IXRHoverInteractor interactorObject
        {
            get => (IXRHoverInteractor)base.interactorObject;
            set => base.interactorObject = value;
        }

        public new IXRHoverInteractable interactableObject
        {
            get => (IXRHoverInteractable)base.interactableObject;
            set => base.interactableObject = value;
        }

        public XRInteractionManager manager { get; set; }
    }

    public class HoverExitEventArgs : BaseInteractionEventArgs
    {
        public new IXRHoverInteractor interactorObject
        {
            get => (IXRHoverInteractor)base.interactorObject;
            set => base.interactorObject = value;
        }

        public new IXRHoverInteractable interactableObject
        {
            get => (IXRHoverInteractable)base.interactableObject;
            set => base.interactableObject = value;
        }

        public XRInteractionManager manager { get; set; }
        public bool isCanceled { get; set; }
    }

    [Serializable] public sealed class SelectEnterEvent : UnityEvent<SelectEnterEventArgs> { }
    [Serializable] public sealed class SelectExitEvent : UnityEvent<SelectExitEventArgs> { }
    [Serializable] public sealed class HoverEnterEvent : UnityEvent<HoverEnterEventArgs> { }
    [Serializable] public sealed class HoverExitEvent : UnityEvent<HoverExitEventArgs> { }

    // Pairs interactors with interactables and raises their select and hover events in order.
    public class XRInteractionManager : MonoBehaviour
    {
        readonly List<XRBaseInteractor> m_Interactors = new List<XRBaseInteractor>();
        readonly List<IXRInteractable> m_Interactables = new List<IXRInteractable>();
        readonly List<IXRInteractable> m_ValidTargets = new List<IXRInteractable>();

        // The manager of the scene; one is made if there is none.
        internal static XRInteractionManager FindOrCreate()
        {
            XRInteractionManager manager = FindAnyObjectByType<XRInteractionManager>();
            if (manager == null) manager = new GameObject("XR Interaction Manager").AddComponent<XRInteractionManager>();
            return manager;
        }

        // Enabled interactors and interactables register; one that goes away is let go by what held or hovered it.
        internal void RegisterInteractor(XRBaseInteractor interactor) { if (!m_Interactors.Contains(interactor)) m_Interactors.Add(interactor); }
        internal void RegisterInteractable(IXRInteractable interactable) { if (!m_Interactables.Contains(interactable)) m_Interactables.Add(interactable); }

        internal void UnregisterInteractor(XRBaseInteractor interactor)
        {
            m_Interactors.Remove(interactor);
            foreach (IXRSelectInteractable interactable in interactor.interactablesSelected.ToArray()) SelectCancel(interactor, interactable);
            // Hover exits made here carry isCanceled false, because HoverExit never sets it,
            // whereas the toolkit cancels the hovers of an unregistered interactor and reports
            // isCanceled true.
            foreach (IXRHoverInteractable interactable in interactor.interactablesHovered.ToArray()) HoverExit(interactor, interactable);
        }

        internal void UnregisterInteractable(XRBaseInteractable interactable)
        {
            m_Interactables.Remove(interactable);
            foreach (IXRSelectInteractor interactor in interactable.interactorsSelecting.ToArray()) SelectCancel(interactor, interactable);
            // As with interactors, hover exits from an unregistered interactable report isCanceled
            // false here, unlike the toolkit's hover cancel.
            foreach (IXRHoverInteractor interactor in interactable.interactorsHovering.ToArray()) HoverExit(interactor, interactable);
        }

        // The registered interactable that this collider is one of.
        internal bool TryGetInteractableForCollider(Collider collider, out IXRInteractable interactable)
        {
            // The colliders are read afresh on each call, so changes to an interactable's collider
            // list show at once; the toolkit instead maps colliders to interactables when an
            // interactable registers.
            interactable = m_Interactables.FirstOrDefault(i => i.colliders.Contains(collider));
            return interactable != null;
        }

        // Each frame, each interactor lets go of what it may no longer select (its select input released) and stops hovering
        // what is no longer a valid target; while its select input is active it selects the first valid target it can, and
        // it hovers its valid targets. Interactor and interactable share an interaction layer.
        protected virtual void Update()
        {
            foreach (XRBaseInteractor interactor in m_Interactors.ToArray())
            {
                interactor.GetValidTargets(m_ValidTargets);
                m_ValidTargets.RemoveAll(t => (t.interactionLayers & interactor.interactionLayers) == 0);
                foreach (IXRSelectInteractable interactable in interactor.interactablesSelected.ToArray())
                    if (!interactor.isSelectActive || !interactor.CanSelect(interactable) || !interactable.IsSelectableBy(interactor))
                        SelectExit(interactor, interactable);
                foreach (IXRHoverInteractable interactable in interactor.interactablesHovered.ToArray())
                    if (!m_ValidTargets.Contains(interactable) || !interactor.CanHover(interactable) || !interactable.IsHoverableBy(interactor))
                        HoverExit(interactor, interactable);
                if (interactor.isSelectActive && m_ValidTargets.OfType<IXRSelectInteractable>().FirstOrDefault(t => interactor.CanSelect(t) && t.IsSelectableBy(interactor)) is IXRSelectInteractable selected)
                    SelectEnter(interactor, selected);
                foreach (IXRHoverInteractable interactable in m_ValidTargets.OfType<IXRHoverInteractable>())
                    if (interactor.CanHover(interactable) && interactable.IsHoverableBy(interactor))
                        HoverEnter(interactor, interactable);
            }
        }

        /// <summary>
        /// Each interactable here keeps at most one selecting interactor, as under the toolkit's
        /// default Single select mode; there is no select mode to allow the toolkit's Multiple
        /// mode, in which several interactors may select one interactable at once.
        /// </summary>
        public virtual void SelectEnter(IXRSelectInteractor interactor, IXRSelectInteractable interactable)
        {
            if (interactor == null || interactable == null) return;
            if (interactable.interactorsSelecting.Contains(interactor)) return;
            // One interactor at a time: the others let go first.
            foreach (IXRSelectInteractor other in interactable.interactorsSelecting.ToArray())
                SelectCancel(other, interactable);
            var args = new SelectEnterEventArgs { manager = this, interactorObject = interactor, interactableObject = interactable };
            interactor.OnSelectEntering(args);
            interactable.OnSelectEntering(args);
            interactor.OnSelectEntered(args);
            interactable.OnSelectEntered(args);
        }

        public virtual void SelectExit(IXRSelectInteractor interactor, IXRSelectInteractable interactable) => SelectExit(interactor, interactable, false);

        public virtual void SelectCancel(IXRSelectInteractor interactor, IXRSelectInteractable interactable) => SelectExit(interactor, interactable, true);

        void SelectExit(IXRSelectInteractor interactor, IXRSelectInteractable interactable, bool canceled)
        {
            if (interactor == null || interactable == null) return;
            if (!interactable.interactorsSelecting.Contains(interactor)) return;
            var args = new SelectExitEventArgs { manager = this, interactorObject = interactor, interactableObject = interactable, isCanceled = canceled };
            interactor.OnSelectExiting(args);
            interactable.OnSelectExiting(args);
            interactor.OnSelectExited(args);
            interactable.OnSelectExited(args);
        }

        public virtual void HoverEnter(IXRHoverInteractor interactor, IXRHoverInteractable interactable)
        {
            if (interactor == null || interactable == null) return;
            if (interactable.interactorsHovering.Contains(interactor)) return;
            var args = new HoverEnterEventArgs { manager = this, interactorObject = interactor, interactableObject = interactable };
            interactor.OnHoverEntering(args);
            interactable.OnHoverEntering(args);
            interactor.OnHoverEntered(args);
            interactable.OnHoverEntered(args);
        }

        public virtual void HoverExit(IXRHoverInteractor interactor, IXRHoverInteractable interactable)
        {
            if (interactor == null || interactable == null) return;
            if (!interactable.interactorsHovering.Contains(interactor)) return;
            var args = new HoverExitEventArgs { manager = this, interactorObject = interactor, interactableObject = interactable };
            interactor.OnHoverExiting(args);
            interactable.OnHoverExiting(args);
            interactor.OnHoverExited(args);
            interactable.OnHoverExited(args);
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Filtering
{
    public interface IXRFilterList<T>
    {
        int count { get; }
        void Add(T filter);
        bool Remove(T filter);
        void GetAll(List<T> results);
    }

    sealed class XRFilterList<T> : IXRFilterList<T>
    {
        readonly List<T> m_Filters = new List<T>();
        public int count => m_Filters.Count;
        public void Add(T filter) { if (!m_Filters.Contains(filter)) m_Filters.Add(filter); }
        public bool Remove(T filter) => m_Filters.Remove(filter);
        public void GetAll(List<T> results) { results.Clear(); results.AddRange(m_Filters); }
        internal IEnumerable<T> items => m_Filters.ToArray();
    }

    public interface IXRHoverFilter
    {
        bool canProcess { get; }
        bool Process(IXRHoverInteractor interactor, IXRHoverInteractable interactable);
    }

    public interface IXRSelectFilter
    {
        bool canProcess { get; }
        bool Process(IXRSelectInteractor interactor, IXRSelectInteractable interactable);
    }

    public sealed class XRHoverFilterDelegate : IXRHoverFilter
    {
        public XRHoverFilterDelegate(Func<IXRHoverInteractor, IXRHoverInteractable, bool> process)
        {
            delegateToProcess = process ?? throw new ArgumentException("process");
        }

        public Func<IXRHoverInteractor, IXRHoverInteractable, bool> delegateToProcess { get; set; }
        public bool canProcess { get; set; } = true;
        public bool Process(IXRHoverInteractor interactor, IXRHoverInteractable interactable) => delegateToProcess(interactor, interactable);
    }

    public sealed class XRSelectFilterDelegate : IXRSelectFilter
    {
        public XRSelectFilterDelegate(Func<IXRSelectInteractor, IXRSelectInteractable, bool> process)
        {
            delegateToProcess = process ?? throw new ArgumentException("process");
        }

        public Func<IXRSelectInteractor, IXRSelectInteractable, bool> delegateToProcess { get; set; }
        public bool canProcess { get; set; } = true;
        public bool Process(IXRSelectInteractor interactor, IXRSelectInteractable interactable) => delegateToProcess(interactor, interactable);
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    public interface IXRInteractable
    {
        Transform transform { get; }
        List<Collider> colliders { get; }
        InteractionLayerMask interactionLayers { get; }
        Transform GetAttachTransform(IXRInteractor interactor);
    }

    public interface IXRSelectInteractable : IXRInteractable
    {
        bool isSelected { get; }
        List<IXRSelectInteractor> interactorsSelecting { get; }
        SelectEnterEvent selectEntered { get; }
        SelectExitEvent selectExited { get; }
        bool IsSelectableBy(IXRSelectInteractor interactor);
        void OnSelectEntering(SelectEnterEventArgs args);
        void OnSelectEntered(SelectEnterEventArgs args);
        void OnSelectExiting(SelectExitEventArgs args);
        void OnSelectExited(SelectExitEventArgs args);
    }

    public interface IXRHoverInteractable : IXRInteractable
    {
        bool isHovered { get; }
        List<IXRHoverInteractor> interactorsHovering { get; }
        HoverEnterEvent hoverEntered { get; }
        HoverExitEvent hoverExited { get; }
        bool IsHoverableBy(IXRHoverInteractor interactor);
        void OnHoverEntering(HoverEnterEventArgs args);
        void OnHoverEntered(HoverEnterEventArgs args);
        void OnHoverExiting(HoverExitEventArgs args);
        void OnHoverExited(HoverExitEventArgs args);
    }

    public abstract class XRBaseInteractable : MonoBehaviour, IXRSelectInteractable, IXRHoverInteractable
    {
        [SerializeField] XRInteractionManager m_InteractionManager;
        [SerializeField] List<Collider> m_Colliders = new List<Collider>();
        [SerializeField] InteractionLayerMask m_InteractionLayers = 1;
        [SerializeField] SelectEnterEvent m_SelectEntered = new SelectEnterEvent();
        [SerializeField] SelectExitEvent m_SelectExited = new SelectExitEvent();
        [SerializeField] HoverEnterEvent m_HoverEntered = new HoverEnterEvent();
        [SerializeField] HoverExitEvent m_HoverExited = new HoverExitEvent();

        readonly XRFilterList<IXRHoverFilter> m_HoverFilters = new XRFilterList<IXRHoverFilter>();
        readonly XRFilterList<IXRSelectFilter> m_SelectFilters = new XRFilterList<IXRSelectFilter>();

        public XRInteractionManager interactionManager
        {
            get => m_InteractionManager;
            set => m_InteractionManager = value;
        }

        public List<Collider> colliders => m_Colliders;

        public InteractionLayerMask interactionLayers
        {
            get => m_InteractionLayers;
            set => m_InteractionLayers = value;
        }

        public SelectEnterEvent selectEntered { get => m_SelectEntered; set => m_SelectEntered = value; }
        public SelectExitEvent selectExited { get => m_SelectExited; set => m_SelectExited = value; }
        public HoverEnterEvent hoverEntered { get => m_HoverEntered; set => m_HoverEntered = value; }
        public HoverExitEvent hoverExited { get => m_HoverExited; set => m_HoverExited = value; }

        public IXRFilterList<IXRHoverFilter> hoverFilters => m_HoverFilters;
        public IXRFilterList<IXRSelectFilter> selectFilters => m_SelectFilters;

        public List<IXRSelectInteractor> interactorsSelecting { get; } = new List<IXRSelectInteractor>();
        public List<IXRHoverInteractor> interactorsHovering { get; } = new List<IXRHoverInteractor>();
        public bool isSelected => interactorsSelecting.Count > 0;
        public bool isHovered => interactorsHovering.Count > 0;

        // With no colliders given, those of the children that are not triggers.
        protected virtual void Awake()
        {
            if (m_Colliders.Count == 0)
            {
                GetComponentsInChildren(m_Colliders);
                m_Colliders.RemoveAll(col => col.isTrigger);
            }
            if (m_InteractionManager == null) m_InteractionManager = XRInteractionManager.FindOrCreate();
        }

        protected virtual void OnEnable() { if (m_InteractionManager != null) m_InteractionManager.RegisterInteractable(this); }
        protected virtual void OnDisable() { if (m_InteractionManager != null) m_InteractionManager.UnregisterInteractable(this); }

        public virtual Transform GetAttachTransform(IXRInteractor interactor) => transform;

        public virtual bool IsSelectableBy(IXRSelectInteractor interactor) =>
            isActiveAndEnabled && m_SelectFilters.items.All(f => !f.canProcess || f.Process(interactor, this));

        public virtual bool IsHoverableBy(IXRHoverInteractor interactor) =>
            isActiveAndEnabled && m_HoverFilters.items.All(f => !f.canProcess || f.Process(interactor, this));

        protected virtual void OnSelectEntering(SelectEnterEventArgs args) => interactorsSelecting.Add(args.interactorObject);
        protected virtual void OnSelectEntered(SelectEnterEventArgs args) => m_SelectEntered?.Invoke(args);
        protected virtual void OnSelectExiting(SelectExitEventArgs args) => interactorsSelecting.Remove(args.interactorObject);
        protected virtual void OnSelectExited(SelectExitEventArgs args) => m_SelectExited?.Invoke(args);
        protected virtual void OnHoverEntering(HoverEnterEventArgs args) => interactorsHovering.Add(args.interactorObject);
        protected virtual void OnHoverEntered(HoverEnterEventArgs args) => m_HoverEntered?.Invoke(args);
        protected virtual void OnHoverExiting(HoverExitEventArgs args) => interactorsHovering.Remove(args.interactorObject);
        protected virtual void OnHoverExited(HoverExitEventArgs args) => m_HoverExited?.Invoke(args);

        void IXRSelectInteractable.OnSelectEntering(SelectEnterEventArgs args) => OnSelectEntering(args);
        void IXRSelectInteractable.OnSelectEntered(SelectEnterEventArgs args) => OnSelectEntered(args);
        void IXRSelectInteractable.OnSelectExiting(SelectExitEventArgs args) => OnSelectExiting(args);
        void IXRSelectInteractable.OnSelectExited(SelectExitEventArgs args) => OnSelectExited(args);
        void IXRHoverInteractable.OnHoverEntering(HoverEnterEventArgs args) => OnHoverEntering(args);
        void IXRHoverInteractable.OnHoverEntered(HoverEnterEventArgs args) => OnHoverEntered(args);
        void IXRHoverInteractable.OnHoverExiting(HoverExitEventArgs args) => OnHoverExiting(args);
        void IXRHoverInteractable.OnHoverExited(HoverExitEventArgs args) => OnHoverExited(args);
    }
}
