using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using xde.client.core;
using RalmeTor.Core.Component;
using xde;
using xde_types.core;

namespace RalmeTor.Core
{
    /// <summary>
    /// Represent an XDE manipulator
    /// </summary>
    [AddComponentMenu("XDE/Manipulation/Xde Velocity Based Manipulator")]
    public class XdeVelocityBasedManipulator : XdeManipulator, IXdeStateLoader, IXdePermissionUser
    {
        /// <summary>
        /// Enable autoatically the attachement at start
        /// </summary>
        public bool autoAttach = true;

        /// <summary>
        /// Device friction
        /// </summary>
        public double tau = 0.01;

        /// <summary>
        /// Whether the frame of the main camera will be used as an observation frame to project the manipulator basis
        /// </summary>
        public bool useObservationFrame = true;

        /// <summary>
        /// Client identifier
        /// </summary>
        [HideInInspector]
        [System.Obsolete]
        public string clientId = "";

        /// <summary>
        /// Injected by Zenject; DetachAsync uses it without a null check.
        /// </summary>
        [Inject]
        private UCVelocityBasedManipulator m_component;

        /// <summary>
        /// Device associated to a manipulator
        /// </summary>
        public XdeVelocityDevice device;

        /// <summary>
        /// Body associated to a manipulator
        /// </summary>
        public XdeRigidBody targetRigidBody;

        /// <summary>
        /// Observation frame
        /// </summary>
        public Transform observationFrame;

        /// <summary>
        /// Refreshed only by UpdatePermission; with no filter every permission check passes.
        /// </summary>
        private IXdePermissionFilter permissionFilter;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        internal UCVelocityBasedManipulator Component => m_component;

        /// <summary>
        /// returns the associeted engine Unity component
        /// </summary>
        public override IUnityComponent UnityComponent => m_component;

        // Menu item
        void Reset()
        {
            // Editor reset hook: the device defaults to a space mouse on the same object, and the
            // main camera becomes the observation frame when one exists.
            device = GetComponent<XdeSpaceMouse>();
            targetRigidBody = GetComponent<XdeRigidBody>();
            if (Camera.main != null)
            {
                observationFrame = Camera.main.transform;
            }
        }

        /// <summary>
        /// Looks up the filter early so the simulation callbacks can check permission.
        /// </summary>
        void Awake()
        {
            UpdatePermission();
        }

        /// <summary>
        /// Returns true when no IXdePermissionFilter is present on this GameObject.
        /// </summary>
        public bool CheckPermission()
        {
            var _res = true;

            if (permissionFilter != null)
            {
                _res = permissionFilter.HasPermission();
            }

            return _res;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        /// <summary>
        /// The device must be set before attaching; failures are only logged, so simulation start
        /// continues.
        /// </summary>
        public async Task OnSimulationStarted()
        {
            if (CheckPermission())
            {
                try
                {
                    await m_component.SetDevice();
                    if (autoAttach)
                    {
                        await AttachAsync();
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        /// <summary>
        /// Detach is not wrapped in try/catch, unlike attach at start.
        /// </summary>
        public async Task OnSimulationEnded()
        {
            if (CheckPermission())
            {
                await DetachAsync();
            }
        }

        public override bool AutoAttach { get => autoAttach; set => autoAttach = value; }


        /// <summary>
        /// Returns whether the manipulator is attached to a rigid body (asynchronous version).
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> IsAttachedAsync()
        {
            // Reports false, rather than throwing, when the component was not injected.
            var _res = m_component != null;
            if (_res)
            {
                _res = await m_component.IsAttached();
            }
            return _res;
        }


        /// <summary>
        /// Returns the attached rigid body
        /// </summary>
        public override XdeBody TargetRigidBody => targetRigidBody;

        public override async void SetTargetRigidBody(XdeBody value)
        {
            await SetTargetRigidBodyAsync(value);
        }

        /// <summary>
        /// asynchronous version of SetTargetRigidBody
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task SetTargetRigidBodyAsync(XdeBody value)
        {
            // The target is changed only while detached; a value that is not an XdeRigidBody
            // becomes null.
            if (!(await IsAttachedAsync()))
            {
                targetRigidBody = value as XdeRigidBody;
            }
        }


        /// <summary>
        /// Attach the specified rigid body to the manipulator.
        /// </summary>
        /// <param name="rb"></param>
        public override async Task<bool> AttachRigidBodyAsync(XdeBody rb)
        {
            // Rejects null, inactive and non-rigid bodies before any engine call.
            if (rb == null || !rb.isActiveAndEnabled || !(rb is XdeRigidBody))
            {
                return false;
            }

            if (device == null)
            {
                Debug.LogError(string.Format("[{0}]: No device found", name), this);
                return false;
            }

            if (await IsAttachedAsync())
            {
                // When already attached, succeeds only if rb is the current target; it never
                // switches bodies.
                return rb == targetRigidBody;
            }

            if (m_component != null)
            {
                // The target is assigned before Attach, so it stays set even if the engine attach
                // returns false.
                targetRigidBody = rb as XdeRigidBody;
                return await m_component.Attach();
            }
            return false;
        }

        /// <summary>
        /// Attach the target rigid body to the manipulator.
        /// </summary>
        public override async Task<bool> AttachAsync()
        {
            return await AttachRigidBodyAsync(targetRigidBody);
        }


        /// <summary>
        /// Detach the manipulator from its attached rigit body.
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> DetachAsync()
        {
            // No null guard, unlike IsAttachedAsync.
            return await m_component.Detach();
        }

        /// <summary>
        /// Receiver of the remote call RPCOnAttach
        /// </summary>
        /// <param name="attach"></param>
        /// <param name="bodyId"></param>
        [XdeNetwork.XdeRPC]
        protected override void RPCRefreshAttachedRigidBody(bool attach, long bodyId)
        {
            // Overridden only to carry the XdeRPC attribute on this type.
            base.RPCRefreshAttachedRigidBody(attach, bodyId);
        }

        /// <summary>
        /// Attach asynchronously the manipulator to a rigid body.
        /// </summary>
        public async void Attach()
        {
            await AttachAsync();
        }

        /// <summary>
        /// Detach the manipulator from a rigid body.
        /// </summary>
        public async void Detach()
        {
            await DetachAsync();
        }

        public void Update()
        {
            // Input is pushed every frame, but only while an observation frame is assigned.
            if (m_component != null && observationFrame != null)
            {
                m_component.Write();
            }
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            // The saved state of this manipulator is just the autoAttach flag.
            if (o.GetType() == typeof(bool))
            {
                autoAttach = (bool)o;
                return true;
            }


            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            bool _b = false;
            // The returned value is the deserializer result, used by the caller as the next
            // offset.
            var _res = xde_types.xde_bool.deserialize(src, ref _b, offset);
            ApplyState(_b, apply_velocity);
            return _res;
        }
    }
}
