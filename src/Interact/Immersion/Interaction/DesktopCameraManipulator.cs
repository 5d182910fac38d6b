/*
 * Lets the mouse grab and drag simulated rigid bodies. A left press raycasts from the camera and
 * attaches the grabbable body at the hit point; holding the button moves the manipulator along the
 * current mouse ray at the grab distance; releasing the button detaches. Nothing happens while the
 * simulation is inactive or no mouse is present.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using RalmeTor.Core;
using RalmeTor.Unity;

namespace Interact.Immersion.Interaction
{
    public class DesktopCameraManipulator : BaseManipulator
    {
        /// <summary>
        /// Distance from the camera to the grabbed point, fixed at press time; while dragging, the
        /// target stays at this distance along the mouse ray.
        /// </summary>
        private float m_raycastLength;
        
        private async System.Threading.Tasks.Task AttachAsync(RaycastHit p_hitInfo)
        {
            // Hits on objects that Utils.GetGrabbable rejects are ignored.
            if (!Utils.GetGrabbable(p_hitInfo.transform, out var rb))
            {
                return;
            }
            
            m_raycastLength = p_hitInfo.distance;
            // Identity rotation, since mouse dragging carries no orientation.
            await AttachAsync(rb, p_hitInfo.point, Quaternion.identity);
        }

        private async void Attach(RaycastHit p_hitInfo)
        {
            TargetDraggingState = true;
            await Semaphore.WaitAsync();
            try
            {
                await AttachAsync(p_hitInfo);
            }
            finally
            {
                Semaphore.Release();
            }
        }
        
        private bool MousePositionIsValid()
        {
            var position = Mouse.current.position.ReadValue();
            // Rejects infinite or NaN screen positions before a ray is built from them.
            return position.y != float.PositiveInfinity &&
                position.x != float.PositiveInfinity &&
                position.y != float.NegativeInfinity &&
                position.x != float.NegativeInfinity &&
                !float.IsNaN(position.y) &&
                !float.IsNaN(position.x);           
        }

        protected void Update()
        {
            if (!SimulationIsActive)
            {
                return;
            }
            
            var mouse = Mouse.current;
            if (mouse == null)
            {
                return;
            }

            if (MousePositionIsValid())
            {
                var worldRay = Camera.ScreenPointToRay(mouse.position.ReadValue());
                if (mouse.leftButton.wasPressedThisFrame)
                {
                    if (Physics.Raycast(worldRay, out var hit))
                    {
                        Attach(hit);
                    }
                }
                else if (mouse.leftButton.isPressed && IsDraggingRigidbody && Manipulator.AttachedRigidBody)
                {
                    // Example: after a grab at 3 m, the target moves to the ray origin plus 3
                    // times the ray direction as the mouse moves.
                    Manipulator.transform.position = worldRay.origin + worldRay.direction * m_raycastLength;
                    Manipulator.transform.rotation = Quaternion.identity;
                }
            }

            AdaptLineRenderer();

            // Checked regardless of MousePositionIsValid, so a release detaches even when the
            // position is invalid.
            if (mouse.leftButton.wasReleasedThisFrame)
            {
                Detach();
            }
        }
    }
}
