/*
 * Treats the button as pressed while its local z lies below the trigger's local z, and keeps it
 * pressed for 0.5 s after it rises back. Each frame fires a state event while the state is
 * unchanged, or a transition event when it changes.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// <para>Represents a button on the scene.</para>
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Button")]
    public class XdeAsbButton : MonoBehaviour
    {
        public Transform button;
        public Transform buttonTrigger;

        /// <summary>
        /// Hold time in seconds; going back below the trigger resets the timer, so a release needs
        /// 0.5 s of continuous rest above it.
        /// </summary>
        private float pressTimerTop = 0.5f;

        private bool isPressed = false;
        private bool oldIsPressed = false;

        private float pressTimer = 0.0f;

        [SerializeField] public UnityEvent PressedEvent;
        [SerializeField] public UnityEvent ReleasedEvent;
        [SerializeField] public UnityEvent PressedState;
        [SerializeField] public UnityEvent ReleasedState;

        private void Update()
        {
            if (button.localPosition.z < buttonTrigger.localPosition.z)
            {
                isPressed = true;
                pressTimer = 0.0f;
            }
            else
            {
                if (isPressed)
                {
                    pressTimer += Time.deltaTime;
                    if (pressTimer >= pressTimerTop)
                    {
                        isPressed = false;
                    }
                }
            }

            // On a transition frame neither state event fires, only the transition event below.
            if (!isPressed && !oldIsPressed)
            {
                ReleasedState.Invoke();
            }
            else if(isPressed && oldIsPressed)
            {
                PressedState.Invoke();
            }

            // The press transition invokes PressedEvent and the release transition invokes
            // ReleasedEvent.
            if (isPressed && !oldIsPressed)
            {
                PressedEvent.Invoke();
            }
            else if (!isPressed && oldIsPressed)
            {
                ReleasedEvent.Invoke();
            }

            oldIsPressed = isPressed;
        }
    }
}
