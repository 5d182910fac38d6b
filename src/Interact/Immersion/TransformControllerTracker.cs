/*
 * Copies the position and rotation of the left or right tracker transform, chosen by the inherited
 * Handedness, onto this transform. Any value other than Left uses the right tracker.
 */
using UnityEngine;

namespace Interact.Immersion
{
    public class TransformControllerTracker : ActiveControllerTracker
    {
        [SerializeField] private Transform m_leftTracker;
        [SerializeField] private Transform m_rightTracker;

        protected override void Align()
        {
            Transform l_tracker = Handedness == UnityEngine.XR.Interaction.Toolkit.Interactors.InteractorHandedness.Left 
                ? m_leftTracker : m_rightTracker;
            
            transform.position = l_tracker.position;
            transform.rotation = l_tracker.rotation;
        }
    }
}
