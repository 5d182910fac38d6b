// Stand-in for the XR Interaction Toolkit 3 package (UnityEngine.XR.Interaction.Toolkit.Locomotion and .Teleportation, .Gravity, .Comfort): providers whose states a mediator drives and whose body transformations move the XR origin.
using System;
using System.Collections.Generic;
using Unity.XR.CoreUtils;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion
{
    /// <summary>
    /// Stands in for XRI locomotion. A provider asks its mediator to prepare, start or end; the
    /// mediator records each provider's state and fires that provider's start and end events. Only
    /// a provider in the Moving state can queue body transformations on the mediator's
    /// XRBodyTransformer, which applies and clears them on its next Update against the XR origin.
    /// The mediator's Update moves preparing providers to Moving once canStartMoving allows, and
    /// moves ended ones back to Idle. On a frame where its provider is moving, the teleportation
    /// provider queues the orientation transformations the request asks for and a ground-position
    /// one, then ends locomotion.
    /// </summary>
    public enum LocomotionState { Idle = 0, Preparing = 1, Moving = 2, Ended = 3 }

    public static class LocomotionStateExtensions
    {
        public static bool IsActive(this LocomotionState state) => state == LocomotionState.Preparing || state == LocomotionState.Moving;
    }

    public abstract class LocomotionProvider : MonoBehaviour
    {
        [SerializeField] LocomotionMediator m_Mediator;

        public LocomotionMediator mediator { get => m_Mediator; set => m_Mediator = value; }
        public LocomotionState locomotionState => m_Mediator != null ? m_Mediator.GetProviderLocomotionState(this) : LocomotionState.Idle;
        public bool isLocomotionActive => locomotionState.IsActive();
        public virtual bool canStartMoving => true;

        public event Action<LocomotionMediator> locomotionStarted;
        public event Action<LocomotionProvider> locomotionEnded;

        // The mediator above this object, else the scene's.
        protected virtual void Awake()
        {
            if (m_Mediator == null) m_Mediator = GetComponentInParent<LocomotionMediator>();
            if (m_Mediator == null) m_Mediator = FindAnyObjectByType<LocomotionMediator>();
        }

        protected bool TryPrepareLocomotion() => m_Mediator != null && m_Mediator.TryPrepareLocomotion(this);
        protected bool TryStartLocomotionImmediately() => m_Mediator != null && m_Mediator.TryStartLocomotion(this);
        protected bool TryEndLocomotion() => m_Mediator != null && m_Mediator.TryEndLocomotion(this);

        // Only while moving.
        protected bool TryQueueTransformation(IXRBodyTransformation bodyTransformation)
        {
            if (locomotionState != LocomotionState.Moving || m_Mediator.bodyTransformer == null) return false;
            m_Mediator.bodyTransformer.QueueTransformation(bodyTransformation);
            return true;
        }

        internal void OnLocomotionStart() => locomotionStarted?.Invoke(m_Mediator);
        internal void OnLocomotionEnd() => locomotionEnded?.Invoke(this);
    }

    // Holds each provider's state: preparing providers start moving once they can, ended ones go back to idle.
    public class LocomotionMediator : MonoBehaviour
    {
        [SerializeField] XRBodyTransformer m_BodyTransformer;

        readonly Dictionary<LocomotionProvider, LocomotionState> m_States = new Dictionary<LocomotionProvider, LocomotionState>();

        public XRBodyTransformer bodyTransformer
        {
            get
            {
                if (m_BodyTransformer == null) m_BodyTransformer = GetComponent<XRBodyTransformer>();
                return m_BodyTransformer;
            }
            set => m_BodyTransformer = value;
        }

        public LocomotionState GetProviderLocomotionState(LocomotionProvider provider) =>
            m_States.TryGetValue(provider, out LocomotionState state) ? state : LocomotionState.Idle;

        internal bool TryPrepareLocomotion(LocomotionProvider provider)
        {
            if (GetProviderLocomotionState(provider).IsActive()) return false;
            m_States[provider] = LocomotionState.Preparing;
            return true;
        }

        internal bool TryStartLocomotion(LocomotionProvider provider)
        {
            if (GetProviderLocomotionState(provider) == LocomotionState.Moving) return false;
            m_States[provider] = LocomotionState.Moving;
            provider.OnLocomotionStart();
            return true;
        }

        internal bool TryEndLocomotion(LocomotionProvider provider)
        {
            if (!GetProviderLocomotionState(provider).IsActive()) return false;
            m_States[provider] = LocomotionState.Ended;
            provider.OnLocomotionEnd();
            return true;
        }

        protected virtual void Update()
        {
            foreach (KeyValuePair<LocomotionProvider, LocomotionState> entry in new List<KeyValuePair<LocomotionProvider, LocomotionState>>(m_States))
            {
                if (entry.Value == LocomotionState.Preparing && entry.Key != null && entry.Key.canStartMoving) TryStartLocomotion(entry.Key);
                else if (entry.Value == LocomotionState.Ended) m_States[entry.Key] = LocomotionState.Idle;
            }
        }
    }

    public interface IXRBodyTransformation
    {
        void Apply(XRMovableBody body);
    }

    // The user's body: the XR origin and the camera it carries.
    public class XRMovableBody
    {
        public XRMovableBody(XROrigin xrOrigin) { this.xrOrigin = xrOrigin; }

        public XROrigin xrOrigin { get; }
        public Transform originTransform => xrOrigin.Origin != null ? xrOrigin.Origin.transform : xrOrigin.transform;

        // The camera's position brought down to the origin's floor plane.
        public Vector3 GetBodyGroundWorldPosition()
        {
            Transform origin = originTransform;
            Camera camera = xrOrigin.Camera;
            if (camera == null) return origin.position;
            return origin.position + Vector3.ProjectOnPlane(camera.transform.position - origin.position, origin.up);
        }
    }

    // Applies the queued transformations to the XR origin each frame, in order.
    public class XRBodyTransformer : MonoBehaviour
    {
        [SerializeField] XROrigin m_XROrigin;

        readonly List<IXRBodyTransformation> m_Queue = new List<IXRBodyTransformation>();

        public XROrigin xrOrigin
        {
            get
            {
                if (m_XROrigin == null) m_XROrigin = FindAnyObjectByType<XROrigin>();
                return m_XROrigin;
            }
            set => m_XROrigin = value;
        }

        /// <summary>
        /// Transformations run in the order they are queued. XRI's QueueTransformation also takes a
        /// priority that reorders them, which this stub lacks.
        /// </summary>
        public void QueueTransformation(IXRBodyTransformation transformation) => m_Queue.Add(transformation);

        protected virtual void Update()
        {
            if (m_Queue.Count == 0) return;
            IXRBodyTransformation[] queued = m_Queue.ToArray();
            m_Queue.Clear();
            if (xrOrigin == null) return;
            var body = new XRMovableBody(xrOrigin);
            foreach (IXRBodyTransformation t in queued) t.Apply(body);
        }
    }

    public class XRBodyYawRotation : IXRBodyTransformation
    {
        public float angleDelta { get; set; }

        public virtual void Apply(XRMovableBody body)
        {
            Transform origin = body.originTransform;
            origin.RotateAround(body.GetBodyGroundWorldPosition(), origin.up, angleDelta);
        }
    }

    public class XRBodyGroundPosition : IXRBodyTransformation
    {
        public Vector3 targetPosition { get; set; }

        public virtual void Apply(XRMovableBody body)
        {
            body.originTransform.position += targetPosition - body.GetBodyGroundWorldPosition();
        }
    }

    public class XRBodyUpAlignment : IXRBodyTransformation
    {
        public Vector3 targetUp { get; set; }

        public virtual void Apply(XRMovableBody body) => body.xrOrigin.MatchOriginUp(targetUp);
    }

    public class XRCameraForwardXZAlignment : IXRBodyTransformation
    {
        public Vector3 targetDirection { get; set; }

        public virtual void Apply(XRMovableBody body) => body.xrOrigin.MatchOriginUpCameraForward(body.originTransform.up, targetDirection);
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation
{
    public enum MatchOrientation { WorldSpaceUp = 0, TargetUp = 1, TargetUpAndForward = 2, None = 3 }

    public struct TeleportRequest
    {
        public Vector3 destinationPosition;
        public Quaternion destinationRotation;
        public float requestTime;
        public MatchOrientation matchOrientation;
    }

    // Moves the XR origin to the queued request once locomotion starts.
    public class TeleportationProvider : LocomotionProvider
    {
        [SerializeField] float m_DelayTime;

        float m_DelayStartTime;

        public float delayTime { get => m_DelayTime; set => m_DelayTime = value; }
        protected TeleportRequest currentRequest { get; set; }
        protected bool validRequest { get; set; }

        public XRBodyUpAlignment upTransformation { get; set; } = new XRBodyUpAlignment();
        public XRCameraForwardXZAlignment forwardTransformation { get; set; } = new XRCameraForwardXZAlignment();
        public XRBodyGroundPosition positionTransformation { get; set; } = new XRBodyGroundPosition();

        public override bool canStartMoving => m_DelayTime <= 0f || Time.time - m_DelayStartTime >= m_DelayTime;

        public virtual bool QueueTeleportRequest(TeleportRequest teleportRequest)
        {
            currentRequest = teleportRequest;
            validRequest = true;
            return true;
        }

        protected virtual void Update()
        {
            if (!validRequest) return;

            if (locomotionState == LocomotionState.Idle)
            {
                if (m_DelayTime > 0f)
                {
                    if (TryPrepareLocomotion()) m_DelayStartTime = Time.time;
                }
                else
                {
                    TryStartLocomotionImmediately();
                }
            }

            if (locomotionState != LocomotionState.Moving) return;

            TeleportRequest request = currentRequest;
            switch (request.matchOrientation)
            {
                case MatchOrientation.WorldSpaceUp:
                    upTransformation.targetUp = Vector3.up;
                    TryQueueTransformation(upTransformation);
                    break;
                case MatchOrientation.TargetUp:
                    upTransformation.targetUp = request.destinationRotation * Vector3.up;
                    TryQueueTransformation(upTransformation);
                    break;
                case MatchOrientation.TargetUpAndForward:
                    upTransformation.targetUp = request.destinationRotation * Vector3.up;
                    TryQueueTransformation(upTransformation);
                    forwardTransformation.targetDirection = request.destinationRotation * Vector3.forward;
                    TryQueueTransformation(forwardTransformation);
                    break;
            }
            positionTransformation.targetPosition = request.destinationPosition;
            TryQueueTransformation(positionTransformation);
            TryEndLocomotion();
            validRequest = false;
        }
    }

    public abstract class BaseTeleportationInteractable : XRBaseInteractable
    {
        [SerializeField] TeleportationProvider m_TeleportationProvider;
        [SerializeField] MatchOrientation m_MatchOrientation = MatchOrientation.WorldSpaceUp;

        public TeleportationProvider teleportationProvider { get => m_TeleportationProvider; set => m_TeleportationProvider = value; }
        public MatchOrientation matchOrientation { get => m_MatchOrientation; set => m_MatchOrientation = value; }

        // Queues the request with the provider, found in the scene when none is set.
        protected bool SendTeleportRequest(TeleportRequest request)
        {
            if (m_TeleportationProvider == null) m_TeleportationProvider = FindAnyObjectByType<TeleportationProvider>();
            if (m_TeleportationProvider == null) return false;
            return m_TeleportationProvider.QueueTeleportRequest(request);
        }
    }

    public class TeleportationAnchor : BaseTeleportationInteractable
    {
        [SerializeField] Transform m_TeleportAnchorTransform;

        public Transform teleportAnchorTransform
        {
            get => m_TeleportAnchorTransform != null ? m_TeleportAnchorTransform : transform;
            set => m_TeleportAnchorTransform = value;
        }

        public void RequestTeleport()
        {
            Transform anchor = teleportAnchorTransform;
            SendTeleportRequest(new TeleportRequest
            {
                destinationPosition = anchor.position,
                destinationRotation = anchor.rotation,
                matchOrientation = matchOrientation,
                requestTime = Time.time
            });
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Gravity
{
    public enum GravityOverride { ForcedOff = 0, ForcedOn = 1 }

    public interface IGravityController
    {
        bool canProcess { get; }
        bool gravityPaused { get; }
        bool TryLockGravity(GravityOverride gravityOverride);
        void RemoveGravityLock();
        void OnGroundedChanged(bool isGrounded);
        void OnGravityLockChanged(GravityOverride gravityOverride);
    }

    // Keeps the gravity locks of its controllers; it moves nothing by itself.
    public class GravityProvider : LocomotionProvider
    {
        /// <summary>
        /// useGravity is not read in this stub, whereas in XRI it decides whether the provider
        /// applies gravity at all.
        /// </summary>
        [SerializeField] bool m_UseGravity = true;

        readonly List<IGravityController> m_Locks = new List<IGravityController>();
        readonly List<IGravityController> m_Controllers = new List<IGravityController>();

        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }

        protected override void Awake()
        {
            base.Awake();
            GetComponentsInChildren(true, m_Controllers);
        }

        public bool TryLockGravity(IGravityController controller, GravityOverride gravityOverride)
        {
            if (controller == null || !controller.canProcess) return false;
            if (!m_Locks.Contains(controller)) m_Locks.Add(controller);
            foreach (IGravityController c in m_Controllers.ToArray()) c.OnGravityLockChanged(gravityOverride);
            return true;
        }

        public void UnlockGravity(IGravityController controller) => m_Locks.Remove(controller);
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Comfort
{
    [Serializable]
    public class VignetteParameters
    {
        public float apertureSize = 0.7f;
        public float featheringEffect = 0.2f;
    }

    /// <summary>
    /// Only the default parameters are kept here, whereas XRI's controller also renders the
    /// tunneling vignette and fades it in while locomotion providers move.
    /// </summary>
    public class TunnelingVignetteController : MonoBehaviour
    {
        [SerializeField] VignetteParameters m_DefaultParameters = new VignetteParameters();

        public VignetteParameters defaultParameters { get => m_DefaultParameters; set => m_DefaultParameters = value; }
    }
}
