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

        public InteractorHandedness Handedness { get; set; }
        public bool LockActiveController { get; set; }

        protected void Update()
        {
            Align();
        }
    }
}
