// Stand-in for the XR Interaction Toolkit 3 package (UnityEngine.XR.Interaction.Toolkit.Inputs, .Readers, .Haptics, .Feedback): the input action manager, input readers over Input System actions or manual values, haptic players that record their pulses.
using System;
using System.Collections.Generic;
using Unity.XR.CoreUtils.Bindings.Variables;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Feedback;

namespace UnityEngine.XR.Interaction.Toolkit.Inputs
{
    /// <summary>
    /// Readers choose their source by mode: an Input System action, a referenced action, another
    /// reader object or a manual value. Manual button presses count for the frame on which
    /// manualPerformed changes. The haptic player scales, clamps and records each pulse instead of
    /// playing it.
    /// </summary>
    public class XRInputModalityManager : MonoBehaviour
    {
        public enum InputMode { None = 0, TrackedHand = 1, MotionController = 2 }

        /// <summary>
        /// Nothing in this stub ever changes the mode from None, unlike the toolkit's manager,
        /// which switches it as tracked hands or motion controllers appear.
        /// </summary>
        public static BindableEnum<InputMode> currentInputMode { get; } = new BindableEnum<InputMode>(InputMode.None);
    }

    // Enables its input action assets while it is enabled, as a rig's Input Action Manager does for the actions its components reference.
    public class InputActionManager : MonoBehaviour
    {
        [SerializeField] List<InputActionAsset> m_ActionAssets = new List<InputActionAsset>();

        public List<InputActionAsset> actionAssets { get => m_ActionAssets; set => m_ActionAssets = value; }

        protected void OnEnable() => EnableInput();
        protected void OnDisable() => DisableInput();

