using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Core;
using xde.unity.math;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Placing step: parts (through their interest points) must be brought onto keypoints. A part
    /// whose interest point comes within a free keypoint's tolerances is aligned on it, welded or
    /// unwelded as the keypoint says, and the keypoint is used; the step completes when as many
    /// parts are placed as it asks for.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Placing")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_target16.png")]
    public class XdeAsbPlacing : XdeAsbStep
    {
        [Serializable]
        public class KeypointEvent : UnityEvent<XdeAsbKeypoint> { }

        [Serializable]
        public class PartEvent : UnityEvent<XdeAsbPart> { }

        /// <summary>
        /// Former name of the keypoint welding modes.
        /// </summary>
        public static class KeypointWelding
        {
            public const XdeAsbKeypoint.Welding On = XdeAsbKeypoint.Welding.Weld;
            public const XdeAsbKeypoint.Welding Off = XdeAsbKeypoint.Welding.None;
        }

        /// <summary>
        /// Where dynamic inputs are taken from under their source object.
        /// </summary>
        public enum DynamicInputSource { Children, Descendants }

        /// <summary>
        /// Which of the found inputs are taken: all of them, the first ones (hierarchy order), the
        /// last ones, both ends alternately, or all of them only if the step has none of its own.
        /// </summary>
        public enum DynamicInputSearchDirection { All, Forward, Backward, ForwardAndBackward, IfNotExist }

        public List<XdeAsbInterestPoint> interestPoints = new List<XdeAsbInterestPoint>();
        public List<XdeAsbKeypoint> keypoints = new List<XdeAsbKeypoint>();

        public bool unweldParts = false;
        public bool stealUsedPart = false;
        public bool repeatable = false;
        public bool heldParts = false;
        public bool releaseHand = false;

        /// <summary>
        /// 0: as many parts as keypoints can take; above 0, at most that many.
        /// </summary>
        public int nbPartToPlace = 0;

        public Transform dynamicInterestPoints;
        public DynamicInputSource dynamicInterestPointsInputSource = DynamicInputSource.Descendants;
        public DynamicInputSearchDirection dynamicInterestPointsInputSearchDirection = DynamicInputSearchDirection.All;
        public string dynamicInterestPointsFilter = "";

        public Transform dynamicKeypoints;
        public DynamicInputSource dynamicKeypointsInputSource = DynamicInputSource.Descendants;
        public DynamicInputSearchDirection dynamicKeypointsInputSearchDirection = DynamicInputSearchDirection.All;
        public string dynamicKeypointsFilter = "";

        [SerializeField] public KeypointEvent keypointReached = new KeypointEvent();
        [SerializeField] public KeypointEvent keypointReleased = new KeypointEvent();
        [SerializeField] public PartEvent partGrasped = new PartEvent();

        [HideInInspector] public bool showOptions = false;
        [HideInInspector] public bool showDynamicOptions = false;

        [HideInInspector] public XdeAsbPart lastPlacedPart;
        [HideInInspector] public XdeAsbKeypoint lastUsedKeypoint;

        private List<XdeAsbPart> parts = new List<XdeAsbPart>();
        private readonly HashSet<XdeAsbPart> heldPartsSeen = new HashSet<XdeAsbPart>();
        private string lastSettingsWarning;

        /// <summary>
        /// The parts of the interest points, each once.
        /// </summary>
        public List<XdeAsbPart> Parts
        {
            get
            {
                UpdateParts();
                return parts;
            }
        }

        public void UpdateParts()
        {
            var list = new List<XdeAsbPart>();
            if (interestPoints != null)
            {
                foreach (XdeAsbInterestPoint point in interestPoints)
                {
                    if (point == null)
                        continue;
                    if (point.part == null)
                        point.SetPart(point.transform);
                    if (point.part != null && !list.Contains(point.part))
                        list.Add(point.part);
                }
            }
            parts = list;
        }

        /// <summary>
        /// Number of parts to place: the smaller of parts and keypoints, capped by nbPartToPlace.
        /// </summary>
        public int RequiredPlacedCount
        {
            get
            {
                int count = Mathf.Min(Parts.Count, CountNonNull(keypoints));
                return nbPartToPlace > 0 ? Mathf.Min(count, nbPartToPlace) : count;
            }
        }

        /// <summary>
        /// Number of this step's parts sitting on this step's keypoints.
        /// </summary>
        public int PlacedCount
        {
            get
            {
                int count = 0;
                foreach (XdeAsbPart part in Parts)
                {
                    if (part.isPlaced && part.reachedKeypoint != null && keypoints.Contains(part.reachedKeypoint))
                        count++;
                }
                return count;
            }
        }

        private static int CountNonNull<T>(List<T> list) where T : UnityEngine.Object
        {
            int count = 0;
            if (list != null)
                foreach (T item in list)
                    if (item != null)
                        count++;
            return count;
        }

        public override void Activate(bool delayed = false)
        {
            base.Activate(delayed);
            if (delayed)
                return;

            UpdateDynamicInputs();
            heldPartsSeen.Clear();
            foreach (XdeAsbPart part in Parts)
            {
                part.SaveCurrentState(this);
                if (unweldParts)
                    _ = part.SetWeldedAsync(false);
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (UpdateForbidden || !isActive || simulationState != SIMULATION_STATE.ACTIVE)
                return;

            CheckGraspedParts();

            if (repeatable)
                ReleaseLeftKeypoints();

            if (isCompleted)
                return;

            if (interestPoints != null)
            {
                foreach (XdeAsbInterestPoint point in interestPoints.ToArray())
                {
                    if (PlacedCount >= RequiredPlacedCount)
                        break;
                    if (CanBePlaced(point))
                        PlaceOnKeypointInTolerance(point);
                }
            }

            if (RequiredPlacedCount > 0 && PlacedCount >= RequiredPlacedCount)
                Complete();
        }

        /// <summary>
        /// A point can be placed when its part is not on a keypoint yet, or sits on another step's
        /// keypoint and this step may take used parts; held parts must be held by a manipulator.
        /// </summary>
        private bool CanBePlaced(XdeAsbInterestPoint point)
        {
            if (point == null || point.part == null || !point.isActiveAndEnabled)
                return false;
            XdeAsbPart part = point.part;
            if (part.isPlaced && (!stealUsedPart || keypoints.Contains(part.reachedKeypoint)))
                return false;
            if (heldParts && (part.manipulators == null || part.manipulators.Count == 0))
                return false;
            return true;
        }

        private bool IsFree(XdeAsbKeypoint keypoint)
        {
            return keypoint != null && keypoint.gameObject.activeInHierarchy && !keypoint.isUsed;
        }

        private void PlaceOnKeypointInTolerance(XdeAsbInterestPoint point)
        {
            XdeAsbKeypoint best = null;
            float bestDistance = float.MaxValue;
            foreach (XdeAsbKeypoint keypoint in keypoints)
            {
                if (!IsFree(keypoint) || !keypoint.IsInTolerance(point.transform))
                    continue;
                float distance = Vector3.Distance(point.transform.position, keypoint.transform.position);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = keypoint;
                }
            }
            if (best != null)
                SetAtKeypointIfTolerated(point, best);
        }

        /// <summary>
        /// Places the point's part on the keypoint if the point is within its tolerances; returns
        /// whether it did.
        /// </summary>
        public bool SetAtKeypointIfTolerated(XdeAsbInterestPoint intPoint, XdeAsbKeypoint keypoint)
        {
            if (intPoint == null || intPoint.part == null || keypoint == null || !keypoint.IsInTolerance(intPoint.transform))
                return false;
            PlaceAtKeypoint(intPoint, keypoint);
            return true;
        }

        /// <summary>
        /// Solving or a placement in tolerance: the part is aligned on the keypoint, both are marked
        /// and the keypoint events are raised.
        /// </summary>
        private async void PlaceAtKeypoint(XdeAsbInterestPoint intPoint, XdeAsbKeypoint keypoint)
        {
            await PlaceAtKeypointAsync(intPoint, keypoint);
        }

        private async Task PlaceAtKeypointAsync(XdeAsbInterestPoint intPoint, XdeAsbKeypoint keypoint)
        {
            XdeAsbPart part = intPoint.part;

            // A part taken from another keypoint frees it.
            if (part.reachedKeypoint != null && part.reachedKeypoint != keypoint)
            {
                XdeAsbKeypoint previous = part.reachedKeypoint;
                previous.isUsed = false;
                if (previous.assignedInterestPoint == intPoint || (previous.assignedInterestPoint != null && previous.assignedInterestPoint.part == part))
                    previous.assignedInterestPoint = null;
            }

            UnasignedPartAndKeypoint(intPoint, keypoint);
            keypoint.isUsed = true;
            part.isPlaced = true;
            part.reachedKeypoint = keypoint;
            lastPlacedPart = part;
            lastUsedKeypoint = keypoint;

            Displacement partPose = GetAdjustedPartPose(intPoint.transform, part.transform, keypoint);
            await part.MoveToAsync(partPose.position, partPose.rotation);

            if (keypoint.welding == XdeAsbKeypoint.Welding.Weld)
                await part.SetWeldedAsync(true);
            else if (keypoint.welding == XdeAsbKeypoint.Welding.Unweld)
                await part.SetWeldedAsync(false);

            if (releaseHand && part.manipulators != null)
            {
                foreach (XdeManipulator manipulator in part.manipulators.ToArray())
                {
                    if (manipulator != null)
                        await manipulator.DetachAsync();
                }
            }

            keypointReached?.Invoke(keypoint);
            updateEvent?.Invoke(this);
        }

        /// <summary>
        /// Pairs the point with the keypoint before the part is placed there.
        /// </summary>
        protected virtual void UnasignedPartAndKeypoint(XdeAsbInterestPoint intPoint, XdeAsbKeypoint keypoint)
        {
            keypoint.assignedInterestPoint = intPoint;
            intPoint.part.assignedKeypoint = keypoint;
        }

        /// <summary>
        /// Part pose such that the point sits aligned on the keypoint.
        /// </summary>
        private static Displacement GetAdjustedPartPose(Transform point, Transform part, XdeAsbKeypoint keypoint)
        {
            return keypoint.GetAlignedPose(point) * Displacement.FromTransformWorld(point).inverse * Displacement.FromTransformWorld(part);
        }

        /// <summary>
        /// A new object placed where the part would be once aligned on the keypoint; the caller
        /// destroys it.
        /// </summary>
        public static async Task<Transform> GetAjustedKeyTransformAsync(XdeAsbPart part, XdeAsbKeypoint keypoint)
        {
            var target = new GameObject("Adjusted keypoint");
            Displacement pose = GetAdjustedPartPose(part.transform, part.transform, keypoint);
            target.transform.SetPositionAndRotation(pose.position, pose.rotation);
            return await Task.FromResult(target.transform);
        }

        /// <summary>
        /// Without tolerance: the part of the point goes to the nearest free keypoint.
        /// </summary>
        public virtual void SetToNearestKeypoint(XdeAsbInterestPoint intpoint)
        {
            XdeAsbKeypoint nearest = FindNearestFreeKeypoint(intpoint);
            if (nearest != null)
                PlaceAtKeypoint(intpoint, nearest);
        }

        private XdeAsbKeypoint FindNearestFreeKeypoint(XdeAsbInterestPoint intpoint)
        {
            XdeAsbKeypoint nearest = null;
            float distance = float.MaxValue;
            foreach (XdeAsbKeypoint keypoint in keypoints)
            {
                if (!IsFree(keypoint))
                    continue;
                float d = Vector3.Distance(intpoint.transform.position, keypoint.transform.position);
                if (d < distance)
                {
                    distance = d;
                    nearest = keypoint;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Places the missing parts on the nearest free keypoints, then completes.
        /// </summary>
        public override async Task SolveAsync()
        {
            if (interestPoints != null)
            {
                foreach (XdeAsbInterestPoint point in interestPoints.ToArray())
                {
                    if (PlacedCount >= RequiredPlacedCount)
                        break;
                    if (point == null || point.part == null || (point.part.isPlaced && keypoints.Contains(point.part.reachedKeypoint)))
                        continue;
                    XdeAsbKeypoint nearest = FindNearestFreeKeypoint(point);
                    if (nearest != null)
                        await PlaceAtKeypointAsync(point, nearest);
                }
            }
            Complete();
        }

        /// <summary>
        /// Parts go back to the state saved at activation and this step's keypoints are freed.
        /// </summary>
        public override async Task UndoAsync()
        {
            isCompleted = false;
            ReleaseKeypoints();
            foreach (XdeAsbPart part in Parts)
                await part.RestoreStateAsync(this);
            Uncomplete();
        }

        public override async Task ReinitialiseAsync()
        {
            ReleaseKeypoints();
            await base.ReinitialiseAsync();
        }

        private void ReleaseKeypoints()
        {
            foreach (XdeAsbKeypoint keypoint in keypoints)
            {
                if (keypoint == null)
                    continue;
                keypoint.isUsed = false;
                keypoint.assignedInterestPoint = null;
            }
            lastPlacedPart = null;
            lastUsedKeypoint = null;
        }

        /// <summary>
        /// Repeatable step: a placed part taken out of its keypoint's tolerances frees it.
        /// </summary>
        private void ReleaseLeftKeypoints()
        {
            foreach (XdeAsbInterestPoint point in interestPoints)
            {
                if (point == null || point.part == null || !point.part.isPlaced)
                    continue;
                XdeAsbKeypoint keypoint = point.part.reachedKeypoint;
                if (keypoint == null || !keypoints.Contains(keypoint) || keypoint.IsInTolerance(point.transform))
                    continue;
                keypoint.isUsed = false;
                keypoint.assignedInterestPoint = null;
                point.part.isPlaced = false;
                point.part.reachedKeypoint = null;
                point.part.assignedKeypoint = null;
                keypointReleased?.Invoke(keypoint);
                if (isCompleted)
                    Uncomplete();
            }
        }

        private void CheckGraspedParts()
        {
            foreach (XdeAsbPart part in Parts)
            {
                bool held = part.manipulators != null && part.manipulators.Count > 0;
                if (held && heldPartsSeen.Add(part))
                    partGrasped?.Invoke(part);
                else if (!held)
                    heldPartsSeen.Remove(part);
            }
        }

        /// <summary>
        /// Adds the interest points and keypoints found under the dynamic sources.
        /// </summary>
        private void UpdateDynamicInputs()
        {
            if (dynamicInterestPoints != null)
                AddDynamicInputs(interestPoints, dynamicInterestPoints, dynamicInterestPointsInputSource, dynamicInterestPointsInputSearchDirection, dynamicInterestPointsFilter);
            if (dynamicKeypoints != null)
                AddDynamicInputs(keypoints, dynamicKeypoints, dynamicKeypointsInputSource, dynamicKeypointsInputSearchDirection, dynamicKeypointsFilter);
        }

        private void AddDynamicInputs<T>(List<T> list, Transform source, DynamicInputSource inputSource, DynamicInputSearchDirection direction, string filter) where T : Component
        {
            if (direction == DynamicInputSearchDirection.IfNotExist && CountNonNull(list) > 0)
                return;

            var found = new List<T>();
            if (inputSource == DynamicInputSource.Children)
            {
                for (int i = 0; i < source.childCount; i++)
                {
                    T item = source.GetChild(i).GetComponent<T>();
                    if (item != null)
                        found.Add(item);
                }
            }
            else
            {
                foreach (T item in source.GetComponentsInChildren<T>())
                    if (item.transform != source)
                        found.Add(item);
            }
            if (direction != DynamicInputSearchDirection.IfNotExist && !string.IsNullOrEmpty(filter))
                found.RemoveAll(item => !item.name.Contains(filter));

            var ordered = new List<T>();
            switch (direction)
            {
                case DynamicInputSearchDirection.Backward:
                    for (int i = found.Count - 1; i >= 0; i--)
                        ordered.Add(found[i]);
                    break;
                case DynamicInputSearchDirection.ForwardAndBackward:
                    for (int i = 0, j = found.Count - 1; i <= j; i++, j--)
                    {
                        ordered.Add(found[i]);
                        if (j != i)
                            ordered.Add(found[j]);
                    }
                    break;
                default:
                    ordered = found;
                    break;
            }

            int limit = typeof(T) == typeof(XdeAsbKeypoint) || nbPartToPlace <= 0 ? int.MaxValue : nbPartToPlace;
            int taken = 0;
            foreach (T item in ordered)
            {
                if (taken >= limit)
                    break;
                if (!list.Contains(item))
                    list.Add(item);
                taken++;
            }
        }

        /// <summary>
        /// Warns about settings that cannot work; each warning is logged once.
        /// </summary>
        public void CheckSettings()
        {
            string warning = null;
            if ((heldParts || releaseHand) && FindAnyObjectByType<XdeAsbOperatorGraspManipulator>() == null)
                warning = name + ": \"Parts have to be held\" and \"Release parts from hands\" require an XdeAsbOperatorGraspManipulator component in the scene.";
            else if (interestPoints == null || CountNonNull(interestPoints) == 0)
                warning = name + ": no part to place.";
            else if (keypoints == null || CountNonNull(keypoints) == 0)
                warning = name + ": no keypoint to reach.";
            if (warning != null && warning != lastSettingsWarning)
                Debug.LogWarning(warning);
            lastSettingsWarning = warning;
        }

        /// <summary>
        /// Called on editor UI update
        /// </summary>
        public void DisplayPartsPreview()
        {
            if (Application.isPlaying)
                return;
            foreach (var keypoint in keypoints)
            {
                if (keypoint == null)
                    continue;
                if (keypoint.showPreview)
                    keypoint.DisplayPartPreview();
                else
                    keypoint.RemovePartPreview(true);
            }
        }

        /// <summary>
        /// Called on editor UI update
        /// </summary>
        public void RemovePartsPreview()
        {
            foreach (var keypoint in keypoints)
            {
                if (keypoint != null)
                    keypoint.RemovePartPreview(true);
            }
        }
    }
}
