using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.unity.math;


namespace RalmeTor.Core
{

	/// <summary>
	/// Position based manipulator behaviour.
	/// </summary>
	[AddComponentMenu("XDE/Manipulation/Xde Position Based Manipulator")]
	public class XdePositionBasedManipulator : XdeManipulator, IXdeStateLoader, IXdePermissionUser
	{
		/// <summary>Injected <see cref="RalmeTor.Core.Component.UCPositionBasedManipulator"/> component.</summary>
		/// See <see cref="XdeSimulationUnityProvider"/> for information about how this is created
		[Zenject.Inject]
		private RalmeTor.Core.Component.UCPositionBasedManipulator m_component = null;

		/// <summary>Gets wrapped unity component of the corresponding client component.</summary>
		internal RalmeTor.Core.Component.UCPositionBasedManipulator Component
		{
			get
			{
				return m_component;
			}
		}

		public override RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
			get
            {
				return m_component;
            }
        }

		/// <summary>Gets device component.</summary>
		public XdePositionDevice device = null;

		/// <summary>Rigid body component to effector.</summary>
		public XdeRigidBody targetRigidBody = null;

		/// <summary>Base frame of the manipulator.</summary>
		public Transform baseFrame;

		/// <summary>Whether to use the observation frame.</summary>
		public bool useObservationFrame;

		/// <summary>Observation frame of the manipulator.</summary>
		public Transform observationFrame;

		private IXdePermissionFilter permissionFilter;

		/// <summary>
		/// Runs only when the permission check passes; the device is set on the component before
		/// any attach, and the automatic attach happens only when autoAttach is true.
		/// </summary>
		public async Task OnSimulationStarted()
        {
			if (CheckPermission())
            {
				await m_component.SetDevice();
				if (autoAttach)
				{
					await AttachAsync();
				}
			}
        }

		/// <summary>
		/// Called by Zenject once the component has been injected, so m_component is set here;
		/// behaviours that are disabled in the hierarchy are never registered.
		/// </summary>
		[Zenject.Inject]
		void Register()
        {
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
        }

        private void Awake()
        {
            UpdatePermission();
        }

        /// <summary>
        /// Unity editor reset: picks up the device and rigid body from the same GameObject (null if
        /// either is absent) and resets offset to identity.
        /// </summary>
        void Reset()
        {
			device = GetComponent<XdePositionDevice>();
			targetRigidBody = GetComponent<XdeRigidBody>();
			offset = Displacement.identity;
        }
        /// <summary>
        /// With no permission filter on the GameObject, permission is always granted.
        /// </summary>
        public bool CheckPermission()
        {
            bool result = true;

			if (permissionFilter != null)
            {
				result = permissionFilter.HasPermission();
			}

            return result;
		}

        /// <summary>
        /// Caches the filter once; a filter added or removed later is only seen after this is
        /// called again.
        /// </summary>
        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        public override bool AutoAttach
		{
			get { return autoAttach; }
			set { autoAttach = value; }
		}

		/// <summary>
		/// Returns false without a call when no component was injected.
		/// </summary>
		public override async Task<bool> IsAttachedAsync()
		{
			bool r = (m_component != null);

			if (r)
			{
				r = await m_component.IsAttached();
			}

			return r;
		}


        public override XdeBody TargetRigidBody
        {
            get
            {
                return targetRigidBody;
            }
        }

        /// <summary>
        /// async void: the caller cannot await this or observe exceptions from it; use
        /// SetTargetRigidBodyAsync when ordering matters.
        /// </summary>
        public override async void SetTargetRigidBody(XdeBody value)
        {
			await SetTargetRigidBodyAsync(value);
		}

        /**
       * @brief Specifies target rigid body for the manipulator. This may be called before the simulation
       * has started. In this case, the target rigid body is used at startup to initialize the constraint.
       * If called after the simulation has started, the target rigid body may be set only if the constraint
       * hasn't already been made.
       * 
       * @param value Target rigid body.
       */
        public async Task SetTargetRigidBodyAsync(XdeBody value)
        {
			bool is_attached = await IsAttachedAsync();
			// Once attached, the target is left unchanged; a non-rigid body becomes null through
			// the 'as' cast.
			if(!is_attached)
            {
				targetRigidBody = value as XdeRigidBody;
            }
		}