        public void EnableInput() { foreach (InputActionAsset asset in m_ActionAssets) if (asset != null) asset.Enable(); }
        public void DisableInput() { foreach (InputActionAsset asset in m_ActionAssets) if (asset != null) asset.Disable(); }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs.Readers
{
    public interface IXRInputValueReader { }

    public interface IXRInputValueReader<TValue> : IXRInputValueReader where TValue : struct
    {
        TValue ReadValue();
        bool TryReadValue(out TValue value);
    }

    public interface IXRInputButtonReader : IXRInputValueReader<float>
    {
        bool ReadIsPerformed();
        bool ReadWasPerformedThisFrame();
        bool ReadWasCompletedThisFrame();
    }

    [Serializable]
    public abstract class XRInputValueReader
    {
        public enum InputSourceMode { Unused = 0, InputAction = 1, InputActionReference = 2, ObjectReference = 3, ManualValue = 4 }

        [SerializeField] protected InputSourceMode m_InputSourceMode = InputSourceMode.InputActionReference;
        [SerializeField] protected InputAction m_InputAction;
        [SerializeField] protected InputActionReference m_InputActionReference;
        [SerializeField] protected Object m_ObjectReferenceObject;

        protected XRInputValueReader(InputAction inputAction, InputSourceMode inputSourceMode)
        {
            m_InputAction = inputAction;
            m_InputSourceMode = inputSourceMode;
        }

        public InputSourceMode inputSourceMode { get => m_InputSourceMode; set => m_InputSourceMode = value; }
        public InputAction inputAction { get => m_InputAction; set => m_InputAction = value; }
        public InputActionReference inputActionReference { get => m_InputActionReference; set => m_InputActionReference = value; }

        // The action read in the current mode.
        protected InputAction action => m_InputSourceMode switch
        {
            InputSourceMode.InputAction => m_InputAction,
            InputSourceMode.InputActionReference => m_InputActionReference != null ? m_InputActionReference.action : null,
            _ => null
        };

        public void EnableDirectActionIfModeUsed()
        {
            if (m_InputSourceMode == InputSourceMode.InputAction) m_InputAction?.Enable();
        }

        public void DisableDirectActionIfModeUsed()
        {
            if (m_InputSourceMode == InputSourceMode.InputAction) m_InputAction?.Disable();
        }
    }

    [Serializable]
    public class XRInputValueReader<TValue> : XRInputValueReader, IXRInputValueReader<TValue> where TValue : struct
    {
        [SerializeField] TValue m_ManualValue;

        public XRInputValueReader(string name = null, InputSourceMode inputSourceMode = InputSourceMode.InputActionReference)
            : base(new InputAction(name, InputActionType.Value), inputSourceMode) { }

        public TValue manualValue { get => m_ManualValue; set => m_ManualValue = value; }

        public IXRInputValueReader<TValue> objectReference
        {
            get => m_ObjectReferenceObject as IXRInputValueReader<TValue>;
            set => m_ObjectReferenceObject = value as Object;
        }

        public virtual TValue ReadValue()
        {
            TryReadValue(out TValue value);
            return value;
        }

        public virtual bool TryReadValue(out TValue value)
        {
            switch (m_InputSourceMode)
            {
                case InputSourceMode.ObjectReference:
                    if (objectReference != null) return objectReference.TryReadValue(out value);
                    break;
                case InputSourceMode.ManualValue:
                    value = m_ManualValue;
                    return true;
                default:
                    InputAction a = action;
                    if (a != null && a.IsInProgress())
                    {
                        value = a.ReadValue<TValue>();
                        return true;
                    }
                    break;
            }
            value = default;
            return false;
        }
    }

    [Serializable]
    public class XRInputButtonReader : IXRInputButtonReader
    {
        public enum InputSourceMode { Unused = 0, InputAction = 1, InputActionReference = 2, ObjectReference = 3, ManualValue = 4 }

        [SerializeField] InputSourceMode m_InputSourceMode;
        [SerializeField] InputAction m_InputActionPerformed;
        [SerializeField] InputAction m_InputActionValue;
        [SerializeField] InputActionReference m_InputActionReferencePerformed;
        [SerializeField] InputActionReference m_InputActionReferenceValue;
        [SerializeField] Object m_ObjectReferenceObject;
        [SerializeField] bool m_ManualPerformed;
        [SerializeField] float m_ManualValue;

        int m_ManualPerformedFrame = -1;
        int m_ManualCompletedFrame = -1;

        public XRInputButtonReader(string name = null, string valueName = null, bool wantsInitialStateCheck = false, InputSourceMode inputSourceMode = InputSourceMode.InputActionReference)
        {
            m_InputActionPerformed = new InputAction(name, InputActionType.Button);
            m_InputActionValue = new InputAction(valueName, InputActionType.Value);
            m_InputSourceMode = inputSourceMode;
            this.wantsInitialStateCheck = wantsInitialStateCheck;
        }

        public bool wantsInitialStateCheck { get; set; }
        public InputSourceMode inputSourceMode { get => m_InputSourceMode; set => m_InputSourceMode = value; }
        public InputActionReference inputActionReferencePerformed { get => m_InputActionReferencePerformed; set => m_InputActionReferencePerformed = value; }
        public InputActionReference inputActionReferenceValue { get => m_InputActionReferenceValue; set => m_InputActionReferenceValue = value; }

        public IXRInputButtonReader objectReference
        {
            get => m_ObjectReferenceObject as IXRInputButtonReader;
            set => m_ObjectReferenceObject = value as Object;
        }

        // Setting it marks the press or the release as happening this frame.
        public bool manualPerformed
        {
            get => m_ManualPerformed;
            set
            {
                if (value == m_ManualPerformed) return;
                m_ManualPerformed = value;
                if (value) m_ManualPerformedFrame = Time.frameCount;
                else m_ManualCompletedFrame = Time.frameCount;
            }
        }

        public float manualValue { get => m_ManualValue; set => m_ManualValue = value; }

        InputAction performedAction => m_InputSourceMode switch
        {
            InputSourceMode.InputAction => m_InputActionPerformed,
            InputSourceMode.InputActionReference => m_InputActionReferencePerformed != null ? m_InputActionReferencePerformed.action : null,
            _ => null
        };

        InputAction valueAction => m_InputSourceMode switch
        {
            InputSourceMode.InputAction => m_InputActionValue?.bindings.Count > 0 ? m_InputActionValue : m_InputActionPerformed,
            InputSourceMode.InputActionReference => m_InputActionReferenceValue != null ? m_InputActionReferenceValue.action : performedAction,
            _ => null
        };

        public void EnableDirectActionIfModeUsed()
        {
            if (m_InputSourceMode != InputSourceMode.InputAction) return;
            m_InputActionPerformed?.Enable();
            m_InputActionValue?.Enable();
        }

        public void DisableDirectActionIfModeUsed()
        {
            if (m_InputSourceMode != InputSourceMode.InputAction) return;
            m_InputActionPerformed?.Disable();
            m_InputActionValue?.Disable();
        }

        public bool ReadIsPerformed() => m_InputSourceMode switch
        {
            InputSourceMode.ObjectReference => objectReference?.ReadIsPerformed() ?? false,
            InputSourceMode.ManualValue => m_ManualPerformed,
            _ => performedAction?.IsPressed() ?? false
        };

        public bool ReadWasPerformedThisFrame() => m_InputSourceMode switch
        {
            InputSourceMode.ObjectReference => objectReference?.ReadWasPerformedThisFrame() ?? false,
            InputSourceMode.ManualValue => m_ManualPerformedFrame == Time.frameCount,
            _ => performedAction?.WasPerformedThisFrame() ?? false
        };

        public bool ReadWasCompletedThisFrame() => m_InputSourceMode switch
        {
            InputSourceMode.ObjectReference => objectReference?.ReadWasCompletedThisFrame() ?? false,
            InputSourceMode.ManualValue => m_ManualCompletedFrame == Time.frameCount,
            _ => performedAction?.WasReleasedThisFrame() ?? false
        };

        public float ReadValue()
        {
            TryReadValue(out float value);
            return value;
        }

        public bool TryReadValue(out float value)
        {
            switch (m_InputSourceMode)
            {
                case InputSourceMode.ObjectReference:
                    if (objectReference != null) return objectReference.TryReadValue(out value);
                    break;
                case InputSourceMode.ManualValue:
                    value = m_ManualValue;
                    return true;
                default:
                    InputAction a = valueAction;
                    if (a != null && a.IsInProgress())
                    {
                        value = a.ReadValue<float>();
                        return true;
                    }
                    break;
            }
            value = 0f;
            return false;
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Feedback
{
    [Serializable]
    public class HapticImpulseData
    {
        [SerializeField] float m_Amplitude;
        [SerializeField] float m_Duration;
        [SerializeField] float m_Frequency;

        public float amplitude { get => m_Amplitude; set => m_Amplitude = value; }
        public float duration { get => m_Duration; set => m_Duration = value; }
        public float frequency { get => m_Frequency; set => m_Frequency = value; }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Inputs.Haptics
{
    // No haptic device is connected: each pulse is recorded in sentImpulses and logged, a line per pulse, as the controller
    // it is on would play it.
    public class HapticImpulsePlayer : MonoBehaviour
    {
        [SerializeField] float m_AmplitudeMultiplier = 1f;

        readonly List<HapticImpulseData> m_SentImpulses = new List<HapticImpulseData>();

        public float amplitudeMultiplier { get => m_AmplitudeMultiplier; set => m_AmplitudeMultiplier = value; }

        /// <summary>Stand-in only (not a Unity API): the pulses sent, amplitude already scaled by the multiplier.</summary>
        public IReadOnlyList<HapticImpulseData> sentImpulses => m_SentImpulses;

        public bool SendHapticImpulse(float amplitude, float duration) => SendHapticImpulse(amplitude, duration, 0f);

        public bool SendHapticImpulse(float amplitude, float duration, float frequency)
        {
            // Unlike the toolkit's player, which hands the pulse to its haptic output and returns
            // whether that succeeded, this one succeeds whenever the component is active and
            // enabled.
            if (!isActiveAndEnabled) return false;
            m_SentImpulses.Add(new HapticImpulseData
            {
                amplitude = Mathf.Clamp01(amplitude * m_AmplitudeMultiplier),
                duration = duration,
                frequency = frequency
            });
            Debug.Log($"Haptic impulse on {name}: amplitude {m_SentImpulses[^1].amplitude:0.###}, duration {duration:0.###} s");
            return true;
        }
    }
}
