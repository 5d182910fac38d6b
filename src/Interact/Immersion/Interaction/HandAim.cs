using System;
using UnityEngine;

namespace Interact.Immersion.Interaction
{
    // Compute the aim of a hand-held device.
    //
    // Typically, for hand-tracked controllers, we define the 3D cone spanning from the head of people
    // using the device and going away from them with a direction that roughly matches the forearm pointing
    // direction.
    //
    // However, as there is no specific standard metric for this type of interaction, you are basically free
    // to define whatever direction is relevant. This include:
    // * From the index fingertip toward the nearby targets.
    // * From middle metacarpal toward something else.
    // etc.
    public class HandAim : MonoBehaviour
    {
        // This is the effector affecting the aim.
        [SerializeField]
        private Transform m_target;

        // The way the target's position is computed from its parent.
        private enum PositionStrategy
        {
            WRIST = 0, // Use the wrist's position as the target's.
            PALM,      // Use the palm's position as the target's.
            MIDDLE_METACARPAL // Use the middle metacarpal's position as the target's.
        }

        [Header( "Aim" )]
        [SerializeField]
        private PositionStrategy m_positionStrategy = PositionStrategy.WRIST;

        // How the target's orientation is computed from its parent.
        private enum ForwardStrategy
        {
            WRIST = 0,                     // Use the wrist's orientation as the target's.
            PALM,                          // Use the palm's orientation as the target's.
            WRIST_TO_PALM,                 // Look from the wrist towards the palm.
            WRIST_TO_MIDDLE_METACARPAL     // Look from the wrist towards the middle metacarpal.
        }
        [SerializeField]
        private ForwardStrategy m_forwardStrategy = ForwardStrategy.WRIST;

        // How to compute the up vector of the target.
        private enum UpStrategy
        {
            WRIST = 0 // Use the wrist's upper vector.
        }

        [SerializeField]
        private UpStrategy m_upStrategy = UpStrategy.WRIST;

        [Header( "Joints" )]
        [SerializeField]
        private Transform m_head;

        [SerializeField]
        private Transform m_wrist;

        [SerializeField]
        private Transform m_palm;

        [SerializeField]
        private Transform m_middleMetacarpal;

        [SerializeField]
        private Transform m_ringMetacarpal;

        // Needed for script activation state toggle.
        protected void Awake()
        {
            // Default to our transform if target is not set.
            if ( !m_target )
            {
                m_target = transform;
            }
        }

        // Needed for script activation state toggle.
        protected void Update()
        {
            // The target is moved in place every frame, so when no target is set this component
            // drives its own transform, as set in Awake.
            var p = m_target;

            switch ( m_positionStrategy )
            {
                case PositionStrategy.WRIST:
                    // All three joint references must be assigned for the chosen strategies; a
                    // missing one throws on every frame.
                    p.position = m_wrist.position;
                    break;
                case PositionStrategy.PALM:
                    p.position = m_palm.position;
                    break;
                case PositionStrategy.MIDDLE_METACARPAL:
                    p.position = m_middleMetacarpal.position;
                    break;
                default:
                    // Only reachable if a serialized value outside the enum is stored; the
                    // exception then fires every frame.
                    throw new ArgumentOutOfRangeException();
            }

            Vector3 fwd;

            switch ( m_forwardStrategy )
            {
                case ForwardStrategy.WRIST:
                    fwd = m_wrist.forward;
                    break;
                case ForwardStrategy.PALM:
                    fwd = m_palm.forward;
                    break;
                case ForwardStrategy.WRIST_TO_PALM:
                    // Normalized direction between joints; if both joints coincide the vector is
                    // zero and LookRotation logs a warning and yields identity.
                    fwd = (m_palm.position - m_wrist.position).normalized;
                    break;
                case ForwardStrategy.WRIST_TO_MIDDLE_METACARPAL:
                    fwd = (m_middleMetacarpal.position - m_wrist.position).normalized;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Vector3 up;

            switch ( m_upStrategy )
            {
                case UpStrategy.WRIST:
                    up = m_wrist.up;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The up vector only needs to be roughly perpendicular to fwd; if it is parallel to
            // fwd the resulting roll is undefined.
            m_target.rotation = Quaternion.LookRotation( fwd, up );
        }
    }
}