		public override async Task<bool> AttachRigidBodyAsync(XdeBody rb)
		{
			return await AttachRigidBodyAsync(rb, Displacement.identity);
		}

	
		public async Task<bool> AttachRigidBodyAsync(XdeBody rb, Displacement attachPointInBodyFrame)
		{
            // Only active, enabled XdeRigidBody instances can be attached; anything else returns
            // false at once.
            if (rb == null || !rb.isActiveAndEnabled || !(rb is XdeRigidBody))
            {
                return false;
            }

            if (device == null)
            {
                Debug.LogError("No device found");
                return false;
            }

            bool is_attached = await IsAttachedAsync();
            // Already attached: reports success only if the requested body is the current target;
            // it never re-targets.
            if (is_attached)
            {
                return (rb == targetRigidBody);
            }
            else
            {
                if (m_component != null)
                {
                    // The target must be set before Attach, because the component attaches to
                    // targetRigidBody.
                    targetRigidBody = rb as XdeRigidBody;
                    return await m_component.Attach(Displacementd.CastAndNormalize(attachPointInBodyFrame));
                }
            }

            return false;
		}

		public override async Task<bool> AttachAsync()
		{
			bool r = (m_component != null);
			if (r)
			{
				r = await m_component.Attach();
			}

			return r;
		}

		public async Task<bool> AttachAsync(Displacement attachPointInBodyFrame)
		{
			bool r = (m_component != null);
			if (r)
			{
				r = await m_component.Attach(Displacementd.CastAndNormalize(attachPointInBodyFrame));
			}

			return r;
		}

		public override async Task<bool> DetachAsync()
		{
			// Short-circuits, so Detach is never called when no component was injected.
			return (m_component != null && await m_component.Detach());
		}

		[XdeNetwork.XdeRPC]
		protected override void RPCRefreshAttachedRigidBody(bool attach, long bodyId)
		{
			base.RPCRefreshAttachedRigidBody(attach, bodyId);
		}

		/// see <see cref="AttachAsync()"/>
		public async void Attach()
		{
			await AttachAsync();
		}

		/// see <see cref="DetachAsync"/>
		public async void Detach()
		{
			await DetachAsync();
		}		

		/// <summary>
		/// Pushes the current field values to the component once per frame, after all Update calls.
		/// </summary>
		void LateUpdate()
		{
			// This is done at the next update, it's not time critical
			if (m_component != null)
			{
				m_component.Write();
			}
		}

		/// <summary>Whether to automatically compute gains on attach.</summary>
		public bool autoComputeGains = true;

		/// <summary>Translation stiffness in the base frame of the joint [N/m].</summary>
		public double kt = 1000.0;

		/// <summary>Rotation stiffness in the base frame of the joint [N/rad].</summary>
		public double kr = 100.0;

		/// <summary>Translation damping in the base frame of the joint [N/(m/s)].</summary>
		public double bt = 100.0;

		/// <summary>Rotation damping in the base frame of the joint [N/(rad/s)].</summary>
		public double br = 10.0;

        /// <summary>time constant [s].</summary>
        public double tau = 0.01;

        /// <summary>Whether to automatically compute gains on attach.</summary>
        public bool autoComputeRotationGains = true;

        /// <summary>rotation time constant.</summary>
        public double rotationTau = 0.01;

		/// <summary>Update gains on attach.</summary>
		public async void UpdateGains()
		{
			await UpdateGainsAsync();
		}

		/// <summary>Update gains on attach.</summary>
		public async Task<bool> UpdateGainsAsync()
		{
			bool r = (m_component != null);
			if (r)
			{
				r = await m_component.SetAutoComputeGains(autoComputeGains);
			}

			if (r)
			{
				r = await m_component.SetAutoComputeRotationGains(autoComputeRotationGains);
			}

			if (r)
			{
				r = await m_component.SetGains(kt, kr, bt, br);
			}

			return r;
		}

