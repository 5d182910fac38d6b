/*
 * Unity behaviour that drives a grasp manipulator through an injected UCGraspManipulator. It keeps
 * grasp settings in serialized fields and pushes them to that component on request, and it
 * forwards attach, detach and query calls to it. Each task-returning method first checks that the
 * component was injected and returns false or null when it was not; otherwise it awaits the
 * component. Multi-step updates stop at the first step that returns false. The async void methods
 * are fire-and-forget wrappers of those tasks, and Update polls two transforms every frame to
 * detach automatically, gated by an optional permission filter found on the same GameObject.
 */
using UnityEngine;
using UnityGinger;
using Zenject;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using xde.unity.math;
using xde_types.core;
using RalmeTor.Core.Component;
using XdeNetwork;

using DVector3 = xde.client.math.DVector3;
using DQuaternion = xde.client.math.DQuaternion;

namespace RalmeTor.Core
{
    //
    // XdeGraspManipulator
    //
    [AddComponentMenu("XDE/Manipulation/Xde Grasp Manipulator")]
    public class XdeGraspManipulator : XdeManipulator, IXdePermissionUser {

        /// <summary>
        /// Filled by Zenject and left null when nothing is bound, which is why every forwarding
        /// method tests it before use.
        /// </summary>
        [Inject]
        UCGraspManipulator m_component;
        internal UCGraspManipulator Component { get { return m_component; } }

        public override Component.IUnityComponent UnityComponent {
            get { return m_component; }
        }

        // All registered body (including coupled-joint-bodies)
        public List<XdeRigidBody> graspBodies = new List<XdeRigidBody>();
        [HideInInspector]
        public List<XdeRigidBody> coupledGraspBodies = new List<XdeRigidBody>();
        public List<XdeBody> targetBodies = new List<XdeBody>();

        //
        // GraspParameters
        //
        public XdeRigidBody mainGraspBody;

        [HideInInspector]
        public bool autoComputeGains = true;
        [HideInInspector]
        public double kt = 1000.0; // translation stiffness
        [HideInInspector]
        public double kr = 100.0; // rotation stiffness
        [HideInInspector]
        public double bt = 100.0; // translation damping
        [HideInInspector]
        public double br = 10.0; // rotation damping
        [HideInInspector]
        public double tau = 0.01; // time constant in seconds (if autoComputeGains = true)

        [HideInInspector]
        public bool autoComputeRotationGains = true;

        [HideInInspector]
        public double rotationTau = 0.01; // time constant in seconds (if autoComputeGains = true)

        /// <summary>
        /// Sent by UpdateGraspOffsetAsync, which sends graspOffset only when this mode is
        /// gom_centered_at_frame.
        /// </summary>
        [HideInInspector]
        public grasp_offset_mode graspOffsetMode;
        [HideInInspector]
        public Displacement graspOffset = Displacement.identity;
        [HideInInspector]
        public double attachMinDist = 0.2;
        [HideInInspector]
        public bool useBilateralCoupling = true;
        [HideInInspector]
        public bool enableSaturation = false;
        /// <summary>
        /// Sent together with rotSaturation by UpdateSaturationAsync, and only after the component
        /// has accepted the enableSaturation flag.
        /// </summary>
        [HideInInspector]
        public double posSaturation = 0.03;
        [HideInInspector]
        public double rotSaturation = 0.3;

        /// <summary>
        /// When true, Update compares the world positions of autoDetachDeviceNode and
        /// autoDetachBodyNode and detaches once they are farther apart than
        /// autoDetachDistanceThreshold. Both nodes must be assigned.
        /// </summary>
        [HideInInspector]
        public bool autoDetach = false;
        [HideInInspector]
        public Transform autoDetachDeviceNode;
        [HideInInspector]
        public Transform autoDetachBodyNode;

        // Default target to attach to
        public XdeBody defaultTargetBody;

