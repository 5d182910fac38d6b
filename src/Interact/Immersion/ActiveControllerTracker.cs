using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Interact.Immersion
{
    /// <summary>
    /// Base for components that realign a controller every frame through Align.
    /// </summary>
    public abstract class ActiveControllerTracker : MonoBehaviour
    {
        protected abstract void Align();

        /// <summary>
        /// The hand that is tracked. Setting another hand raises OnActiveControllerChanged.
        /// </summary>
        public InteractorHandedness Handedness
        {
            get => m_handedness;
            set
            {
                if (m_handedness == value) return;
                m_handedness = value;
                OnActiveControllerChanged?.Invoke(ActiveControllerType);
            }
        }
        private InteractorHandedness m_handedness;

        /// <summary>
        /// The older name of the tracked hand: any handedness other than Left is RIGHT.
        /// </summary>
        public enum Controller { LEFT, RIGHT }

        public Controller ActiveControllerType
        {
            get => Handedness == InteractorHandedness.Left ? Controller.LEFT : Controller.RIGHT;
            set => Handedness = value == Controller.LEFT ? InteractorHandedness.Left : InteractorHandedness.Right;
        }

        public event System.Action<Controller> OnActiveControllerChanged;
        public bool LockActiveController { get; set; }

        protected void Update()
        {
            Align();
        }
    }
}
