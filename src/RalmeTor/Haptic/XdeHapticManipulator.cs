using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.unity.math;
using xde_types.core;

namespace RalmeTor.Haptic
{
    /// <summary>
    /// Manipulator driven by a haptic device
    /// </summary>
    [AddComponentMenu("XDE/Manipulation/Xde Haptic Manipulator")]
    public class XdeHapticManipulator : RalmeTor.Core.XdeManipulator
        , RalmeTor.Core.IXdePermissionUser
    {


        /// <summary>
        /// Injected by Zenject before Register runs, which is why Register can use it without a
        /// null check.
        /// </summary>
        [Zenject.Inject]
        private RalmeTor.Haptic.Component.UCHapticManipulator m_component;

        #region Unity Editable attributes 

        /// <summary>
        /// If set to true, the target is attached at its center of gravity
        /// </summary>
        public bool attachAtCOG = true;

        /// <summary>
        /// Haptic device 
        /// </summary>
        public XdeDevice device;

        /// <summary>
        /// Target RigidBody attached to the device
        /// </summary>
        public XdeRigidBody targetRigidBody;
        
        /// <summary>
        /// The mode of evolution of this object. 
        /// Static, it moves outside of the XDE Backend and just reflect its status in the backend;
        /// Kinematic, it moves on imposed trajectory; only the dynamics of the objects it collides with will be considered. 
        /// Dynamic, it is simulated in the physic engine.
        /// </summary>
        public gvm_evolution manipulationMode;

        #endregion

        #region fields
        private IXdePermissionFilter permissionFilter;
        [ReadOnly]
        public xde.unity.math.Wrench force;
        [ReadOnly]
        public float forceNorm;
        [ReadOnly]
        public float torqueNorm;
        bool attached = false;
        bool hasDevice = false;
        [HideInInspector]
        [System.Obsolete]
        public string clientId = "";
        #endregion



        #region Monobehaviour callbacks
        /// <summary>
        /// Zenject calls this after injection; only a behaviour enabled in the hierarchy at that
        /// moment registers with the component.
        /// </summary>
        [Zenject.Inject]
        void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        private void OnEnable()
        {
        }


        #endregion

        #region IOdeEngine.Core.XdeBehaviour
        internal RalmeTor.Haptic.Component.UCHapticManipulator Component
        {
            get { return m_component; }
        }
        public override IUnityComponent UnityComponent { get { return m_component; } }
        #endregion

        #region Permission
        /// <summary>
        /// The permission filter is looked up once here; call UpdatePermission again if a filter
        /// component is added or removed later.
        /// </summary>
        private void Awake()
        {
            UpdatePermission();
        }

        /// <summary>
        ///  Check if the manipulation is permitted
        /// </summary>
        /// <returns></returns>
        public bool CheckPermission()
        {
            // no filter, no check
            bool hasPermission = true;
            if (permissionFilter != null)
                hasPermission = permissionFilter.HasPermission();

            return hasPermission;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<RalmeTor.Core.IXdePermissionFilter>();
        }
        #endregion

        #region IOdeEngine.Core.XdeScene

        /// <summary>
        /// The device is set up once per run; hasDevice stops a second SetDevice call while it
        /// stays true.
        /// </summary>
        public async Task OnSimulationStartedAsync()
        {
            if(CheckPermission()&&!hasDevice)
            {
                hasDevice = await m_component.SetDevice();
            }
        }

        /// <summary>
        /// hasDevice is cleared even without permission, so the next run sets the device up again.
        /// </summary>
        public async Task OnSimulationEndedAsync()
        {
            if (CheckPermission()&& attached)
                await DetachAsync();
            hasDevice = false;
        }

        #endregion

        #region XdeManipulator

        /// <summary>
        /// This feature is not supported
        /// </summary>
        public override bool AutoAttach
        {
            get { return false; }
            set
            {
                Debug.LogError("AutoAttach feature is not available for XdeHapticManipulator");
            }
        }

        /// <summary>
        /// Reports the cached flag without asking the backend, so it changes only through Attach or
        /// Detach here.
        /// </summary>
        public override Task<bool> IsAttachedAsync()
        {
            return Task.FromResult<bool>(attached);
        }

        /// <summary>
        ///  Get the target rigidBody
        /// </summary>
        public override XdeBody TargetRigidBody { get { return targetRigidBody; } }
        
        /// <summary>
        /// async void: callers cannot await it, and an exception thrown inside is not returned to
        /// them.
        /// </summary>
        public override async void SetTargetRigidBody(XdeBody value)
        {
            await SetTargetRigidBodyAsync(value);
        }

        /// <summary>
        /// The target is changed only while detached; while attached the new value is ignored and
        /// no error is logged.
        /// </summary>
        public async Task SetTargetRigidBodyAsync(XdeBody value)
        {
            if(!await IsAttachedAsync())
                targetRigidBody = value as XdeRigidBody;
        }

        /// <summary>
        /// Returns false for a null, inactive or non-XdeRigidBody target before touching the
        /// device.
        /// </summary>
        public override async Task<bool> AttachRigidBodyAsync(XdeBody rb)
        {
            if (rb == null
                || !rb.isActiveAndEnabled
                || !(rb is XdeRigidBody)
                )
                return false;

            if (device == null)
            {
                Debug.LogError("No device found");
                return false;
            }

            // component haptic setup
            if (!hasDevice)
                hasDevice = await m_component.SetDevice();

            // A second attach does not switch bodies: it returns true only if rb is the body
            // already attached.
            if (attached)
                return rb == targetRigidBody;

            // The target must be stored before Attach, since the component attaches whatever the
            // target is at that point.
            targetRigidBody = rb as XdeRigidBody;

            attached = await m_component.Attach(attachAtCOG);

            if (!attached)
                Debug.LogError("Unable to attach " + TargetRigidBody.name);
           
            return attached;
        }

        /// <summary>
        /// Same steps as AttachRigidBodyAsync, but the component chooses the gains through
        /// AttachAutoGains.
        /// </summary>
        public async Task<bool> AttachRigidBodyAutoGainsAsync(XdeBody rb)
        {
            if (rb == null
                || !rb.isActiveAndEnabled
                || !(rb is XdeRigidBody)
                )
                return false;

            if (device == null)
            {
                Debug.LogError("No device found");
                return false;
            }

            // component haptic setup
            if (!hasDevice)
                hasDevice = await m_component.SetDevice();

            if (attached)
                return rb == targetRigidBody;

            targetRigidBody = rb as XdeRigidBody;

            attached = await m_component.AttachAutoGains(attachAtCOG);

            if (!attached)
                Debug.LogError("Unable to attach " + TargetRigidBody.name);

            return attached;
        }

        public override async Task<bool> AttachAsync()
        {
            return await AttachRigidBodyAsync(TargetRigidBody);
        }

        public async Task<bool> AttachAutoGainsAsync()
        {
            return await AttachRigidBodyAutoGainsAsync(TargetRigidBody);
        }

        [XdeNetwork.XdeRPC]
        protected override void RPCRefreshAttachedRigidBody(bool attach, long bodyId)
        {
            base.RPCRefreshAttachedRigidBody(attach, bodyId);
        }

        /// <summary>
        /// attached is set to the opposite of the result, so a failed detach leaves the manipulator
        /// marked as attached.
        /// </summary>
        public override async Task<bool> DetachAsync()
        {
            bool detach = await m_component.Detach();
            attached = !detach;
            return detach;
        }

        /// <summary>
        /// Toggles between detaching and attaching based on the cached attached flag.
        /// </summary>
        public async Task<bool> AttachOrDetachAsync()
        {
            if (await IsAttachedAsync())
                return await DetachAsync();

            return await AttachAsync();
        }

        /// <summary>
        /// Attach the component to the target rigidbody of the solid or detach it if it is already attached
        /// </summary>
        public async void AttachOrDetach()
        {
            await AttachOrDetachAsync();
        }

        public async void Attach()
        {
            await AttachAsync();
        }

        public async void Detach()
        {
            await DetachAsync();
        }
        #endregion
    }
}
