// Stand-in for the XR Interaction Toolkit 3 package (UnityEngine.XR.Interaction.Toolkit.Interactors, .Visuals, .UI): interactors whose selection is made through the interaction manager (an input interactor's on its select input); the ray casts against the scene's colliders.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    /// <summary>
    /// Interactors register with the manager, which pairs them with interactables through their
    /// valid targets and select input. The ray interactor offers at most one target, found by a
    /// physics raycast, and moves its attach transform to the hit point on select.
    /// </summary>
    public enum InteractorHandedness { None = 0, Left = 1, Right = 2 }

    public interface IXRInteractor
    {
        Transform transform { get; }
        InteractorHandedness handedness { get; }
        InteractionLayerMask interactionLayers { get; }
        Transform GetAttachTransform(IXRInteractable interactable);
    }

    public interface IXRSelectInteractor : IXRInteractor
    {
        bool hasSelection { get; }
        List<IXRSelectInteractable> interactablesSelected { get; }
        SelectEnterEvent selectEntered { get; }
        SelectExitEvent selectExited { get; }
        bool CanSelect(IXRSelectInteractable interactable);
        void OnSelectEntering(SelectEnterEventArgs args);
        void OnSelectEntered(SelectEnterEventArgs args);
        void OnSelectExiting(SelectExitEventArgs args);
        void OnSelectExited(SelectExitEventArgs args);
    }

    public interface IXRHoverInteractor : IXRInteractor
    {
        bool hasHover { get; }
        List<IXRHoverInteractable> interactablesHovered { get; }
        HoverEnterEvent hoverEntered { get; }
        HoverExitEvent hoverExited { get; }
        bool CanHover(IXRHoverInteractable interactable);
        void OnHoverEntering(HoverEnterEventArgs args);
        void OnHoverEntered(HoverEnterEventArgs args);
        void OnHoverExiting(HoverExitEventArgs args);
        void OnHoverExited(HoverExitEventArgs args);
    }

    public abstract class XRBaseInteractor : MonoBehaviour, IXRSelectInteractor, IXRHoverInteractor
    {
        [SerializeField] XRInteractionManager m_InteractionManager;
        [SerializeField] InteractionLayerMask m_InteractionLayers = -1;
        [SerializeField] InteractorHandedness m_Handedness;
        [SerializeField] Transform m_AttachTransform;
        [SerializeField] SelectEnterEvent m_SelectEntered = new SelectEnterEvent();
        [SerializeField] SelectExitEvent m_SelectExited = new SelectExitEvent();
        [SerializeField] HoverEnterEvent m_HoverEntered = new HoverEnterEvent();
        [SerializeField] HoverExitEvent m_HoverExited = new HoverExitEvent();

        IXRSelectInteractable m_ManualInteractable;

        public XRInteractionManager interactionManager
        {
            get => m_InteractionManager;
            set => m_InteractionManager = value;
        }

        public InteractionLayerMask interactionLayers { get => m_InteractionLayers; set => m_InteractionLayers = value; }
        public InteractorHandedness handedness { get => m_Handedness; set => m_Handedness = value; }
        public Transform attachTransform { get => m_AttachTransform; set => m_AttachTransform = value; }

        public SelectEnterEvent selectEntered { get => m_SelectEntered; set => m_SelectEntered = value; }
        public SelectExitEvent selectExited { get => m_SelectExited; set => m_SelectExited = value; }
        public HoverEnterEvent hoverEntered { get => m_HoverEntered; set => m_HoverEntered = value; }
        public HoverExitEvent hoverExited { get => m_HoverExited; set => m_HoverExited = value; }

        public List<IXRSelectInteractable> interactablesSelected { get; } = new List<IXRSelectInteractable>();
        public List<IXRHoverInteractable> interactablesHovered { get; } = new List<IXRHoverInteractable>();
        public bool hasSelection => interactablesSelected.Count > 0;
        public bool hasHover => interactablesHovered.Count > 0;
        public bool isPerformingManualInteraction { get; private set; }

        // Without an attach transform, one is made as a child at the interactor's origin.
        protected virtual void Awake()
        {
            if (m_AttachTransform == null)
            {
                m_AttachTransform = new GameObject($"[{gameObject.name}] Attach").transform;
                m_AttachTransform.SetParent(transform, false);
                m_AttachTransform.localPosition = Vector3.zero;
                m_AttachTransform.localRotation = Quaternion.identity;
            }
            if (m_InteractionManager == null) m_InteractionManager = XRInteractionManager.FindOrCreate();
        }

        protected virtual void OnEnable() { if (m_InteractionManager != null) m_InteractionManager.RegisterInteractor(this); }
        protected virtual void OnDisable() { if (m_InteractionManager != null) m_InteractionManager.UnregisterInteractor(this); }

        public virtual Transform GetAttachTransform(IXRInteractable interactable) => m_AttachTransform != null ? m_AttachTransform : transform;

        // Whether the manager lets it select now.
        public virtual bool isSelectActive => true;

        // What it may hover and select this frame, nearest first: none for an interactor that casts nothing.
        public virtual void GetValidTargets(List<IXRInteractable> targets) => targets.Clear();

        public virtual bool CanSelect(IXRSelectInteractable interactable) =>
            isActiveAndEnabled && interactable != null && (!hasSelection || interactablesSelected.Contains(interactable));

        public virtual bool CanHover(IXRHoverInteractable interactable) => isActiveAndEnabled && interactable != null;

        // Selects the interactable until EndManualInteraction, when it may be selected.
        public virtual void StartManualInteraction(IXRSelectInteractable interactable)
        {
            if (interactable == null) return;
            isPerformingManualInteraction = true;
            m_ManualInteractable = interactable;
            if (m_InteractionManager == null) m_InteractionManager = XRInteractionManager.FindOrCreate();
            if (CanSelect(interactable) && interactable.IsSelectableBy(this)) m_InteractionManager.SelectEnter(this, interactable);
        }

        public virtual void EndManualInteraction()
        {
            if (!isPerformingManualInteraction) return;
            isPerformingManualInteraction = false;
            IXRSelectInteractable interactable = m_ManualInteractable;
            m_ManualInteractable = null;
            if (interactable != null && interactablesSelected.Contains(interactable)) m_InteractionManager.SelectExit(this, interactable);
        }

        protected virtual void OnSelectEntering(SelectEnterEventArgs args) => interactablesSelected.Add(args.interactableObject);
        protected virtual void OnSelectEntered(SelectEnterEventArgs args) => m_SelectEntered?.Invoke(args);
        protected virtual void OnSelectExiting(SelectExitEventArgs args) => interactablesSelected.Remove(args.interactableObject);
        protected virtual void OnSelectExited(SelectExitEventArgs args) => m_SelectExited?.Invoke(args);
        protected virtual void OnHoverEntering(HoverEnterEventArgs args) => interactablesHovered.Add(args.interactableObject);
        protected virtual void OnHoverEntered(HoverEnterEventArgs args) => m_HoverEntered?.Invoke(args);
        protected virtual void OnHoverExiting(HoverExitEventArgs args) => interactablesHovered.Remove(args.interactableObject);
        protected virtual void OnHoverExited(HoverExitEventArgs args) => m_HoverExited?.Invoke(args);

        void IXRSelectInteractor.OnSelectEntering(SelectEnterEventArgs args) => OnSelectEntering(args);
        void IXRSelectInteractor.OnSelectEntered(SelectEnterEventArgs args) => OnSelectEntered(args);
        void IXRSelectInteractor.OnSelectExiting(SelectExitEventArgs args) => OnSelectExiting(args);
        void IXRSelectInteractor.OnSelectExited(SelectExitEventArgs args) => OnSelectExited(args);
        void IXRHoverInteractor.OnHoverEntering(HoverEnterEventArgs args) => OnHoverEntering(args);
        void IXRHoverInteractor.OnHoverEntered(HoverEnterEventArgs args) => OnHoverEntered(args);
        void IXRHoverInteractor.OnHoverExiting(HoverExitEventArgs args) => OnHoverExiting(args);
        void IXRHoverInteractor.OnHoverExited(HoverExitEventArgs args) => OnHoverExited(args);
    }

    public abstract class XRBaseInputInteractor : XRBaseInteractor
    {
        [SerializeField] XRInputButtonReader m_SelectInput = new XRInputButtonReader("Select");

        protected override void OnEnable()
        {
            base.OnEnable();
            m_SelectInput.EnableDirectActionIfModeUsed();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_SelectInput.DisableDirectActionIfModeUsed();
        }

        // The default State Change trigger: it selects on the frame its select input is pressed and keeps what it selects while
        // the input is held; a manual interaction selects until it ends.
        public override bool isSelectActive =>
            isPerformingManualInteraction || m_SelectInput.ReadWasPerformedThisFrame() || (hasSelection && m_SelectInput.ReadIsPerformed());
    }

    public class XRRayInteractor : XRBaseInputInteractor
    {
        [SerializeField] Transform m_RayOriginTransform;
        [SerializeField] float m_MaxRaycastDistance = 30f;
        [SerializeField] LayerMask m_RaycastMask = -1;
        /// <summary>
        /// Velocity and acceleration are only stored here; this stub casts and draws only a
        /// straight line, while the toolkit uses them for its projectile line type.
        /// </summary>
        [SerializeField] float m_Velocity = 16f;
        [SerializeField] float m_Acceleration = 9.8f;
        [SerializeField] bool m_ManipulateAttachTransform = true;
        /// <summary>
        /// These UI hover events are stored but never raised in this stub; in the toolkit they fire
        /// when the ray hovers UI through the XR UI input module.
        /// </summary>
        [SerializeField] UIHoverEnterEvent m_UIHoverEntered = new UIHoverEnterEvent();
        [SerializeField] UIHoverExitEvent m_UIHoverExited = new UIHoverExitEvent();

        public Transform rayOriginTransform
        {
            get => m_RayOriginTransform != null ? m_RayOriginTransform : transform;
            set => m_RayOriginTransform = value;
        }

        public float maxRaycastDistance { get => m_MaxRaycastDistance; set => m_MaxRaycastDistance = value; }
        public LayerMask raycastMask { get => m_RaycastMask; set => m_RaycastMask = value; }
        public float velocity { get => m_Velocity; set => m_Velocity = value; }
        public float acceleration { get => m_Acceleration; set => m_Acceleration = value; }
        public bool manipulateAttachTransform { get => m_ManipulateAttachTransform; set => m_ManipulateAttachTransform = value; }
        public UIHoverEnterEvent uiHoverEntered { get => m_UIHoverEntered; set => m_UIHoverEntered = value; }
        public UIHoverExitEvent uiHoverExited { get => m_UIHoverExited; set => m_UIHoverExited = value; }

        Pose m_AttachLocalPose;

        protected override void Awake()
        {
            base.Awake();
            m_AttachLocalPose = new Pose(attachTransform.localPosition, attachTransform.localRotation);
        }

        // The interactable whose collider the ray hits first (anything else it hits blocks those behind).
        public override void GetValidTargets(List<IXRInteractable> targets)
        {
            targets.Clear();
            if (TryGetCurrent3DRaycastHit(out RaycastHit hit) && interactionManager != null && interactionManager.TryGetInteractableForCollider(hit.collider, out IXRInteractable interactable))
                targets.Add(interactable);
        }

        // Without force grab, what it selects is held where the ray hits it: its attach transform goes there, and back when it lets go.
        protected override void OnSelectEntering(SelectEnterEventArgs args)
        {
            base.OnSelectEntering(args);
            if (TryGetCurrent3DRaycastHit(out RaycastHit hit)) attachTransform.position = hit.point;
        }

        protected override void OnSelectExiting(SelectExitEventArgs args)
        {
            base.OnSelectExiting(args);
            attachTransform.SetLocalPositionAndRotation(m_AttachLocalPose.position, m_AttachLocalPose.rotation);
        }

        // The ray along the origin's forward axis, cast against the scene's colliders.
        public bool TryGetCurrent3DRaycastHit(out RaycastHit raycastHit)
        {
            Transform origin = rayOriginTransform;
            // No QueryTriggerInteraction is passed, so whether trigger colliders are hit follows
            // the global physics setting; the toolkit's ray ignores triggers by default.
            return Physics.Raycast(origin.position, origin.forward, out raycastHit, m_MaxRaycastDistance, m_RaycastMask);
        }

        // The straight line from the ray origin to its full length.
        public bool GetLinePoints(ref Vector3[] linePoints, out int numPoints)
        {
            Transform origin = rayOriginTransform;
            if (linePoints == null || linePoints.Length < 2) linePoints = new Vector3[2];
            linePoints[0] = origin.position;
            linePoints[1] = origin.position + origin.forward * m_MaxRaycastDistance;
            numPoints = 2;
            return true;
        }
    }

    /// <summary>
    /// With no override of GetValidTargets, this poke interactor never hovers or selects anything,
    /// unlike the toolkit's, which pokes interactables it touches.
    /// </summary>
    public class XRPokeInteractor : XRBaseInteractor { }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors.Visuals
{
    /// <summary>
    /// Only the width is kept; nothing is drawn, whereas the toolkit's line visual renders the
    /// interactor's line with a LineRenderer.
    /// </summary>
    public class XRInteractorLineVisual : MonoBehaviour
    {
        [SerializeField] float m_LineWidth = 0.02f;

        public float lineWidth
        {
            get => m_LineWidth;
            set => m_LineWidth = value;
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.UI
{
    public struct TrackedDeviceModel
    {
        public bool isScrollable { get; set; }
    }

    public class UIHoverEventArgs
    {
        public IXRInteractor interactorObject { get; set; }
        public GameObject uiObject { get; set; }
        public TrackedDeviceModel deviceModel { get; set; }
    }

    [Serializable] public sealed class UIHoverEnterEvent : UnityEvent<UIHoverEventArgs> { }
    [Serializable] public sealed class UIHoverExitEvent : UnityEvent<UIHoverEventArgs> { }
}
