/*
 * Tracks, for each hand, whether input comes from hand tracking, a controller or neither. Update
 * polls the left and right XR controller and hand devices every frame and writes the inferred
 * modality to each hand's property. Each setter raises its event only when the value changes. Both
 * fields start at NONE, so the first frame with a tracked device raises an event.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Hands;

namespace Interact.Immersion.Interaction
{
    /// Utility to keep track of which input modality is active
    public class ModalityProbe : MonoBehaviour
    {
        /// An abstraction of the currently used method to interact with objects
        public enum InputModality
        {
            NONE = 0,
            HAND,
            CONTROLLER
        }

        private InputModality m_leftInputModality;
        private InputModality m_rightInputModality;

        /// Handle input modality change.
        public event Action<InputModality> OnLeftModalityChanged;

        /// Handle input modality change.
        public event Action<InputModality> OnRightModalityChanged;

        /// Inferred input modality in left hand.
        public InputModality LeftInputModality
        {
            get
            {
                return m_leftInputModality;
            }

            set
            {
                // Update assigns this every frame; an assignment of the same value raises no
                // event.
                if( value != m_leftInputModality )
                {
                    m_leftInputModality = value;
                    OnLeftModalityChanged?.Invoke( value );
                }
            }
        }

        // Inferred input modality in right hand.
        public InputModality RightInputModality
        {
            get
            {
                return m_rightInputModality;
            }

            set
            {
                if( value != m_rightInputModality )
                {
                    m_rightInputModality = value;
                    OnRightModalityChanged?.Invoke( value );
                }
            }
        }

        /// <summary>
        /// A null device is untracked. Otherwise the isTracked control being pressed is enough;
        /// failing that, both the position and rotation bits must be set in trackingState, so
        /// position alone does not count.
        /// </summary>
        public static bool IsTracked( TrackedDevice p_device )
        {
            if( p_device == null )
            {
                return false;
            }

            if( p_device.isTracked.isPressed )
            {
                return true;
            }

            const int mask = (int)( UnityEngine.XR.InputTrackingState.Position | UnityEngine.XR.InputTrackingState.Rotation );
            return ( ( p_device.trackingState.value & mask ) == mask );
        }

        private void Update()
        {
            LeftInputModality =
                InferModality( XRController.leftHand, XRHandDevice.leftHand );

            RightInputModality =
                InferModality( XRController.rightHand, XRHandDevice.rightHand );
        }

        /// <summary>
        /// When both a controller and a hand are tracked, the controller wins: holding a controller
        /// while hand tracking runs yields CONTROLLER. The result is HAND only when the hand alone
        /// is tracked.
        /// </summary>
        private static InputModality InferModality( XRController p_controller, XRHandDevice p_hand )
        {
            if( IsTracked( p_controller ) && IsTracked( p_hand ) )
            {
                return InputModality.CONTROLLER;
            }

            if( IsTracked( p_hand ) )
            {
                return InputModality.HAND;
            }

            if( IsTracked( p_controller ) )
            {
                return InputModality.CONTROLLER;
            }

            return InputModality.NONE;
        }
    }
}
