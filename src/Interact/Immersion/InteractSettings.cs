/*
 * Exposes each Inspector-set value through a get-only property, so code can read these settings
 * but never change them at runtime.
 */
using UnityEngine;

namespace Interact.Immersion
{
    /// <summary>
    /// Project-wide settings of the players (an asset that players reach through their
    /// InteractSettingsProxy): locomotion, teleportation range, snap turn step, controller haptics
    /// strength and passthrough permission.
    /// </summary>
    public class InteractSettings : ScriptableObject
    {
        [Header("Move")]
        [SerializeField] private float m_moveSpeed = 1.0f;
        /// <summary>
        /// Same defaults as MoveProvider's own speed and acceleration fields; nothing in this class
        /// passes them to it.
        /// </summary>
        [SerializeField] private float m_accelerationFactor = 3.0f;
        [SerializeField] private LocomotionMode m_defaultLocomotionMode = LocomotionMode.TELEPORT;

        /// <summary>
        /// Min(0) here and Range(0, 1) below only constrain what the Inspector accepts; the getters
        /// return the stored value as is.
        /// </summary>
        [Header("Teleport")]
        [Tooltip("Distance in meters reached on flat ground by the teleport arc")]
        [SerializeField, Min(0)] private float m_teleportationRange = 10.0f;

        /// <summary>
        /// No clamp here, so a zero or negative angle is kept.
        /// </summary>
        [Header("Snap turn")]
        [Tooltip("Angle in degrees of one snap turn")]
        [SerializeField] private float m_turnStep = 45.0f;

        [Header("Haptics")]
        [SerializeField, Range(0, 1)] private float m_hapticsAmplitude = 1.0f;

        [Header("Passthrough")]
        [SerializeField] private bool m_allowPassthrough = true;

        public float MoveSpeed => m_moveSpeed;
        public float AccelerationFactor => m_accelerationFactor;
        public LocomotionMode DefaultLocomotionMode => m_defaultLocomotionMode;
        public float TeleportationRange => m_teleportationRange;
        public float TurnStep => m_turnStep;
        public float HapticsAmplitude => m_hapticsAmplitude;
        public bool AllowPassthrough => m_allowPassthrough;
    }
}
