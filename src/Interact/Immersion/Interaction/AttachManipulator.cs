/*
 * Attaches a rigid body and then moves the manipulator device each frame so that it follows a
 * caller-supplied transform. Attach and detach requests share the base class semaphore, so they
 * run one at a time.
 */
using UnityEngine;
using RalmeTor.Core;

namespace Interact.Immersion.Interaction
{
    public class AttachManipulator : BaseManipulator
    {
        private Transform m_attachTransform;

        protected void Update()
        {
            if (!SimulationIsActive)
            {
                return;
            }

            // Follows only while dragging is still requested, a body is attached and the follow
            // transform exists; OnDetached clears the transform, which stops this.
            if (TargetDraggingState && IsDraggingRigidbody && (bool)Manipulator.AttachedRigidBody && m_attachTransform)
            {
                // Simply queue the new position to move the manipulator
                var deviceTransform = Manipulator.device.transform;
                deviceTransform.SetPositionAndRotation(m_attachTransform.position, m_attachTransform.rotation);

                AdaptLineRenderer();
            }
        }

        protected override void OnDetached()
        {
            m_attachTransform = null;
        }

        public async void Attach(XdeRigidBody p_body, Transform p_attachTransform)
        {
            // Set before waiting on the semaphore, so Update sees the request at once, even while
            // an earlier attach or detach is still running.
            TargetDraggingState = true;
            await Semaphore.WaitAsync();
            try
            {
                await AttachAsync(p_body, p_attachTransform);
            }
            finally
            {
                Semaphore.Release();
            }
        }
        
        private async System.Threading.Tasks.Task AttachAsync(XdeRigidBody p_rigidBody,
            Transform p_attachTransform)
        {
            // Stored before the base attach runs, so it is kept even if that attach returns early
            // without attaching.
            m_attachTransform = p_attachTransform;
            await AttachAsync(p_rigidBody, p_attachTransform.position, p_attachTransform.rotation);
        }
    }
}