		/// <summary>Update time constant on attach.</summary>
		public async void UpdateTau()
		{
			await UpdateTauAsync();
		}

		/// <summary>Update time constant on attach.</summary>
		public async Task<bool> UpdateTauAsync()
		{
			bool r = (m_component != null);
			if (r)
			{
				r = await m_component.SetAutoComputeGains(autoComputeGains);
			}

			if (r)
			{
				r = await m_component.SetAutoComputeRotationGains(autoComputeRotationGains);
			}

			if (r)
			{
				r = await m_component.SetTau(tau, rotationTau);
			}

			return r;
		}

		/// <summary>Whether to consider device offset for attachment.</summary>
		public bool computeOffsetOnAttach = true;

		/// <summary>
		/// Displacement between the pose of the rigid body and the device at the time of the attachment.
		/// In other word, the rigid body will behave as if observed from the device's pose.
		/// If left to zero, the rigid body will appear to jump to the device.
		/// </summary>
		/// <remarks>
		/// <note type="info">
		/// This displacement is ignored when <see cref="computeOffsetOnAttach"/> is enabled.
		/// </note>
		/// </remarks>
		public Displacement offset = Displacement.identity;

		/// <summary>Whether to take the device's transform into account or not.</summary>
		public bool enableLeverArm = true;

		public async void UpdateDeviceOffset()
		{
			await UpdateDeviceOffsetAsync();
		}

		public async Task<bool> UpdateDeviceOffsetAsync()
		{
			bool r = (m_component != null);
			if (r)
			{
				r = await m_component.SetAutoComputeOffset(computeOffsetOnAttach);
			}

			if (r)
			{
				r = await m_component.SetOffsetMode(enableLeverArm);
			}

			// The explicit offset is sent only when the component does not compute it on attach.
			if (r && !computeOffsetOnAttach)
			{
				r = await m_component.SetDeviceOffset(Displacementd.CastAndNormalize(offset));
			}

			return r;
		}
		/// <summary>Enables saturation.</summary>
		public bool enableSaturation;

		/// <summary>Whether to automatically attach rigid body on simulation start</summary>
		public bool autoAttach = true;

		/// <summary>translation saturation limit.</summary>
		public double saturationTranslation = 0.03f;

		/// <summary>rotation saturation limit.</summary>
		public double saturationRotation = 0.3f;

		/// <summary>Update saturation values.</summary>
		public async void UpdateSaturation()
		{
			await UpdateSaturationAsync();
		}

		/// <summary>Update saturation values.</summary>
		public async Task<bool> UpdateSaturationAsync()
		{
			bool r = (m_component != null);
			if (r)
			{
				r = await m_component.EnableSaturation(enableSaturation);
			}

			if (r)
			{
				r = await m_component.SetSaturation(saturationTranslation, saturationRotation);
			}

			return r;
		}

		/// <summary>
		/// This variable is obsolete. Please use <see cref="XdeBehaviour.clientId"/> instead.
		/// <example>
		/// myManipulator.clientId = "xde-ubuntu";
		/// </example>
		/// </summary>
		[HideInInspector]
		[System.Obsolete()]
		public string clientId = "";

		/// <inheritdoc/>
		/// <remarks>
		/// State must be of type bool
		/// </remarks>
		public bool ApplyState(object o, bool apply_velocity)
		{
			if (o.GetType() == typeof(bool))
			{
				autoAttach = (bool)o;
				return true;
			}

			return false;
		}

		/// <inheritdoc/>
		/// <remarks>
		/// State must be of type bool
		/// </remarks>
		public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
		{
			// Returns the offset after the bool; the result of ApplyState is not checked.
			bool state = false; 
			int i = xde_types.xde_bool.deserialize(src, ref state, offset);
			ApplyState(state, apply_velocity);
			return i;
		}
	}
}
