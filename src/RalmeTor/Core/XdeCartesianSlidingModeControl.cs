/*
 * Keeps the settings of a Cartesian sliding-mode coupling between a first rigid body and an
 * optional second body, and forwards them to an injected UCCartesianSlidingModeControl. Injection
 * registers the behaviour and seeds the coupling flag. Each frame, when a client exists and the
 * permission filter allows, Update refreshes the desired position from a transform and has the
 * component write it. The setters store values locally and then await the matching component call.
 * ApplyState restores only enableOnStart.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Bodies/Xde Cartesian Sliding Mode Control")]
    public class XdeCartesianSlidingModeControl : XdeBehaviour, IXdeStateLoader, IXdePermissionUser
    {
        /// <summary>
        /// Every forwarding method checks this for null, so the behaviour still keeps its field
        /// values when nothing is injected.
        /// </summary>
        [Zenject.Inject]
        UCCartesianSlidingModeControl m_component;
        internal UCCartesianSlidingModeControl Component { get { return m_component; } }
        public override IUnityComponent UnityComponent { get { return m_component; } }

        public XdeRigidBody firstTargetRigidBody;
        [Tooltip("Second body to control, if left empty, will be ground")]
        public XdeRigidBody secondTargetRigidBody;

        /// <summary>
        /// Stored here and sent to the component only through SetGainsAsync.
        /// </summary>
        public double br = 10.0;
        public double bt = 100.0;
        /// <summary>
        /// Sent to the component only through SetSaturationAsync, together with the force
        /// threshold.
        /// </summary>
        public double torqueSaturationThreshold = 100.0;
        public double forceSaturationThreshold = 100.0;
        public bool enableOnStart = true;
        [Tooltip("If not using a transform for desired position, the desired position will be set to the initial relative position")]
        public bool autoComputeRelPositionAtStart = true;

        private IXdePermissionFilter permissionFilter;
        /// <summary>
        /// This flag is set before the component call is awaited, so it holds the last requested
        /// value even if that call does not complete.
        /// </summary>
        private bool couplingEnabled = false; // state of the coupling

        [Zenject.Inject]
        void Register()
        {
            // Registration happens only when enabled in the hierarchy, but the coupling flag is
            // seeded from enableOnStart either way.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
            couplingEnabled = enableOnStart;
        }

        /// <summary>
        /// When this is assigned, every permitted Update overwrites relDesPosition, including
        /// values set through WriteDesiredRelativePositionValue.
        /// </summary>
        public Transform desiredRelativePosition; // should be located expressed in  firstTargetRigidbody frame
        public Displacement relDesPosition;
        public Twist relDesVelocity;

        // Use this for initialization
        void Awake()
        {
            // The filter is cached once here, so a filter component added later is seen only after
            // UpdatePermission is called again.
            UpdatePermission();
        }

        void Reset()
        {
            // In the editor Reset, this defaults the first body to one on the same GameObject, but
            // only when none is already set.
            if (firstTargetRigidBody == null)
            {
                firstTargetRigidBody = GetComponent<XdeRigidBody>();
            }
        }

        public bool CheckPermission()
        {
            // Having no filter component counts as permission granted.
            bool ret = true;
            if (permissionFilter != null)
            {
                ret = permissionFilter.HasPermission();
            }
            return ret;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        public void ComputeDesiredPositionFromTransform()
        {
            if (desiredRelativePosition != null)
            {
                // This takes the transform's world pose as it is, with no conversion into either
                // body's frame.
                relDesPosition = Displacement.FromTransformWorld(desiredRelativePosition);
            }
        }

        public void InitializeRelPosition()
        {
            // If the first body is not enabled, relDesPosition keeps its previous value.
            if (EnabledInHierarchy(firstTargetRigidBody))
            {
                if (EnabledInHierarchy(secondTargetRigidBody))
                {
                    Displacement disI = xde.unity.math.Displacement.FromTransformWorld(firstTargetRigidBody.transform);
                    Displacement disJ = xde.unity.math.Displacement.FromTransformWorld(secondTargetRigidBody.transform);
                    relDesPosition = disJ.inverse * disI;
                }
                else
                {
                    // With no enabled second body, the target is the first body's own world pose.
                    relDesPosition = Displacement.FromTransformWorld(firstTargetRigidBody.transform);
                }
            }
        }

        void Update()
        {
            if (m_component != null)
            {
                if (m_component.ClientComponent != null)
                {
                    if (CheckPermission())
                    {
                        // The position is computed before Write so that the write sends this
                        // frame's value.
                        ComputeDesiredPositionFromTransform();
                        m_component.Write();
                    }
                }
            }
        }

        public bool CouplingEnabled { get { return couplingEnabled; } }

        /// <summary>
        /// This is a fire-and-forget wrapper for callers that cannot await, such as UI events.
        /// </summary>
        public async void EnableCoupling(bool value)
        {
            await EnableCouplingAsync(value);
        }

        public async Task EnableCouplingAsync(bool value)
        {
            if (m_component != null)
            {
                couplingEnabled = value;
                if (value)
                {
                    await m_component.EnableCoupling();
                }
                else
                {
                    await m_component.DisableCoupling();
                }
            }

        }

        public async Task SetFirstTargetAsync(XdeRigidBody target)
        {

            // With no component, the target is only stored; otherwise it is kept only when
            // SetTargetI reports success.
            if (m_component == null || (m_component != null && await m_component.SetTargetI(target)))
            {
                firstTargetRigidBody = target;
            }
        }

        public async Task SetSecondTargetAsync(XdeRigidBody target)
        {

            if (m_component == null || (m_component != null && await m_component.SetTargetJ(target)))
            {
                secondTargetRigidBody = target;
            }
        }

        public async void SetGains(double br, double bt)
        {
            await SetGainsAsync(br, bt);
        }
        public async Task SetGainsAsync(double br, double bt)
        {
            // The fields are updated even without a component, so the values are kept for later
            // use.
            this.bt = bt;
            this.br = br;
            if (m_component != null)
            {
                await m_component.SetGains(br, bt);
            }

        }

        public async void SetSaturation(double torque, double force)
        {
            await SetSaturationAsync(torque, force);
        }
        public async Task SetSaturationAsync(double torque, double force)
        {
            torqueSaturationThreshold = torque;
            forceSaturationThreshold = force;
            if (m_component != null)
            {
                await m_component.SetSaturation(torque, force);
            }
        }

        public void WriteDesiredRelativePositionValue(Displacement value)
        {
            // The value is written at once rather than waiting for Update.
            this.relDesPosition = value;
            if (m_component != null)
            {
                m_component.Write();
            }
        }
        public void WriteDesiredRelativeVelocityValue(Twist value)
        {
            this.relDesVelocity = value;
            if (m_component != null)
            {
                m_component.Write();
            }
        }

        public bool ApplyState(System.Object o, bool apply_velocity)
        {
            var ret = false;
            // Only a boxed bool is accepted; any other type leaves the state unchanged and returns
            // false.
            if (o.GetType() == typeof(bool))
            {
                enableOnStart = (bool)o;
                ret = true;
            }
            return ret;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            var b = false;
            // This returns whatever the deserializer returns, after applying the decoded flag.
            var value = xde_types.xde_bool.deserialize(src, ref b, offset);
            ApplyState(b, apply_velocity);
            return value;
        }
    }
}
