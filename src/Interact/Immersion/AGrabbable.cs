using System;
using UnityEngine;

namespace Interact.Immersion
{
    /// <summary>
    /// Abstract class that every grabbable object should implement 
    /// </summary>
    public abstract class AGrabbable : MonoBehaviour
    {
        /// <summary>
        /// The object actually moved, which may differ from this component's transform. Its child
        /// colliders are collected in Awake.
        /// </summary>
        [SerializeField]
        protected Transform m_targetToMove;

        private bool m_grabbed = false;
        private GameObject m_castTarget;
        private Transform m_attachPoint;
        private Vector3 m_hitPoint;
        private Transform m_controllerTrs;
        private Quaternion m_initialTargetRotation;
        private Quaternion m_initialControllerRotation;
        private Collider[] m_collider;
        private bool m_interactable = true;

        /// <summary>
        /// Setting this toggles every collider gathered in Awake.
        /// </summary>
        public bool Interactable { 
            set {
                m_interactable = value;
                EnableColliders(value);
            }
        }

        public bool IsGrabbed { get => m_grabbed; }
        protected Transform TargetToMove { get => m_targetToMove; }
        protected GameObject CastTarget { get => m_castTarget; }
        protected Transform AttachPoint { get => m_attachPoint; }
        protected Vector3 HitPoint { get => m_hitPoint; }
        protected Transform ControllerTrs { get => m_controllerTrs; }
        protected Quaternion InitialTargetRotation { get => m_initialTargetRotation; }
        protected Quaternion InitialControllerRotation { get => m_initialControllerRotation; }

        #region Grab Actions Events
        public event Action GrabStarted;
        public event Action GrabStopped;
        #endregion
        protected virtual void Awake()
        {
            // Collected once, so colliders added later are not switched by EnableColliders.
            m_collider = TargetToMove.GetComponentsInChildren<Collider>();
        }

        /// <summary>
        /// When grab button is pressed, setup needed datas
        /// </summary>
        /// <param name="p_castTarget"> the gameObject targeted (has to be the same than the targeted on enter)</param>
        /// <param name="p_attachPoint"> the attach point to use when calculs are needed</param>
        /// <param name="p_controller"> the controller using the grab</param>
        public virtual void AttachGrabbableGo(GameObject p_castTarget, Transform p_attachPoint, Transform p_controller)
        {
            m_grabbed = true;
            m_castTarget = p_castTarget;
            m_attachPoint = p_attachPoint;
            m_initialTargetRotation = TargetToMove.rotation;
            // Local rotation is stored, so rotation comparisons are made in the controller's
            // parent frame.
            m_initialControllerRotation = p_controller.localRotation;
            // Subclass hook runs before listeners hear GrabStarted.
            OnGrabStateChange(m_grabbed);
            GrabStarted?.Invoke();
        }

        /// <summary>
        /// When grab button is released, reset datas
        /// </summary>
        public virtual void DetachGrabbableGo()
        {
            // Resets all grab data, so the getters return null or identity until the next grab.
            m_grabbed = false;
            m_castTarget = null;
            m_attachPoint = null;
            m_initialTargetRotation = Quaternion.identity;
            m_initialControllerRotation = Quaternion.identity;

            m_hitPoint = Vector3.zero;
            m_controllerTrs = null;

            OnGrabStateChange(m_grabbed);
            GrabStopped?.Invoke();
        }

        /// <summary>
        /// Called every time the controller is moving or rotating
        /// </summary>
        /// <param name="p_hitPoint">the hit point of the laser</param>
        /// <param name="p_controller">the transform of the controller</param>
        public virtual void UpdateGrabDatas(Vector3 p_hitPoint, Transform p_controller)
        {
            m_hitPoint = p_hitPoint;
            m_controllerTrs = p_controller;
        }

        protected virtual void OnGrabStateChange(bool p_value) { }

        /// <summary>
        /// A speed of 0 snaps straight to the target. Otherwise it lerps by deltaTime × speed each
        /// frame, for example 0.016 × 10 = 0.16 of the gap.
        /// </summary>
        protected void BasicTranslation(float p_translationSpeed)
        {
            // Attach point offset, scaled and rotated into world space, so the attach point, not
            // the pivot, lands on the hit point.
            Vector3 attachDiffPosition = transform.rotation * Vector3.Scale(AttachPoint.localPosition, transform.lossyScale);
            Vector3 newPosition = m_hitPoint - attachDiffPosition;

            TargetToMove.position = p_translationSpeed == 0 ? newPosition : Vector3.Lerp(TargetToMove.position, newPosition, Time.deltaTime * p_translationSpeed);
        }

        protected void EnableColliders(bool p_value) 
        {
            foreach (Collider collider in m_collider) collider.enabled = p_value;
        }
    }
}
