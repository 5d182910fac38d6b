using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;

namespace Interact.Immersion.Interaction
{
    /// Adapt button readers to the current input modality.
    public class ModalityButtonReader
        : MonoBehaviour, IXRInputButtonReader, IXRInputValueReader<float>, IXRInputValueReader
    {
        /// The hand to consider when switching modality.
        public enum HAND
        {
            /// Left hand.
            LEFT = 0,

            /// Right hand.
            RIGHT
        }

        [SerializeField]
        private HAND m_hand;

        [SerializeField]
        private ModalityProbe m_probe;

        /// The button reader to use for hand modality.
        [SerializeField]
        private XRInputButtonReader m_handInput;

        /// The button reader to use for controller modality.
        [SerializeField]
        private XRInputButtonReader m_controllerInput;

        /// The button reader of the current modality.
        private XRInputButtonReader ButtonReader
        {
            get
            {
                // Each hand reads its own modality from the probe; the probe must be assigned.
                var modality = ( m_hand == HAND.LEFT ) ? m_probe.LeftInputModality : m_probe.RightInputModality;

                return modality switch
                {
                    ModalityProbe.InputModality.HAND => m_handInput,
                    ModalityProbe.InputModality.CONTROLLER => m_controllerInput,
                    _ => null
                };
            }
        }

        /// <inheritdoc/>
        public float ReadValue()
        {
            return ButtonReader?.ReadValue() ?? 0;
        }

        /// <inheritdoc />
        public bool TryReadValue( out float p_value )
        {
            // The pattern always matches when a reader exists, so this returns false only when the
            // modality is NONE.
            if( ButtonReader?.ReadValue() is float v )
            {
                p_value = v;
                return true;
            }

            p_value = 0;
            return false;
        }

        /// <inheritdoc />
        public bool ReadIsPerformed() => ButtonReader?.ReadIsPerformed() ?? false;

        /// <inheritdoc />
        public bool ReadWasPerformedThisFrame() => ButtonReader?.ReadWasPerformedThisFrame() ?? false;

        /// <inheritdoc />
        public bool ReadWasCompletedThisFrame() => ButtonReader?.ReadWasCompletedThisFrame() ?? false;
    }
}
