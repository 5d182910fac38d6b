/*
 * Keeps a character's move provider, gravity provider and character controller consistent with one
 * of three locomotion modes, and keeps the mode and move speed consistent with the passthrough
 * state. Mode changes go through CurrentMode, which calls Apply and raises OnModeChanged.
 * Passthrough toggles arrive through OnTogglePassthrough, which swaps teleport out and later
 * restores the earlier mode. Awake must run before the first Apply, because Apply restores the
 * exclude layers that Awake caches.
 */
using System;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Gravity;

namespace Interact.Immersion.Locomotion
{
    public class LocomotionController : MonoBehaviour
    {
        [SerializeField] private LocomotionMode m_mode;
        [SerializeField] private bool m_allowPassthroughTeleport;
        [SerializeField] private MoveProvider m_moveProvider = null;
        [SerializeField] private GravityProvider m_gravityProvider = null;
        [SerializeField] private CharacterController m_characterController = null;
        [SerializeField] private float m_moveSpeed = 1.0f;
        [SerializeField] private float m_accelerationFactor = 3.0f;

        /// <summary>
        /// Exclude layers as first set on the character controller, restored whenever the mode is
        /// anything other than FLY.
        /// </summary>
        private LayerMask m_characterExcludeLayers;
        /// <summary>
        /// Mode in force when passthrough turned on. It is non-null only while passthrough is on,
        /// so a repeated "on" toggle cannot overwrite it.
        /// </summary>
        private LocomotionMode? m_locomotionModeCache;
        public MoveProvider MoveProvider => m_moveProvider;
        public GravityProvider GravityProvider => m_gravityProvider;
        public CharacterController CharacterController => m_characterController;

        public float MoveSpeed
        {
            get => m_moveSpeed;
            // The setter pushes the value through ApplyMoveSpeed so the provider gets the
            // passthrough sign, not the raw value.
            set
            {
                m_moveSpeed = value;
                ApplyMoveSpeed();
            }
        }


        public float AccelerationFactor
        {
            get => m_accelerationFactor;
            set
            {
                m_accelerationFactor = value;
                m_moveProvider.AccelerationFactor = m_accelerationFactor;
            }
        }

        public LocomotionMode CurrentMode
        {
            get => m_mode;
            set
            {
                // Assigning the current mode again does nothing: no Apply and no event.
                if (m_mode != value)
                {
                    m_mode = value;
                    Apply();

                    OnModeChanged?.Invoke(value);
                }
            }
        }

        public event Action<LocomotionMode> OnModeChanged;

        protected void Awake()
        {
            m_characterExcludeLayers = m_characterController.excludeLayers;
        }

        protected void OnValidate()
        {
            // Lets listeners refresh when the mode is edited in the Inspector; providers are not
            // updated here.
            OnModeChanged?.Invoke(m_mode);
        }

        protected void OnEnable()
        {
            // Pushes the serialized mode to the providers, since the CurrentMode setter only
            // applies on a change.
            Apply();
            OnModeChanged?.Invoke(m_mode);

            Passthrough.OnToggle += OnTogglePassthrough;
        }

        protected void OnDisable()
        {
            Passthrough.OnToggle -= OnTogglePassthrough;
        }

        public void CycleMode()
        {
            // In passthrough without teleport allowed, the cycle is WALK, FLY, WALK. Otherwise it
            // is TELEPORT, WALK, FLY, TELEPORT.
            if (Passthrough.PassthroughEnabled && !m_allowPassthroughTeleport)
            {
                //avoid having teleport available when in passthrough
                CurrentMode = m_mode switch
                {
                    LocomotionMode.TELEPORT => LocomotionMode.WALK,
                    LocomotionMode.WALK => LocomotionMode.FLY,
                    _ => LocomotionMode.WALK
                };
                return;
            }

            CurrentMode = m_mode switch
            {
                LocomotionMode.TELEPORT => LocomotionMode.WALK,
                LocomotionMode.WALK => LocomotionMode.FLY,
                _ => LocomotionMode.TELEPORT
            };
        }

        private void OnTogglePassthrough(bool p_passthrough)
        {
            if (p_passthrough)
            {
                if (!m_locomotionModeCache.HasValue)
                {
                    m_locomotionModeCache = CurrentMode;
                    if (CurrentMode == LocomotionMode.TELEPORT)
                    {
                        CurrentMode = LocomotionMode.WALK;
                    }
                }
            }
            else if (m_locomotionModeCache.HasValue)
            {
                CurrentMode = m_locomotionModeCache.Value;
                m_locomotionModeCache = null;
            }

            // Runs even when the mode is unchanged, because the speed sign depends only on
            // passthrough and the CurrentMode setter applies only on change.
            ApplyMoveSpeed();
        }

        private void Apply()
        {
            ApplyMoveSpeed();
            m_moveProvider.AccelerationFactor = AccelerationFactor;


            //enforce fly if specified 
            m_characterController.excludeLayers =
                m_mode == LocomotionMode.FLY ? (LayerMask)~0 : m_characterExcludeLayers;
            // Gravity is on only in WALK. FLY excludes every layer, so the character collides with
            // nothing.
            m_gravityProvider.useGravity = m_mode == LocomotionMode.WALK;
            m_moveProvider.EnableFly = m_mode == LocomotionMode.FLY;
        }

        private void ApplyMoveSpeed()
        {
            // In passthrough the speed is negated, which reverses movement; e.g. MoveSpeed 2 gives
            // the provider -2.
            float sign = Passthrough.PassthroughEnabled ? -1.0f : 1.0f;

            m_moveProvider.MoveSpeed = sign * MoveSpeed;
        }
    }
}
