/*
 * Turns the object into an assembly part and generates its keypoints, guiding joint and scenario
 * steps from two recorded poses. The assembled pose is stored relative to the support when one is
 * set, so it follows the support if the support moves; the storage pose is stored in world space.
 * Create requires the assembled pose to be saved. It first calls Destroy to remove everything an
 * earlier Create recorded in the created lists, then makes sure the rigid body and part exist,
 * fills default settings, and builds keypoints, joint and steps in that order. Awake can move the
 * part to either saved pose before play starts.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Makes an object an assembly part and builds what its assembly needs from two saved poses:
    /// the assembled position (kept relative to the support) and the storage position. It creates
    /// the keypoints (assembled, and for sliding fits the entry point slidingLength before it along
    /// the insertion axis), the joint that guides the part between them, and the scenario steps:
    /// placings for assembling, a removing step for disassembling.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Joint And Step Creator")]
    public class XdeAsbJointAndStepCreator : MonoBehaviour
    {
        /// <summary>
        /// Fixed creates no joint and no entry keypoint. The OnBall variants add a ball joint next
        /// to the prismatic or cylindrical joint.
        /// </summary>
        public enum JointType { Fixed, Prismatic, Cylindrical, Screw, PrismaticOnBall, CylindricalOnBall }
        /// <summary>
        /// The order in each name is the order in which steps are generated, and dependencies
        /// follow that order when createStepsDependencies is on.
        /// </summary>
        public enum StepType { Assembling, Disassembling, AssemblingAndDisassembling, DisassemblingAndAssembling }
        public enum SlidingAxis { X, MinusX, Y, MinusY, Z, MinusZ }
        /// <summary>
        /// None leaves the part wherever it is in the scene at Awake.
        /// </summary>
        public enum PositionAtStart { AssembledPosition, StoragePosition, None }

        public JointType jointType = JointType.Fixed;
        public StepType stepType = StepType.Assembling;
        [Tooltip("Local axis oriented toward the insertion direction")]
        public SlidingAxis slidingAxis = SlidingAxis.Z;
        public PositionAtStart positionAtStart = PositionAtStart.None;

        [Tooltip("Body that receives the assembly part (Optional)")]
        public XdeRigidBody support;
        /// <summary>
        /// This distance is the gap between the entry and assembled keypoints, the travel of the
        /// joint, and a lower bound for the removing step's threshold.
        /// </summary>
        [Tooltip("In meter")]
        public float slidingLength = 0.05f;
        /// <summary>
        /// For Screw joints, the lead turns the sliding length into an angle range.
        /// </summary>
        [Tooltip("In meter per round")]
        public float threadLead = 0.001f;
        [Tooltip("Cone limit in degree")]
        public float ballJointLimit = 5f;
        [Tooltip("In meter")]
        public float ballJointCenterOffset = 0f;

        public XdeAsbInterestPoint interestPoint;
        public bool createAssemblySteps = true;
        public bool createStepsDependencies = true;
        /// <summary>
        /// When set, each created keypoint gets a small cube child that makes it visible.
        /// </summary>
        public bool createCubeOnKeyPoints = false;
        public XdeAsbScenario scenario;

        /// <summary>
        /// Each flag tells whether its pose has been saved. The Delete methods clear only the flag
        /// and leave the stored values in place.
        /// </summary>
        [SerializeField, HideInInspector] private bool assembledPositionSaved;
        /// <summary>
        /// Stored in the support's frame when a support was set at save time, otherwise in world
        /// space.
        /// </summary>
        [SerializeField, HideInInspector] private Vector3 assembledPosition;
        [SerializeField, HideInInspector] private Quaternion assembledRotation = Quaternion.identity;
        [SerializeField, HideInInspector] private bool storagePositionSaved;
        [SerializeField, HideInInspector] private Vector3 storagePosition;
        [SerializeField, HideInInspector] private Quaternion storageRotation = Quaternion.identity;

        /// <summary>
        /// What Create made, removed by Destroy or by the next Create.
        /// </summary>
        [SerializeField, HideInInspector] private List<XdeAsbKeypoint> keypoints = new List<XdeAsbKeypoint>();
        /// <summary>
        /// createdObjects holds keypoint and step GameObjects. createdComponents holds joints added
        /// to this object itself, which Destroy removes as components rather than as objects.
        /// </summary>
        [SerializeField, HideInInspector] private List<GameObject> createdObjects = new List<GameObject>();
        [SerializeField, HideInInspector] private List<Component> createdComponents = new List<Component>();

        public bool IsAssembledPositionSaved { get { return assembledPositionSaved; } }
        public bool IsStoragePositionSaved { get { return storagePositionSaved; } }

        /// <summary>
        /// In Awake, so that the part's own Start records the pose it starts from.
        /// </summary>
        private void Awake()
        {
            // Only a saved pose is applied; an unsaved one leaves the part where it is. The
            // assembled case passes true so that the joints made by Create start welded.
            if (positionAtStart == PositionAtStart.AssembledPosition && assembledPositionSaved)
                PlacePartAtAssembledPosition(true);
            else if (positionAtStart == PositionAtStart.StoragePosition && storagePositionSaved)
                PlacePartAtStoragePosition();
        }

        /// <summary>
        /// Fills what is not set from the surroundings: the support is the rigid body above the part,
        /// the interest point the part itself, the scenario the one of the scene.
        /// </summary>
        public void SelectDefaultSettings()
        {
            // The search begins at the parent, so the part's own rigid body is never chosen. The
            // true argument lets it find inactive bodies as well.
            if (support == null && transform.parent != null)
                support = transform.parent.GetComponentInParent<XdeRigidBody>(true);
            if (interestPoint == null)
                interestPoint = GetComponent<XdeAsbInterestPoint>();
            if (scenario == null)
                scenario = FindAnyObjectByType<XdeAsbScenario>();
        }

        public bool IsPartCreated()
        {
            return GetComponent<XdeRigidBody>() != null && GetComponent<XdeAsbPart>() != null;
        }

        /// <summary>
        /// Makes the object a rigid body and an assembly part.
        /// </summary>
        public void CreateRigidBody()
        {
            if (GetComponent<XdeRigidBody>() == null)
                gameObject.AddComponent<XdeRigidBody>();
            if (GetComponent<XdeAsbPart>() == null)
                gameObject.AddComponent<XdeAsbPart>();
            if (interestPoint == null)
                interestPoint = GetComponent<XdeAsbPart>();
        }

        public void SaveAssembledPosition()
        {
            Transform reference = support != null ? support.transform : null;
            // Example: with the support at (1,0,0) and unrotated, and the part at (1,0,0.2), the
            // saved position is (0,0,0.2).
            assembledPosition = reference != null ? reference.InverseTransformPoint(transform.position) : transform.position;
            // Stores the rotation relative to the support, so the support's later turns carry over
            // to the part's assembled orientation.
            assembledRotation = reference != null ? Quaternion.Inverse(reference.rotation) * transform.rotation : transform.rotation;
            assembledPositionSaved = true;
        }

        public void DeleteAssembledPosition()
        {
            assembledPositionSaved = false;
        }

        public void SaveStoragePosition()
        {
            // The storage pose is stored in world space and ignores the support.
            storagePosition = transform.position;
            storageRotation = transform.rotation;
            storagePositionSaved = true;
        }

        public void DeleteStoragePosition()
        {
            storagePositionSaved = false;
        }

        private void GetAssembledPose(out Vector3 position, out Quaternion rotation)
        {
            Transform reference = support != null ? support.transform : null;
            // Reverses SaveAssembledPosition, so a support that moved since the save carries the
            // pose along. If a support is set or cleared after saving, the same stored numbers are
            // read in the other frame.
            position = reference != null ? reference.TransformPoint(assembledPosition) : assembledPosition;
            rotation = reference != null ? reference.rotation * assembledRotation : assembledRotation;
        }

        /// <summary>
        /// Moves the part to its assembled position; at start the joints made by Create are welded
        /// there, since the part starts assembled.
        /// </summary>
        public void PlacePartAtAssembledPosition(bool atStart)
        {
            if (!assembledPositionSaved)
                return;
            Vector3 position;
            Quaternion rotation;
            GetAssembledPose(out position, out rotation);
            transform.SetPositionAndRotation(position, rotation);
            if (atStart)
            {
                // Only prismatic and helical joints get the weld flag here; any other component
                // recorded by Create is left unchanged.
                foreach (Component c in createdComponents)
                {
                    if (c is XdePrismaticJoint prismatic)
                        prismatic.weldedAtStart = true;
                    else if (c is XdeHelicalJoint helical)
                        helical.weldedAtStart = true;
                }
            }
        }

        public void PlacePartAtStoragePosition()
        {
            if (storagePositionSaved)
                transform.SetPositionAndRotation(storagePosition, storageRotation);
        }

        public int GetKeypointCount()
        {
            // Removes keypoints that were deleted by hand, so the count and the numbers passed to
            // PlacePartAtKeypoint skip them.
            keypoints.RemoveAll(k => k == null);
            return keypoints.Count;
        }

        /// <summary>
        /// Moves the part so that its interest point sits on the keypoint of that number, from 1.
        /// </summary>
        public void PlacePartAtKeypoint(int number)
        {
            if (number < 1 || number > GetKeypointCount())
                return;
            Transform keypoint = keypoints[number - 1].transform;
            Transform point = interestPoint != null ? interestPoint.transform : transform;
            // Computes the rotation that turns the interest point onto the keypoint and applies it
            // to the whole part, so the part ends at keypoint times inverse(point) times its
            // current rotation.
            Quaternion rotation = keypoint.rotation * Quaternion.Inverse(point.rotation) * transform.rotation;
            Vector3 offset = transform.position - point.position;
            // Rotates the part's offset from its interest point by the same change, so the
            // interest point lands exactly on the keypoint. When the interest point is the part
            // itself, the offset is zero and the part goes straight onto the keypoint.
            Vector3 position = keypoint.position + keypoint.rotation * Quaternion.Inverse(point.rotation) * offset;
            transform.SetPositionAndRotation(position, rotation);
        }

        public bool AreJointsAndStepsCreated()
        {
            // Drops entries that were deleted by hand. Only keypoint and step objects count;
            // joints alone do not make this true.
            createdObjects.RemoveAll(o => o == null);
            return createdObjects.Count > 0;
        }

        private Vector3 LocalSlidingAxis()
        {
            switch (slidingAxis)
            {
                case SlidingAxis.X: return Vector3.right;
                case SlidingAxis.MinusX: return Vector3.left;
                case SlidingAxis.Y: return Vector3.up;
                case SlidingAxis.MinusY: return Vector3.down;
                case SlidingAxis.MinusZ: return Vector3.back;
                // Z, the default, falls through to forward.
                default: return Vector3.forward;
            }
        }

        /// <summary>
        /// Builds the keypoints, joint and steps from the current settings, replacing what an
        /// earlier call made. The assembled position must be saved.
        /// </summary>
        public void Create()
        {
            if (!assembledPositionSaved)
            {
                Debug.LogWarning(name + ": save the assembled position before creating joints and steps.");
                return;
            }
            // Destroying first makes repeated calls replace the earlier keypoints, joint and steps
            // instead of adding more.
            Destroy();
            CreateRigidBody();
            SelectDefaultSettings();

            XdeAsbPart part = GetComponent<XdeAsbPart>();
            // Without a support, keypoints go under the part's parent. When the part has no
            // parent, they go to the scene root.
            Transform keypointParent = support != null ? support.transform : transform.parent;
            Vector3 position;
            Quaternion rotation;
            GetAssembledPose(out position, out rotation);

            // Keypoints are taken by the interest point, which keeps its offset from the part.
            Transform point = interestPoint != null ? interestPoint.transform : transform;
            // Moves the interest point's current offset from the part into the assembled pose.
            // Example: with all rotations identity, the part at (0,0,0), the point at (0,0,0.1)
            // and the assembled position (1,0,0), the point lands at (1,0,0.1).
            Vector3 pointPosition = position + rotation * (Quaternion.Inverse(transform.rotation) * (point.position - transform.position));
            Quaternion pointRotation = rotation * (Quaternion.Inverse(transform.rotation) * point.rotation);
            // The insertion direction in world space at the assembled pose.
            Vector3 insertion = rotation * LocalSlidingAxis();

            XdeAsbKeypoint entry = null;
            if (jointType != JointType.Fixed)
                entry = CreateKeypoint("Entry " + name, keypointParent, pointPosition - insertion * slidingLength, pointRotation);
            XdeAsbKeypoint assembled = CreateKeypoint("Assembled " + name, keypointParent, pointPosition, pointRotation);

            // The joint's configuration is the assembled keypoint, and the joint limits below are
            // measured from it.
            CreateJoint(assembled.transform);

            if (createAssemblySteps)
                CreateSteps(part, entry, assembled);
        }

        private XdeAsbKeypoint CreateKeypoint(string keypointName, Transform parent, Vector3 position, Quaternion rotation)
        {
            var go = new GameObject(keypointName);
            // The parent is set first and the world pose afterwards, so the keypoint ends at the
            // given world pose whatever its parent's transform.
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(position, rotation);
            var keypoint = go.AddComponent<XdeAsbKeypoint>();
            if (createCubeOnKeyPoints)
            {
                var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                cube.name = "Mark";
                cube.transform.SetParent(go.transform, false);
                // The marker cube is 1 cm wide.
                cube.transform.localScale = Vector3.one * 0.01f;
            }
            keypoints.Add(keypoint);
            createdObjects.Add(go);
            return keypoint;
        }

        /// <summary>
        /// The joint between support and part, its axis along the insertion axis in the assembled
        /// keypoint's frame, limited to the sliding length before the assembled position.
        /// </summary>
        private void CreateJoint(Transform configuration)
        {
            XdeRigidBody body = GetComponent<XdeRigidBody>();
            Vector3 axis = LocalSlidingAxis();
            XdeJoint joint = null;
            switch (jointType)
            {
                case JointType.Prismatic:
                case JointType.PrismaticOnBall:
                    var prismatic = gameObject.AddComponent<XdePrismaticJoint>();
                    prismatic.configurationTransform = configuration;
                    prismatic.axis = axis;
                    // The travel runs from -slidingLength to 0, matching the span between the
                    // entry and assembled keypoints.
                    prismatic.useMin = prismatic.useMax = true;
                    prismatic.minValue = -slidingLength;
                    prismatic.maxValue = 0f;
                    joint = prismatic;
                    break;
                case JointType.Cylindrical:
                case JointType.CylindricalOnBall:
                    var cylindrical = gameObject.AddComponent<XdeCylindricalJoint>();
                    cylindrical.configurationTransform = configuration;
                    cylindrical.axis = axis;
                    cylindrical.minValuePrismatic = -slidingLength;
                    cylindrical.maxValuePrismatic = 0.0;
                    joint = cylindrical;
                    break;
                case JointType.Screw:
                    var helical = gameObject.AddComponent<XdeHelicalJoint>();
                    helical.configurationTransform = configuration;
                    helical.axis = axis;
                    helical.lead = threadLead;
                    // Angle range covering the threading length.
                    helical.useMin = helical.useMax = true;
                    // The range in degrees is slidingLength divided by threadLead turns, times
                    // 360. Example: 0.05 m at 0.001 m per round gives 50 turns, so -18000 degrees.
                    // A zero or negative lead falls back to half a turn.
                    helical.minValue = threadLead > 0f ? -slidingLength / threadLead * 360f : -180f;
                    helical.maxValue = 0f;
                    joint = helical;
                    break;
            }
            // Fixed makes no joint, so nothing is linked or recorded.
            if (joint == null)
                return;
            // support may be null here when none was found.
            joint.parentBody = support;
            joint.childBody = body;
            createdComponents.Add(joint);

            // On a ball: the part may tilt by the cone limit around a center offset along the axis.
            if (jointType == JointType.PrismaticOnBall || jointType == JointType.CylindricalOnBall)
            {
                // The ball joint shares the configuration and the two bodies with the main joint.
                // Its center is moved along the sliding axis by ballJointCenterOffset.
                var ball = gameObject.AddComponent<XdeBallJoint>();
                ball.configurationTransform = configuration;
                ball.center = axis * ballJointCenterOffset;
                ball.parentBody = support;
                ball.childBody = body;
                createdComponents.Add(ball);
            }
        }

        private void CreateSteps(XdeAsbPart part, XdeAsbKeypoint entry, XdeAsbKeypoint assembled)
        {
            Transform stepParent = scenario != null ? scenario.transform : null;
            var created = new List<XdeAsbStep>();
            // Example: AssemblingAndDisassembling sets all three flags and gives Insert, Assemble,
            // Remove. DisassemblingAndAssembling gives Remove, Insert, Assemble. Disassembling
            // alone gives only Remove.
            bool assemblingFirst = stepType != StepType.Disassembling && stepType != StepType.DisassemblingAndAssembling;
            bool assembling = stepType != StepType.Disassembling;
            bool disassembling = stepType != StepType.Assembling;

            if (!assemblingFirst && disassembling)
                created.Add(CreateRemovingStep(part, stepParent));
            if (assembling)
            {
                // An entry keypoint exists only for non-Fixed joints, so a fixed part gets a
                // single placing step.
                if (entry != null)
                    created.Add(CreatePlacingStep("Insert " + name, entry, stepParent));
                created.Add(CreatePlacingStep("Assemble " + name, assembled, stepParent));
            }
            if (assemblingFirst && disassembling)
                created.Add(CreateRemovingStep(part, stepParent));

            if (createStepsDependencies)
            {
                // Each step depends on the one before it. The Contains check avoids adding a
                // dependency twice.
                for (int i = 1; i < created.Count; i++)
                {
                    if (!created[i].dependencies.Contains(created[i - 1]))
                        created[i].dependencies.Add(created[i - 1]);
                }
            }
        }

        private XdeAsbPlacing CreatePlacingStep(string stepName, XdeAsbKeypoint keypoint, Transform parent)
        {
            var go = new GameObject(stepName);
            go.transform.SetParent(parent, false);
            var placing = go.AddComponent<XdeAsbPlacing>();
            // By this point SelectDefaultSettings or CreateRigidBody has usually filled
            // interestPoint; the part is used if it is still null.
            placing.interestPoints.Add(interestPoint != null ? interestPoint : GetComponent<XdeAsbPart>());
            placing.keypoints.Add(keypoint);
            createdObjects.Add(go);
            return placing;
        }

        private XdeAsbRemovingStep CreateRemovingStep(XdeAsbPart part, Transform parent)
        {
            var go = new GameObject("Remove " + name);
            go.transform.SetParent(parent, false);
            var removing = go.AddComponent<XdeAsbRemovingStep>();
            removing.part = part;
            removing.removedFrom = support != null ? support.transform : null;
            // The threshold is never below slidingLength; a larger default already on the step is
            // kept.
            removing.removalDistanceThreshold = Mathf.Max(slidingLength, removing.removalDistanceThreshold);
            createdObjects.Add(go);
            return removing;
        }

        /// <summary>
        /// Removes the keypoints, joints and steps made by Create.
        /// </summary>
        public void Destroy()
        {
            // DestroyImmediate removes the items at once, so a Create that follows starts without
            // them instead of waiting for the end of the frame.
            foreach (Component c in createdComponents)
            {
                if (c != null)
                    DestroyImmediate(c);
            }
            foreach (GameObject go in createdObjects)
            {
                if (go != null)
                    DestroyImmediate(go);
            }
            createdComponents.Clear();
            createdObjects.Clear();
            // Every keypoint's GameObject is also in createdObjects, so clearing this list only
            // drops the references.
            keypoints.Clear();
        }
    }
}
