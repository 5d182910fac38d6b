/*
 * Common base for components that drag a simulated rigid body through a position-based
 * manipulator. Awake configures the manipulator once. AttachAsync attaches a body at a given world
 * pose, Detach releases it, and a line is drawn from the grabbed point to the device. Subclasses
 * wrap attach and detach in the shared semaphore and set TargetDraggingState before waiting;
 * IsDraggingRigidbody holds the actual state and raises OnDragRigidbody only when it changes.
 * AttachedEvent and DetachedEvent report the outcome to listeners.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Unity;

namespace Interact.Immersion.Interaction
{
    public abstract class BaseManipulator : MonoBehaviour
    {
        [SerializeField]
        private XdePositionBasedManipulator m_manipulator = null;
        
        [SerializeField]
        private LineRenderer m_lineRenderer = null;

        /// <summary>
        /// Line width per unit of distance from the camera; at 2 m the default gives a width of
        /// 0.02, so the line keeps a similar on-screen thickness.
        /// </summary>
        [SerializeField]
        private float m_lineRadius = 0.01f;
        
        [Tooltip("Response time in seconds")]
        [SerializeField]
        private float m_responseTime = 0.05f;

        [SerializeField]
        private Camera m_camera;
        
        private XdeScene m_xdeScene = null;
        
        /// <summary>
        /// An initial count of 1 makes this a mutex; subclasses hold it around each attach and
        /// detach.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim m_semaphore = new(1);

        private bool m_isDraggingRigidbody = false;

        public System.Action<bool> OnDragRigidbody;
        
        protected XdePositionBasedManipulator Manipulator => m_manipulator;

        public Camera Camera
        {
            get => m_camera;
            set => m_camera = value;
        }

        protected bool SimulationIsActive
        {
            get
            {
                return m_xdeScene && m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE;
            }
        }

        public float ResponseTime
        {
            get => m_responseTime;
            set
            {
                // Stored even when no manipulator is assigned; Awake applies the value later.
                m_responseTime = value;
                if (m_manipulator)
                {
                    m_manipulator.tau = value;
                    m_manipulator.UpdateTau();
                }
            }
        }

        /// <summary>
        /// The requested state, set before the semaphore is taken, so it can differ from
        /// IsDraggingRigidbody while an operation is pending.
        /// </summary>
        protected bool TargetDraggingState { get; set; } = false;

        protected bool IsDraggingRigidbody
        {
            get => m_isDraggingRigidbody;
            private set
            {
                if (m_isDraggingRigidbody == value)
                {
                    return;
                }
                m_isDraggingRigidbody = value;
                OnDragRigidbody?.Invoke(m_isDraggingRigidbody);
            }
        }

        public event XdeManipulator.AttachedHandler AttachedEvent;
        public event XdeManipulator.DetachedHandler DetachedEvent;

        protected System.Threading.SemaphoreSlim Semaphore => m_semaphore;

        protected void Awake()
        {
            // Requires InteractPhysicsManager.Instance to exist by the time this component awakes.
            m_xdeScene = Interact.Simulation.InteractPhysicsManager.Instance.XdeScene;
            
            // Off so that attaching happens only through AttachAsync.
            m_manipulator.autoAttach = false;
            m_manipulator.tau = m_responseTime;
            m_manipulator.rotationTau = 50000.0;
            m_manipulator.autoComputeGains = true;
            
            // as there's no rotations involved in this sort of custom dragging, disable well.. rotational gain.
            m_manipulator.autoComputeRotationGains = false;
            
            // there's no lever arm - drag simply translate the frame
            m_manipulator.enableLeverArm = false;
            
            // do not correct the object 6D position when attaching, we've done it before computing the attach transform. 
            m_manipulator.computeOffsetOnAttach = false;
            m_manipulator.offset = xde.unity.math.Displacement.identity;

            m_manipulator.enableSaturation = true;
            m_manipulator.saturationTranslation = 0.05;
            m_manipulator.saturationRotation = 0.5;

            // Assigned through the field so that no OnDragRigidbody callback fires during setup.
            m_isDraggingRigidbody = false;

            if (m_lineRenderer)
            {
                // Two points: the grabbed point on the body and the device position, both written
                // in AdaptLineRenderer.
                m_lineRenderer.positionCount = 2;
                m_lineRenderer.enabled = false;
                m_lineRenderer.useWorldSpace = true;
            }
        }

        private void OnValidate()
        {
            // Re-applies the inspector value to the manipulator when it is edited.
            ResponseTime = m_responseTime;
        }

        public async void Detach()
        {
            // Cleared before waiting, so subclasses stop moving the device even while an attach is
            // still pending.
            TargetDraggingState = false;
            await Semaphore.WaitAsync();
            try
            {
                await DetachAsync();
            }
            finally
            {
                Semaphore.Release();
            }
        }

        private async System.Threading.Tasks.Task DetachAsync()
        {
            // The line is hidden first, even when nothing turns out to be attached.
            if (m_lineRenderer)
            {
                m_lineRenderer.enabled = false;
            }
            
            // Returns without raising DetachedEvent when nothing is attached or the attached body
            // is gone.
            if (!await m_manipulator.IsAttachedAsync())
            {
                return;
            }
            
            if (!m_manipulator.AttachedRigidBody)
            {
                return;
            }

            var body = m_manipulator.AttachedRigidBody;
            IsDraggingRigidbody = false;

            // Subclass cleanup and DetachedEvent run before the manipulator's own detach is
            // awaited.
            OnDetached();

            DetachedEvent?.Invoke(body);

            await m_manipulator.DetachAsync();
        }

        protected virtual void OnDetached()
        {
            
        }

        protected void AdaptLineRenderer()
        {
            // Also skips when the line is hidden, which AttachAsync does when attaching fails.
            if (!m_lineRenderer || !m_lineRenderer.enabled || !m_manipulator.AttachedRigidBody)
            {
                return;
            }
            
            // Width grows with the distance from the body to the camera, so the line stays visible
            // when the body is far away.
            var distance = UnityEngine.Vector3.Distance(m_manipulator.AttachedRigidBody.transform.position, m_camera.transform.position);
            m_lineRenderer.startWidth = m_lineRadius * distance;
            m_lineRenderer.endWidth = m_lineRadius * distance;
            m_lineRenderer.SetPosition(0, m_manipulator.AttachedRigidBody.transform.TransformPoint(m_localAttachPoint));
            m_lineRenderer.SetPosition(1, m_manipulator.device.transform.position);
        }

        /// <summary>
        /// Grabbed point in the body's local space, so the line end follows the body as it moves.
        /// </summary>
        private UnityEngine.Vector3 m_localAttachPoint;

        private XdeRigidBody m_targetRigidBody;
        
        /// <summary>
        /// Attaches only when the body is valid and the manipulator is free. IsDraggingRigidbody is
        /// set to true before the attach and reset if the attach fails.
        /// </summary>
        protected async System.Threading.Tasks.Task AttachAsync(XdeRigidBody p_rigidBody,
            UnityEngine.Vector3 p_attachPosition, UnityEngine.Quaternion p_attachRotation)
        {
            if (!p_rigidBody || p_rigidBody.Component == null)
            {
                return;
            }

            if (await m_manipulator.IsAttachedAsync())
            {
                return;
            }

            if (p_rigidBody.Component == null)
            {
                return;
            }

            IsDraggingRigidbody = true;

            var l_worldAttach = new xde.unity.math.Displacement(p_attachPosition, p_attachRotation);
            // Attach frame relative to the body: the inverse of the body's world displacement
            // multiplied by the world attach pose.
            var l_localAttach = xde.unity.math.Displacement.FromTransformWorld(p_rigidBody.transform).inverse *
                                l_worldAttach;
            m_localAttachPoint = p_rigidBody.transform.InverseTransformPoint(p_attachPosition);

            // Nothing between here and ReleaseLock returns early.
            await m_xdeScene.AcquireLock();

            // Rotational gains are enabled only for bodies that
            // Utils.IsLinkedToFreeOrWeldableJoint accepts.
            m_manipulator.autoComputeRotationGains = Utils.IsLinkedToFreeOrWeldableJoint(p_rigidBody);
            await m_manipulator.UpdateTauAsync();
            
            // The device is placed at the attach pose before attaching, because the offset is
            // identity and is not computed on attach.
            m_manipulator.device.transform.SetPositionAndRotation(l_worldAttach.position,
                l_worldAttach.rotation);

            var attachResult = await m_manipulator.AttachRigidBodyAsync(p_rigidBody, l_localAttach);
            
            if (m_lineRenderer)
            {
                m_lineRenderer.enabled = attachResult;
            }
            AdaptLineRenderer();

            await m_xdeScene.ReleaseLock();

            // On failure no AttachedEvent is raised.
            if (!attachResult)
            {
                IsDraggingRigidbody = false;
                return;
            }

            AttachedEvent?.Invoke(p_rigidBody);
        }
    }
}
