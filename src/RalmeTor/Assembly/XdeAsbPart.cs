using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// An assembly part: an object that scenario steps place on keypoints, give back to the
    /// operator and put back at its initial pose on reset. It is its own interest point.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Part")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_part16.png")]
    public class XdeAsbPart : XdeAsbInterestPoint
    {
        [Tooltip("The part can be grasped by the operator.")]
        [SerializeField] private bool grabbable = true;

        [Tooltip("The part can be taken off its keypoint once placed.")]
        [SerializeField] private bool dismountable = false;

        /// <summary>
        /// Parts found below this one, without going through another part.
        /// </summary>
        [HideInInspector] public List<XdeAsbPart> childrenParts = new List<XdeAsbPart>();

        /// <summary>
        /// Manipulators holding the part, kept from the body's attach and detach events.
        /// </summary>
        [HideInInspector] public List<XdeManipulator> manipulators = new List<XdeManipulator>();

        [HideInInspector] public bool isPlaced = false;
        /// <summary>
        /// Keypoint the part was last placed on, and keypoint it is assigned to by a placing.
        /// </summary>
        [HideInInspector] public XdeAsbKeypoint reachedKeypoint, assignedKeypoint;

        private class State
        {
            public Vector3 position;
            public Quaternion rotation;
            public bool isPlaced, grabbable;
            public XdeAsbKeypoint reachedKeypoint, assignedKeypoint;
        }

        private State initialState;
        private bool initiallyWelded;
        private readonly Dictionary<XdeAsbStep, State> savedStates = new Dictionary<XdeAsbStep, State>();
        private XdeBody subscribedBody;

        public bool Grabbable
        {
            get { return grabbable; }
            set
            {
                if (grabbable == value)
                    return;
                grabbable = value;
                // Operator hands only take grabbable parts.
                foreach (var op in FindObjectsByType<XdeAsbOperatorGraspManipulator>(FindObjectsSortMode.InstanceID))
                    op.UpdatePart(this);
            }
        }

        public bool Dismountable
        {
            get { return dismountable; }
            set { dismountable = value; }
        }

        public XdeBody Body { get { return GetComponent<XdeBody>(); } }

        public XdeRigidBody RigidBody { get { return GetComponent<XdeRigidBody>(); } }

        protected override void Awake()
        {
            part = this;
            UpdateChildrenParts();
        }

        private void OnEnable()
        {
            subscribedBody = Body;
            if (subscribedBody != null)
            {
                subscribedBody.AttachedEvent += OnAttached;
                subscribedBody.DetachedEvent += OnDetached;
            }
        }

        private void OnDisable()
        {
            if (subscribedBody != null)
            {
                subscribedBody.AttachedEvent -= OnAttached;
                subscribedBody.DetachedEvent -= OnDetached;
                subscribedBody = null;
            }
        }

        private void Start()
        {
            initialState = CaptureState();
            var weldable = GetComponent<XdeWeldableJoint>();
            if (weldable != null)
                initiallyWelded = weldable.weldAtStart;
        }

        private void OnAttached(XdeManipulator manipulator)
        {
            if (manipulator != null && !manipulators.Contains(manipulator))
                manipulators.Add(manipulator);
        }

        private void OnDetached(XdeManipulator manipulator)
        {
            manipulators.Remove(manipulator);
        }

        public void UpdateChildrenParts()
        {
            childrenParts.Clear();
            CollectChildrenParts(transform, childrenParts);
        }

        private static void CollectChildrenParts(Transform t, List<XdeAsbPart> list)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                XdeAsbPart p = child.GetComponent<XdeAsbPart>();
                if (p != null)
                    list.Add(p);
                else
                    CollectChildrenParts(child, list);
            }
        }

        /// <summary>
        /// Nearest part above this one in the hierarchy, or null.
        /// </summary>
        public XdeAsbPart GetParentPart()
        {
            return transform.parent != null ? transform.parent.GetComponentInParent<XdeAsbPart>(true) : null;
        }

        /// <summary>
        /// Transform of the nearest rigid body above this part (its physics parent), or null.
        /// </summary>
        public Transform GetParentBody()
        {
            if (transform.parent == null)
                return null;
            XdeRigidBody body = transform.parent.GetComponentInParent<XdeRigidBody>(true);
            return body != null ? body.transform : null;
        }

        /// <summary>
        /// True when the given part is this part or one of the parts below it.
        /// </summary>
        public bool IsPartDescendants(XdeAsbPart other)
        {
            if (other == null)
                return false;
            if (other == this)
                return true;
            foreach (XdeAsbPart child in childrenParts)
            {
                if (child != null && child.IsPartDescendants(other))
                    return true;
            }
            return false;
        }

        private State CaptureState()
        {
            return new State
            {
                position = transform.position,
                rotation = transform.rotation,
                isPlaced = isPlaced,
                grabbable = grabbable,
                reachedKeypoint = reachedKeypoint,
                assignedKeypoint = assignedKeypoint,
            };
        }

        /// <summary>
        /// Records the pose and placement of the part so that the given step can undo what it did.
        /// </summary>
        public void SaveCurrentState(XdeAsbStep step)
        {
            savedStates[step] = CaptureState();
        }

        /// <summary>
        /// Puts back the state the step saved; nothing happens if it saved none.
        /// </summary>
        public async Task RestoreStateAsync(XdeAsbStep step)
        {
            State state;
            if (step == null || !savedStates.TryGetValue(step, out state))
                return;
            await ApplyStateAsync(state);
        }

        private async Task ApplyStateAsync(State state)
        {
            isPlaced = state.isPlaced;
            reachedKeypoint = state.reachedKeypoint;
            assignedKeypoint = state.assignedKeypoint;
            await MoveToAsync(state.position, state.rotation);
        }

        public async void SetAtInitialPosition()
        {
            await SetAtInitialPositionAsync();
        }

        /// <summary>
        /// Moves the part back to the pose it had at start and clears its placement.
        /// </summary>
        public async Task SetAtInitialPositionAsync()
        {
            if (initialState == null)
                return;
            await ApplyStateAsync(initialState);
            isPlaced = false;
            reachedKeypoint = null;
            assignedKeypoint = null;
        }

        /// <summary>
        /// Gives back the part's initial grab permission and, when asked, its initial weld state.
        /// </summary>
        public async Task RestoreInitialInteractionsAsync(bool restoreWelding)
        {
            if (initialState != null)
                Grabbable = initialState.grabbable;
            if (restoreWelding)
                await SetWeldedAsync(initiallyWelded);
        }

        /// <summary>
        /// Welds or unwelds the part through its weldable joint, if it has one.
        /// </summary>
        public async Task SetWeldedAsync(bool weld)
        {
            var weldable = GetComponent<XdeWeldableJoint>();
            if (weldable == null)
                return;
            if (weld)
                await weldable.WeldAsync();
            else
                await weldable.UnweldAsync();
        }

        /// <summary>
        /// Moves the part to a world pose: through its free joint when the part has one (the
        /// simulation then moves the body), otherwise by moving its transform.
        /// </summary>
        public async Task MoveToAsync(Vector3 position, Quaternion rotation)
        {
            XdeFreeJoint freeJoint = GetFreeJoint();
            if (freeJoint != null)
                await freeJoint.SetPositionAsync(new Displacement(position, rotation));
            else
                transform.SetPositionAndRotation(position, rotation);
        }

        private XdeFreeJoint GetFreeJoint()
        {
            XdeRigidBody body = RigidBody;
            if (body == null)
                return null;
            foreach (XdeFreeJoint joint in GetComponentsInParent<XdeFreeJoint>(true))
            {
                if (joint.childBody == body)
                    return joint;
            }
            return null;
        }
    }
}