        /// <summary>
        /// The attached body takes precedence, and defaultTargetBody is the fallback when nothing
        /// is attached. The result is null when neither is set.
        /// </summary>
        public override XdeBody TargetRigidBody {

            get {
                if (attachedBody != null)
                    return attachedBody;
                else
                    return defaultTargetBody;
            }
        }

        /// <summary>
        /// async void wrapper: the caller cannot await the result, and exceptions from the task do
        /// not come back to it.
        /// </summary>
        public override async void SetTargetRigidBody(XdeBody value) {
            await SetTargetRigidBodyAsync(value);
        }

        /// <summary>
        /// The default target only changes while nothing is attached; while attached, the call does
        /// nothing.
        /// </summary>
        public async Task SetTargetRigidBodyAsync(XdeBody value) {
            if(!await IsAttachedAsync())
                defaultTargetBody = value;
        }

        [HideInInspector]
        public float autoDetachDistanceThreshold = 1.0f;

        /// <summary>
        /// Always reads false and ignores assignments, so auto-attach cannot be switched on through
        /// this property.
        /// </summary>
        public override bool AutoAttach
        {
            get
            {
                return false;
            }
            set
            {
                // DISABLED!
            }
        }

        /// <summary>
        /// Reports false when no component was injected; otherwise it returns the component's own
        /// answer.
        /// </summary>
        public override async Task<bool> IsAttachedAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.IsAttached();
            }
            return b;
        }

        public override async Task<bool> AttachRigidBodyAsync(XdeBody rb) {

            if(rb == null || !rb.isActiveAndEnabled) return false;


            // When already attached, no new attach is made. The call reports success only if rb is
            // the body already recorded as the default target.
            if(await IsAttachedAsync())
            {
                return(rb == defaultTargetBody);
            }

            if (m_component != null)
            {
                // defaultTargetBody is recorded before the parameterless Attach call and stays set
                // even if Attach returns false.
                defaultTargetBody = rb;
                return await m_component.Attach();
            }

            return false;
        }

        /// <summary>
        /// Same flow as the overload above, but the attach point is converted with
        /// Displacementd.CastAndNormalize and passed to the component.
        /// </summary>
        public async Task<bool> AttachRigidBodyAsync(XdeBody rb, Displacement attachPointInReferenceFrame) {

            if(rb == null || !rb.isActiveAndEnabled) return false;

            if(await IsAttachedAsync()) {
                return(rb == defaultTargetBody);
            }

            if (m_component != null)
            {
                defaultTargetBody = rb;
                return await m_component.Attach(Displacementd.CastAndNormalize(attachPointInReferenceFrame));
            }

            return false;
        }

        /// <summary>
        /// This and the following Attach methods share one shape: false without a component,
        /// otherwise the component's result. Unlike AttachRigidBodyAsync, they neither check for an
        /// existing attachment nor touch defaultTargetBody.
        /// </summary>
        public override async Task<bool> AttachAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.Attach();
            }
            return b;
        }

        public async Task<bool> AttachAsync(XdeBody rb) {
            bool b = m_component != null;
            if(b) {
                b = await m_component.Attach(rb);
            }
            return b;
        }

        public async Task<bool> AttachAsync(Displacement attachPointInReferenceFrame) {
            bool b = m_component != null;
            if(b) {
                b = await m_component.Attach(Displacementd.CastAndNormalize(attachPointInReferenceFrame));
            }
            return b;
        }

        public async Task<bool> AttachAsync(XdeBody rb, Displacement attachPointInReferenceFrame) {
            bool b = m_component != null;
            if(b) {
                b = await m_component.Attach(rb, Displacementd.CastAndNormalize(attachPointInReferenceFrame));
            }
            return b;
        }

        public async Task<bool> AttachAtMinimalDistanceAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.AttachAtMinimalDistance();
            }
            return b;
        }

        public async Task<bool> AttachAtMinimalDistanceAsync(XdeBody rb) {
            bool b = m_component != null;
            if(b) {
                b = await m_component.AttachAtMinimalDistance(rb);
            }
            return b;
        }

        public async Task<bool> AttachClosestTargetAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.AttachClosestTarget();
            }
            return b;
        }

        public async Task<bool> AttachClosestTargetAsync(Displacement attachPointInReferenceFrame) {
            bool b = m_component != null;
            if(b) {
                b = await m_component.AttachClosestTarget(Displacementd.CastAndNormalize(attachPointInReferenceFrame));
            }
            return b;
        }

        public async Task<bool> AttachClosestTargetAtMinimalDistanceAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.AttachClosestTargetAtMinimalDistance();
            }
            return b;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so without a component Detach is never called and the
        /// result is false.
        /// </summary>
        public override async Task<bool> DetachAsync() {
            return m_component != null && await m_component.Detach();
        }

        /// <summary>
        /// Marked as an XdeRPC entry point here; the body only delegates to the base
        /// implementation.
        /// </summary>
        [XdeRPC]
        protected override void RPCRefreshAttachedRigidBody(bool attach, long bodyId) {
            base.RPCRefreshAttachedRigidBody(attach, bodyId);
        }

        #region Event
        // Event triggered on UpdateGraspBodies()
        public delegate void GraspBodiesChangedHandler();
        /// <summary>
        /// Raised by UpdateGraspBodiesAsync only after the component reports success, and
        /// unconditionally by SendGraspBodiesChangedEvent.
        /// </summary>
        public event GraspBodiesChangedHandler GraspBodiesChangedEvent;

        public void SendGraspBodiesChangedEvent() {
            if(GraspBodiesChangedEvent != null)
                GraspBodiesChangedEvent();
        }
        #endregion

        [HideInInspector]
        [Obsolete]
        public string clientId = "";

        #region State
        /// <summary>
        /// Cached by UpdatePermission; null means no filter, which CheckPermission treats as
        /// permitted.
        /// </summary>
        private IXdePermissionFilter permissionFilter;
        #endregion

        #region Unity
        /// <summary>
        /// Zenject runs [Inject] methods after field injection, so m_component is already set here.
        /// Registration is skipped for objects disabled in the hierarchy.
        /// </summary>
        [Inject]
        void Register() {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// The filter is looked up once, here. A filter component added later is not seen until
        /// UpdatePermission runs again.
        /// </summary>
        void Awake()
        {
            UpdatePermission();
        }

        #endregion

        #region Radix-Ownable

        /// <summary>
        /// Returns true when no filter is cached; otherwise the filter decides.
        /// </summary>
        public bool CheckPermission() {
            bool b = true;
            if(permissionFilter != null) {
                b = permissionFilter.HasPermission();
            }
            return b;
        }

        public void UpdatePermission() {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }
        #endregion

        #region RPC

        // Attach (c# only)
        public async void Attach() {
            await AttachAsync();
        }

        // AttachAtMinimalDistance (c# only)
        public async void AttachAtMinimalDistance() {
            await AttachAtMinimalDistanceAsync();
        }

        // AttachClosestGraspTarget (c# only)
        public async void AttachClosestTarget() {
            await AttachClosestTargetAsync();
        }

        public async void AttachClosestTargetAtMinimalDistance() {
            await AttachClosestTargetAtMinimalDistanceAsync();
        }

        // Detach (c# only)
        public async void Detach() {
            await DetachAsync();
        }

        void Update() {
            // Autodetach from position discrepancy
            if(autoDetach && CheckPermission() && attachedBody != null) {
                // With a node missing, the method logs and returns, so the message repeats every
                // frame while autoDetach is on and a body is attached.
                if(autoDetachDeviceNode == null || autoDetachBodyNode == null) {
                    Debug.Log("You must define a device node and a body node to activate autoDetach.");
                    return;
                }

                // Example: threshold 1.0, device node at (0,0,0) and body node at (0,1.5,0) give a
                // distance of 1.5, which is above 1.0, so Detach runs. Detach is not awaited, so
                // later frames can call it again while attachedBody is still set.
                if(Vector3.Distance(autoDetachDeviceNode.position, autoDetachBodyNode.position) > autoDetachDistanceThreshold) {
                    Detach();
                }
            }
        }

        public async void UpdateGains() {
            await UpdateGainsAsync();
        }

        /// <summary>
        /// Both auto-compute flags are sent before the four gains, and any false stops the chain.
        /// For example, if SetAutoComputeGains returns false, no gains are sent and the result is
        /// false.
        /// </summary>
        public async Task<bool> UpdateGainsAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.SetAutoComputeGains(autoComputeGains);
            }
            if(b) {
                b = await m_component.SetAutoComputeRotationGains(autoComputeRotationGains);
            }
            if(b) {
                b = await m_component.SetGains(kt, kr, bt, br);
            }
            return b;
        }

        public async void UpdateTau() {
            await UpdateTauAsync();
        }

        /// <summary>
        /// Same chain as UpdateGainsAsync, but it ends by sending tau and rotationTau instead of
        /// the gains.
        /// </summary>
        public async Task<bool> UpdateTauAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.SetAutoComputeGains(autoComputeGains);
            }
            if(b) {
                b = await m_component.SetAutoComputeRotationGains(autoComputeRotationGains);
            }
            if(b) {
                b = await m_component.SetTau(tau, rotationTau);
            }
            return b;
        }

        public async void UpdateGraspOffset() {
            await UpdateGraspOffsetAsync();
        }

        /// <summary>
        /// The mode is sent first. Afterwards b is true for any mode other than
        /// gom_centered_at_frame, and the method returns true without sending the offset. In
        /// gom_centered_at_frame mode, b becomes false and the result of SetGraspOffset becomes the
        /// return value.
        /// </summary>
        public async Task<bool> UpdateGraspOffsetAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.SetGraspOffsetMode(graspOffsetMode);
            }
            if(b) {
                b = graspOffsetMode != grasp_offset_mode.gom_centered_at_frame; // only works in this mode
                if(!b) {
                    b = await m_component.SetGraspOffset(Displacementd.CastAndNormalize(graspOffset));
                }
            }
            return b;
        }

        public async void UpdateAttachMinDist()
        {
            await UpdateAttachMinDistAsync();
        }

        public async Task<bool> UpdateAttachMinDistAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.SetAttachMinDist(attachMinDist);
            }
            return b;
        }

        public async void UpdateUseBilateralCoupling() {
            await UpdateUseBilateralCouplingAsync();
        }

        public async Task<bool> UpdateUseBilateralCouplingAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.SetBilateralCoupling(useBilateralCoupling);
            }
            return b;
        }

        public async void UpdateSaturation() {
            await UpdateSaturationAsync();
        }

        /// <summary>
        /// The enable flag goes first; the limits are sent only if the component accepted it.
        /// </summary>
        public async Task<bool> UpdateSaturationAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.EnableSaturation(enableSaturation);
            }
            if(b) {
                b = await m_component.SetSaturation(posSaturation, rotSaturation);
            }
            return b;
        }

        public async void UpdateTargets()
        {
            await UpdateTargetsAsync();
        }

        public async Task<bool> UpdateTargetsAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.UpdateTargets();
            }
            return b;
        }

        public async void UpdateGraspBodies()
        {
            await UpdateGraspBodiesAsync();
        }

        /// <summary>
        /// Listeners hear of a change only when the component update returned true.
        /// </summary>
        public async Task<bool> UpdateGraspBodiesAsync() {
            bool b = m_component != null;
            if(b) {
                b = await m_component.UpdateGraspBodies();
            }

            if (b && GraspBodiesChangedEvent != null)
                GraspBodiesChangedEvent();

            return b;
        }

        /// <summary>
        /// Returns null when no component was injected; otherwise the component's closest target.
        /// </summary>
        public async Task<XdeBody> GetClosestTargetAsync()
        {
            return m_component != null ? await m_component.GetClosestTarget() : null;
        }
        #endregion
    }
} // namespace RalmeTor.Core
