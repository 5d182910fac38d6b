using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// A place an assembly part must reach: a pose with a distance tolerance and, around two axes
    /// chosen by the main axis, angle tolerances (optionally symmetric, so the opposite direction is
    /// also accepted). Once reached, the part is aligned on it as set by the alignment options and
    /// welded or unwelded.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Keypoint")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_keypoint16.png")]
    public class XdeAsbKeypoint : MonoBehaviour
    {
        public enum ValidationTarget { Position, Orientation, Joint, Collision, CollisionAny }

        /// <summary>
        /// The main axis and the second axis that goes with it: Forward with Up, Right with Forward,
        /// Up with Right.
        /// </summary>
        public enum MainAxis
        {
            Forward = 0,
            Right = 1,
            Up = 2,
        }

        /// <summary>
        /// Which axes of the part are turned onto the keypoint's: both, the main axis (1), the
        /// second axis (2), or none.
        /// </summary>
        public enum OrientationAlignment { All, OrientationAxis1, OrientationAxis2, None }

        /// <summary>
        /// Which coordinates, in the keypoint frame, of the part are set to the keypoint's.
        /// </summary>
        public enum PositionAlignment { XYZ, XY, XZ, YZ, X, Y, Z, None }

        public enum Welding { Weld, Unweld, None }

        public enum JointEvaluatedMetric { Position, Velocity, PositionAndVelocity }

        public enum ComparisonOperator { Equal, LessThan, GreaterThan }

        public ValidationTarget validationTarget = ValidationTarget.Position;
        public MainAxis mainAxis = MainAxis.Forward;
        [Tooltip("In meter")]
        public float distanceTolerance = 0.05f;
        [Tooltip("In degree")]
        public float angleToleranceAxis1 = 20f;
        [Tooltip("In degree")]
        public float angleToleranceAxis2 = 20f;
        public bool symmetryToleranceAxis1 = false;
        public bool symmetryToleranceAxis2 = false;

        public Welding welding = Welding.Weld;
        public bool setParentFromHierarchy = true;
        [Tooltip("Rigid body the part is welded on")]
        public XdeRigidBody parent;

        public PositionAlignment positionAlignment = PositionAlignment.XYZ;
        public OrientationAlignment orientationAlignment = OrientationAlignment.All;
        public OrientationAlignment symmetryAlignment = OrientationAlignment.None;

        public JointEvaluatedMetric jointEvaluatedMetric = JointEvaluatedMetric.Position;
        public ComparisonOperator comparisonOperator = ComparisonOperator.Equal;
        public double jointPositionTarget;
        public double jointPositionTolerance = 0.01;
        public double jointVelocityTarget;
        public double jointVelocityTolerance = 0.01;

        public List<XdeRigidBody> monitoredRigidBodies = new List<XdeRigidBody>();
        public bool collisionImpactHappened = false;
        public Vector3 collisionNormalForce = Vector3.up;
        public float collisionAngleToleranceNormalForce = 45f;
        public bool collisionSymmetryToleranceNormalForce = false;
        public float collisionNormalForceMagnitude = 0f;

        [HideInInspector] public bool showPreview = false;
        /// <summary>
        /// Ghost of the parts placed on this keypoint, shown in the editor.
        /// </summary>
        [HideInInspector] public GameObject preview;

        /// <summary>
        /// True while a part occupies the keypoint.
        /// </summary>
        [HideInInspector] public bool isUsed = false;
        [HideInInspector] public XdeAsbInterestPoint assignedInterestPoint;

        /// <summary>
        /// Set while the collision rules of the monitored bodies are being watched.
        /// </summary>
        protected bool collisionMonitoring = false;

        protected string PreviewName { get { return name + " (preview)"; } }

        public bool HasPreview { get { return preview != null; } }

        protected virtual void Awake()
        {
            if (setParentFromHierarchy)
                SetParentFromHierarchy();
        }

        /// <summary>
        /// The weld parent is the nearest rigid body on the keypoint or above it.
        /// </summary>
        public void SetParentFromHierarchy()
        {
            parent = GetComponentInParent<XdeRigidBody>(true);
        }

        /// <summary>
        /// World directions of the two axes of a transform, as chosen by the main axis.
        /// </summary>
        public void GetAxes(Transform t, out Vector3 axis1, out Vector3 axis2)
        {
            GetAxes(t.rotation, out axis1, out axis2);
        }

        private void GetAxes(Quaternion rotation, out Vector3 axis1, out Vector3 axis2)
        {
            switch (mainAxis)
            {
                case MainAxis.Right:
                    axis1 = rotation * Vector3.right;
                    axis2 = rotation * Vector3.forward;
                    break;
                case MainAxis.Up:
                    axis1 = rotation * Vector3.up;
                    axis2 = rotation * Vector3.right;
                    break;
                default:
                    axis1 = rotation * Vector3.forward;
                    axis2 = rotation * Vector3.up;
                    break;
            }
        }

        /// <summary>
        /// Rotation whose main and second axes point along the given directions.
        /// </summary>
        private Quaternion RotationFromAxes(Vector3 axis1, Vector3 axis2)
        {
            switch (mainAxis)
            {
                case MainAxis.Right:
                    return Quaternion.LookRotation(axis2, Vector3.Cross(axis2, axis1));
                case MainAxis.Up:
                    return Quaternion.LookRotation(Vector3.Cross(axis2, axis1), axis1);
                default:
                    return Quaternion.LookRotation(axis1, axis2);
            }
        }

        private static float AxisAngle(Vector3 a, Vector3 b, bool symmetric)
        {
            float angle = Vector3.Angle(a, b);
            if (symmetric && angle > 90f)
                angle = 180f - angle;
            return angle;
        }

        /// <summary>
        /// Angles between the point's axes and the keypoint's, symmetry taken into account.
        /// </summary>
        public void GetAngleDifferences(Transform point, out float angleAxis1, out float angleAxis2)
        {
            Vector3 p1, p2, k1, k2;
            GetAxes(point, out p1, out p2);
            GetAxes(transform, out k1, out k2);
            angleAxis1 = AxisAngle(p1, k1, symmetryToleranceAxis1);
            angleAxis2 = AxisAngle(p2, k2, symmetryToleranceAxis2);
        }

        /// <summary>
        /// True when the point is within the keypoint's tolerances: distance (position target) and
        /// both axis angles (position and orientation targets). Joint and collision targets need the
        /// simulation's joint values and contacts, which the keypoint does not receive, so they are
        /// never reached here.
        /// </summary>
        public virtual bool IsInTolerance(Transform point)
        {
            if (point == null)
                return false;
            switch (validationTarget)
            {
                case ValidationTarget.Position:
                    if (Vector3.Distance(point.position, transform.position) > distanceTolerance)
                        return false;
                    break;
                case ValidationTarget.Orientation:
                    break;
                default:
                    return false;
            }
            float angle1, angle2;
            GetAngleDifferences(point, out angle1, out angle2);
            return angle1 <= angleToleranceAxis1 && angle2 <= angleToleranceAxis2;
        }

        /// <summary>
        /// World pose the point takes once aligned on the keypoint.
        /// </summary>
        public Displacement GetAlignedPose(Transform point)
        {
            // Position: the chosen coordinates, in the keypoint frame, become the keypoint's (0).
            Vector3 local = transform.InverseTransformPoint(point.position);
            switch (positionAlignment)
            {
                case PositionAlignment.XYZ: local = Vector3.zero; break;
                case PositionAlignment.XY: local.x = 0f; local.y = 0f; break;
                case PositionAlignment.XZ: local.x = 0f; local.z = 0f; break;
                case PositionAlignment.YZ: local.y = 0f; local.z = 0f; break;
                case PositionAlignment.X: local.x = 0f; break;
                case PositionAlignment.Y: local.y = 0f; break;
                case PositionAlignment.Z: local.z = 0f; break;
            }
            Vector3 position = transform.TransformPoint(local);

            // Orientation: a symmetric axis keeps the sense the operator gave, unless the symmetry
            // alignment covers it.
            Vector3 p1, p2, k1, k2;
            GetAxes(point, out p1, out p2);
            GetAxes(transform, out k1, out k2);
            bool alignSense1 = symmetryAlignment == OrientationAlignment.All || symmetryAlignment == OrientationAlignment.OrientationAxis1;
            bool alignSense2 = symmetryAlignment == OrientationAlignment.All || symmetryAlignment == OrientationAlignment.OrientationAxis2;
            if (symmetryToleranceAxis1 && !alignSense1 && Vector3.Dot(p1, k1) < 0f)
                k1 = -k1;
            if (symmetryToleranceAxis2 && !alignSense2 && Vector3.Dot(p2, k2) < 0f)
                k2 = -k2;

            Quaternion rotation = point.rotation;
            switch (orientationAlignment)
            {
                case OrientationAlignment.All:
                    rotation = RotationFromAxes(k1, k2);
                    break;
                case OrientationAlignment.OrientationAxis1:
                    rotation = Quaternion.FromToRotation(p1, k1) * point.rotation;
                    break;
                case OrientationAlignment.OrientationAxis2:
                    rotation = Quaternion.FromToRotation(p2, k2) * point.rotation;
                    break;
            }
            return new Displacement(position, rotation);
        }

        /// <summary>
        /// Keeps the symmetry alignment within the aligned axes: an axis whose orientation is not
        /// aligned cannot have its sense aligned.
        /// </summary>
        public void ConvertAlignment()
        {
            if (orientationAlignment == OrientationAlignment.None)
                symmetryAlignment = OrientationAlignment.None;
            else if (orientationAlignment == OrientationAlignment.OrientationAxis1 && symmetryAlignment != OrientationAlignment.None)
                symmetryAlignment = symmetryToleranceAxis1 ? OrientationAlignment.OrientationAxis1 : OrientationAlignment.None;
            else if (orientationAlignment == OrientationAlignment.OrientationAxis2 && symmetryAlignment != OrientationAlignment.None)
                symmetryAlignment = symmetryToleranceAxis2 ? OrientationAlignment.OrientationAxis2 : OrientationAlignment.None;
        }

        /// <summary>
        /// Collision targets watch contacts of the monitored bodies: warns about bodies missing or
        /// without collision groups, which could never touch.
        /// </summary>
        public void CheckCollisionRules()
        {
            if (validationTarget != ValidationTarget.Collision && validationTarget != ValidationTarget.CollisionAny)
                return;
            if (monitoredRigidBodies == null || monitoredRigidBodies.Count == 0)
            {
                Debug.LogWarning(name + ": no monitored rigid body for the collision validation.");
                return;
            }
            foreach (XdeRigidBody body in monitoredRigidBodies)
            {
                if (body != null && (body.collisionGroups == null || body.collisionGroups.Count == 0))
                    Debug.LogWarning(name + ": " + body.name + " has no collision group, its collisions cannot be monitored.");
            }
        }

        public void SetCollisionGroupsMonitor()
        {
            collisionMonitoring = validationTarget == ValidationTarget.Collision || validationTarget == ValidationTarget.CollisionAny;
        }

        public void RemoveCollisionGroupsMonitor()
        {
            collisionMonitoring = false;
        }

        public void SetShowPreview(bool show)
        {
            if (show == showPreview)
                return;
            showPreview = show;
            if (show)
                DisplayPartPreview();
            else
                RemovePartPreview(true);
        }

        public void UpdatePartPreview()
        {
            RemovePartPreview(true);
            if (showPreview)
                DisplayPartPreview();
        }

        /// <summary>
        /// Shows, under the keypoint, a ghost of every part a placing step brings here, where the
        /// part would sit once its interest point is on the keypoint. Built once.
        /// </summary>
        public virtual void DisplayPartPreview()
        {
            if (preview != null)
                return;
            var ghostMaterial = Resources.Load<Material>("Ghost");
            preview = new GameObject(PreviewName);
            preview.transform.SetParent(transform);
            preview.transform.localPosition = Vector3.zero;
            preview.transform.localRotation = Quaternion.identity;
            preview.transform.localScale = Vector3.one;
            preview.hideFlags = HideFlags.DontSave;
            foreach (var placing in FindObjectsByType<XdeAsbPlacing>(FindObjectsSortMode.InstanceID))
            {
                if (placing.keypoints == null || !placing.keypoints.Contains(this))
                    continue;
                foreach (var point in placing.interestPoints)
                {
                    if (point == null)
                        continue;
                    if (point.part == null)
                        point.SetPart(point.transform);
                    if (point.part == null)
                        continue;
                    var clone = CopyMeshRecursive(point.part.transform, preview.transform, ghostMaterial);
                    var dispToSet = GetAlignedPose(point.transform) * Displacement.FromTransformWorld(point.transform).inverse * Displacement.FromTransformWorld(point.part.transform);
                    dispToSet.ToTransformWorld(clone.transform);
                    var scaleSelf = point.part.transform.lossyScale;
                    var scaleParent = preview.transform.lossyScale;
                    clone.transform.localScale = new Vector3(scaleSelf.x / scaleParent.x, scaleSelf.y / scaleParent.y, scaleSelf.z / scaleParent.z);
                }
            }
        }

        /// <summary>
        /// Removes the ghost; at once when asked or outside play mode, else at the end of the frame.
        /// </summary>
        public void RemovePartPreview(bool immediate)
        {
            if (preview == null)
                return;
            if (immediate || !Application.isPlaying)
                DestroyImmediate(preview);
            else
                Destroy(preview);
            preview = null;
        }

        /// <summary>
        /// Copies the meshes of an object and its children (same local poses) under a parent, with
        /// the given material when there is one.
        /// </summary>
        protected GameObject CopyMeshRecursive(Transform source, Transform parent, Material material)
        {
            var copy = new GameObject(source.name);
            copy.hideFlags = HideFlags.DontSave;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.localPosition;
            copy.transform.localRotation = source.localRotation;
            copy.transform.localScale = source.localScale;
            var filter = source.GetComponent<MeshFilter>();
            var renderer = source.GetComponent<MeshRenderer>();
            if (filter != null && renderer != null)
            {
                copy.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                var copyRenderer = copy.AddComponent<MeshRenderer>();
                copyRenderer.sharedMaterial = material != null ? material : renderer.sharedMaterial;
            }
            for (int i = 0; i < source.childCount; i++)
            {
                Transform child = source.GetChild(i);
                if (child.name != PreviewName)
                    CopyMeshRecursive(child, copy.transform, material);
            }
            return copy;
        }
    }
}
