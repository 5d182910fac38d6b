/*
 * Lets a desktop user drag physics rigid bodies with the mouse. A left click raycasts from the
 * camera, and if the hit object is grabbable, a position-based manipulator is attached to it at
 * the hit point. While the button is held, the manipulator's device is moved along the mouse ray
 * at the original hit distance, and releasing the button detaches it. A LineRenderer is drawn from
 * the attach point on the body to the device. Attach and detach run asynchronously: detach first
 * waits for the pending attach task, and an attempt counter keeps a failed stale attach from
 * clearing the drag state of a newer click.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using RalmeTor.Core;
using Interact.Simulation;

namespace Interact.Immersion
{
	[RequireComponent(typeof(XdeTransform))]
	[RequireComponent(typeof(XdePositionBasedManipulator))]
	[RequireComponent(typeof(LineRenderer))]
	public class DesktopCameraManipulator : MonoBehaviour
	{
		XdeScene m_xdeScene;
		public XdePositionBasedManipulator m_manipulator;
		public Camera m_camera;

		/// <summary>
		/// Camera-to-hit distance captured at attach time, so dragging keeps the body at that same
		/// depth along each new mouse ray.
		/// </summary>
		float m_raycastLength;
		LineRenderer m_lineRenderer;
		[SerializeField]
		private float m_lineRadius = 0.01f;

		/// <summary>
		/// Attach point expressed in the body's own frame, so the line start can follow the body as
		/// it moves and rotates.
		/// </summary>
		private xde.unity.math.Displacement m_attachPointInBodyFrame;
		private bool m_isDraggingRigidBody;
		/// <summary>
		/// Starts as a completed task, so a release before any click does not wait.
		/// </summary>
		private Task m_attachTask = Task.CompletedTask;
		/// <summary>
		/// Incremented on every attach attempt; AttachAsync keeps its own copy and compares it
		/// afterwards to detect that a newer click has started.
		/// </summary>
		private int m_attachCount;
		public Action<bool> OnDragRigidbody;

		public float ResponseTime
		{
			get => m_responseTime;
			// Also pushes the value to the manipulator and recomputes its gains; the null check is
			// needed because OnValidate can run before Awake has fetched the manipulator.
			set
			{
				m_responseTime = value;
				if (m_manipulator)
				{
					m_manipulator.tau = value;
					m_manipulator.UpdateTau();
				}
			}
		}
		[Tooltip("Response time in seconds")]
		[SerializeField]
		private float m_responseTime = 0.05f;

		public event XdeManipulator.AttachedHandler AttachedEvent;
		public event XdeManipulator.DetachedHandler DetachedEvent;

		void Awake()
		{
			m_xdeScene = InteractPhysicsManager.Instance.XdeScene;
			var device = GetComponent<XdeTransform>();
			m_manipulator = GetComponent<XdePositionBasedManipulator>();
			m_manipulator.autoAttach = false;
			m_manipulator.device = device;
			m_manipulator.tau = m_responseTime; // response time in seconds
			m_manipulator.rotationTau = 50000; // orientation not used
			m_manipulator.autoComputeGains = true;
			m_manipulator.autoComputeRotationGains = false; // desactivated because of impulse saturation
			m_manipulator.enableLeverArm = false;
			m_manipulator.computeOffsetOnAttach = false;
			m_manipulator.offset = xde.unity.math.Displacement.identity;
			m_manipulator.enableSaturation = true;
			m_manipulator.saturationTranslation = 0.05;
			m_manipulator.saturationRotation = 0.5;

			// Searches the children of the grandparent, so this object must sit two levels below
			// the rig that holds the camera.
			m_camera = transform.parent.parent.GetComponentInChildren<Camera>();
			m_lineRenderer = gameObject.GetComponent<LineRenderer>();
			m_lineRenderer.positionCount = 2;
			m_lineRenderer.enabled = false;
			m_lineRenderer.useWorldSpace = true;

			m_isDraggingRigidBody = false;
		}

		void OnValidate()
		{
			ResponseTime = m_responseTime;
		}

		private async void Detach()
		{
			m_lineRenderer.enabled = false;
			// WhenAny on a single task waits for the pending attach to finish without rethrowing
			// its exception.
			await Task.WhenAny(m_attachTask);
			if (!await m_manipulator.IsAttachedAsync()) return;
			await DetachAsync();
		}

		private async Task DetachAsync()
		{
			if (m_manipulator.AttachedRigidBody == null) return;
			var attachedBody = m_manipulator.AttachedRigidBody;
			DetachedEvent?.Invoke(attachedBody);
			await m_manipulator.DetachAsync();
		}

		private async Task AttachAsync(RaycastHit hitInfo)
		{
			// An existing attachment makes this return early, leaving the drag flag and events
			// untouched.
			if (await m_manipulator.IsAttachedAsync()) return;

			if (!Utils.GetGrabbable(hitInfo.transform, out var rigidBody)) return;

			m_isDraggingRigidBody = true;
			OnDragRigidbody?.Invoke(m_isDraggingRigidBody);
			// This attempt's number; if a later click bumps the counter, this attempt no longer
			// owns the drag state.
			int attempt = ++m_attachCount;

			// The width scales with the hit distance so the line looks about equally thick on
			// screen; for example, 0.01 at 3 m gives 0.03.
			m_lineRenderer.startWidth = m_lineRadius * hitInfo.distance;
			m_lineRenderer.endWidth = m_lineRadius * hitInfo.distance;

			// Uses the hit point with the body's rotation; multiplying by the inverse of the
			// body's world displacement turns it into a body-frame offset.
			var attachPointInWorldFrame = new xde.unity.math.Displacement(
				hitInfo.point, rigidBody.transform.rotation);
			m_attachPointInBodyFrame = xde.unity.math.Displacement.FromTransformWorld(rigidBody.transform).inverse *
									   attachPointInWorldFrame;

			// The scene lock covers the gain update, the device placement and the attach, and is
			// released in finally even if one of them throws.
			await m_xdeScene.AcquireLock();
			bool attached;
			try
			{
				// Rotation gains are computed automatically only for bodies linked to a free or
				// weldable joint.
				m_manipulator.autoComputeRotationGains = Utils.IsLinkedToFreeOrWeldableJoint(rigidBody);
				await m_manipulator.UpdateTauAsync();

				m_raycastLength = hitInfo.distance;
				// The device is placed exactly on the attach point first, so the manipulator
				// starts with no error to correct.
				m_manipulator.device.transform.SetPositionAndRotation(attachPointInWorldFrame.position, attachPointInWorldFrame.rotation);
				attached = await m_manipulator.AttachRigidBodyAsync(rigidBody, m_attachPointInBodyFrame);
				m_lineRenderer.enabled = attached;
				if (attached && m_manipulator.AttachedRigidBody != null)
				{
					m_lineRenderer.SetPosition(0,
						xde.unity.math.Displacement.FromTransformWorld(m_manipulator.AttachedRigidBody.transform) *
						m_attachPointInBodyFrame.position);
					m_lineRenderer.SetPosition(1, m_manipulator.device.transform.position);
				}
			}
			finally
			{
				await m_xdeScene.ReleaseLock();
			}
			if (!attached)
			{
				// A later click's attach keeps its own dragging state.
				if (attempt != m_attachCount) return;
				m_isDraggingRigidBody = false;
				OnDragRigidbody?.Invoke(m_isDraggingRigidBody);
				return;
			}
			AttachedEvent?.Invoke(rigidBody);
		}

		/// <summary>
		/// async void wrapper that stores the task so Detach can wait for it.
		/// </summary>
		private async void Attach(RaycastHit hitInfo)
		{
			m_attachTask = AttachAsync(hitInfo);
			await m_attachTask;
		}

		bool isMousePositionValid()
		{
			Vector2 mousePosition = Mouse.current.position.ReadValue();

			// On an infinite or NaN position, the ray stays default-constructed.
			if(mousePosition.y == float.PositiveInfinity
			|| mousePosition.x == float.PositiveInfinity
			|| mousePosition.y == float.NegativeInfinity
			|| mousePosition.x == float.NegativeInfinity
			|| float.IsNaN(mousePosition.y)
			|| float.IsNaN(mousePosition.x))
			{
				return false;
			}
			return true;
		}

		public void Update()
		{
			if (m_xdeScene.SimulationState != SIMULATION_STATE.ACTIVE)
			{
				return;
			}
			Mouse mouse = Mouse.current;
			if (mouse == null)
			{
				return;
			}
			Ray ray = new Ray();
			if (isMousePositionValid())
			{
				ray = m_camera.ScreenPointToRay(mouse.position.ReadValue());
			}
			
			// Any raycast hit starts an attach; whether the object can be grabbed is decided in
			// AttachAsync.
			if (mouse.leftButton.wasPressedThisFrame && Physics.Raycast(ray, out var hitInfo))
			{
				Attach(hitInfo);
			}

			if (mouse.leftButton.isPressed && m_isDraggingRigidBody)
			{
				if (m_manipulator.AttachedRigidBody == null) return;
				// Places the device on the current ray at the stored depth; for example, with a
				// length of 2 it sits 2 units from the ray origin.
				m_manipulator.transform.position = ray.origin + ray.direction * m_raycastLength;
				m_lineRenderer.SetPosition(0, xde.unity.math.Displacement.FromTransformWorld(m_manipulator.AttachedRigidBody.transform) * m_attachPointInBodyFrame.position);
				m_lineRenderer.SetPosition(1, m_manipulator.device.transform.position);
			}

			if (mouse.leftButton.wasReleasedThisFrame && m_isDraggingRigidBody)
			{
				// Detach is not awaited; the flag is cleared at once so the drag branch stops on
				// the next frame.
				Detach();
				m_isDraggingRigidBody = false;
				OnDragRigidbody?.Invoke(m_isDraggingRigidBody);
			}
		}
	}
}
