/*
 * Turns scene GameObjects into simulated bodies and back, and manages the collision and contact
 * assets those bodies use. Physicalize fires its pre event, reuses or adds a rigid body, fills in
 * a missing collision group and contact material, adds the requested joint and an assembly part,
 * and adds mesh colliders. With the mesh-based preference on, it also derives centre of gravity
 * and inertia from the meshes, then fires its post event. When the object already had a joint,
 * that joint is removed first, and the static "previous" fields carry its settings over to the new
 * joint. Dephysicalize and RemoveDependency strip the added components. The collision regions find
 * assets by name, or load and create them by path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Interact;
using Interact.Geometry;
using Interact.Simulation;
using UnityEditor;
using UnityEngine;
using UnityEngine.Splines;
using xde.unity;
using xde.unity.utils;
using InteractEditor.Utility;
using RalmeTor.Assembly;
using RalmeTor.Assembly.Authoring;
using RalmeTor.Core;
using RalmeTor.Core.Authoring;
using RalmeTor.Core.Analytic;
using RalmeTor.Core.Authoring.Collision;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Monitoring;
using RalmeTor.Robots;
using RalmeTor.Core.Authoring.Monitoring;
using UnityEngine.Assertions;
using RalmeTor.Core.Authoring.Analytic;
using InteractEditor.Simulation.Authoring;
using UDebug = UnityEngine.Debug;

namespace InteractEditor.Simulation
{
    public static partial class PhysicsEditorUtility
    {
        #region Path
        /// <summary>
        /// Folder holding the built-in default group and material assets, read by
        /// GetCollisionResource.
        /// </summary>
        private const string COLLISION_RESOURCES_PATH = "Assets/INTERACT/00_CORE/Content/Collisions";
        /// <summary>
        /// Default folder where CreateCollisionGroup, CreateCollisionRule, CreateContactMaterial
        /// and CreateContactRule write new assets when no path is given.
        /// </summary>
        private const string COLLISION_PATH = "Assets/INTERACT_DATA/Collisions";
        
        #endregion
        #region Settings
        /// <summary>
        /// Maps each joint kind to the component type AddJoint adds. The generic Physicalize
        /// overloads use it in reverse to find the kind for a type, so a joint type missing here
        /// cannot be physicalized through them.
        /// </summary>
        private static readonly IReadOnlyDictionary<JointTypes, Type> JOINT_TYPES = new Dictionary<JointTypes, Type>
        {
            { JointTypes.FREE, typeof(XdeFreeJoint) },
            { JointTypes.WELDABLE, typeof(XdeWeldableJoint) },
            { JointTypes.MAPPED, typeof(XdeMappedJoint) },
            { JointTypes.FIXED, typeof(XdeFixedJoint) },
            { JointTypes.HINGE, typeof(XdeHingeJoint) },
            { JointTypes.PRISMATIC, typeof(XdePrismaticJoint) },
            { JointTypes.BALL, typeof(XdeBallJoint) },
            { JointTypes.HELICAL, typeof(XdeHelicalJoint) },
            { JointTypes.CYLINDRICAL, typeof(XdeCylindricalJoint) },
            { JointTypes.PLANAR, typeof(XdePlanarJoint) },
            { JointTypes.POINTONLINE, typeof(XdePointOnLineJoint) },
        };

        /// <summary>
        /// Settings kept from the joint removed during re-physicalization and applied to the new
        /// joint by TransferJointData. They are static, so they hold whatever the most recent call
        /// left.
        /// </summary>
        private static List<XdeMappedJoint> s_previousMappedJoint = new List<XdeMappedJoint>();
        private static XdeRigidBody s_previousJointParentRb;
        private static List<XdeJoint> s_previousChildJoints = new List<XdeJoint>();
        private static Transform s_previousJointConfigurationTransform;
        private static Vector3 s_previousJointCenter = Vector3.zero;
        private static Vector3 s_previousJointAxis = Vector3.right;
        private static bool s_isPreviousHingeMinLimitActive;
        private static bool s_isPreviousPrismaticMinLimitActive;
        private static bool s_isPreviousHelicalMinLimitActive;
        private static bool s_isPreviousHingeMaxLimitActive;
        private static bool s_isPreviousPrismaticMaxLimitActive;
        private static bool s_isPreviousHelicalMaxLimitActive;
        private static bool s_isPreviousDampingActive;
        private static bool s_isPreviousFrictionActive;
        private static float s_previousHingeMinValue;
        private static float s_previousPrismaticMinValue;
        private static float s_previousHelicalMinValue;
        private static float s_previousHingeMaxValue;
        private static float s_previousPrismaticMaxValue;
        private static float s_previousHelicalMaxValue;
        private static float s_previousDampingValue;
        private static float s_previousTranslationDampingValue;
        private static float s_previousRotationDampingValue;
        private static Vector2 s_previousLinearDampingValue;
        private static float s_previousAngularDampingValue;
        private static float s_previousFrictionValue;
        private static double s_previousTransDampingValue;
        private static double s_previousRotDampingValue;
        private static double s_previousTransStiffnessValue;
        private static double s_previousRotStiffnessValue;
        /// <summary>
        /// True while Physicalize is replacing an existing joint; it selects between resetting the
        /// saved limits and transferring them.
        /// </summary>
        private static bool s_isRephysicalizing = false;

        public static event Action<GameObject> PreObjectPhysicalization;
        public static event Action<GameObject> PostObjectPhysicalization;

        public static event Action<GameObject> PreObjectDephysicalization;
        public static event Action<GameObject> PostObjectDephysicalization;

        private const string DEFAULT_COLLISION_GROUP_NAME = "Default.asset";
        private const string DEFAULT_CONTACT_MATERIAL_NAME = "Default Material.asset";
        private static XdeCollisionGroup s_defaultCollisionGroup;
        private static XdeContactMaterial s_defaultContactMaterial;

        /// <summary>
        /// Loaded lazily from the resources folder. If the asset is missing, the load returns null,
        /// so the load is retried on every access.
        /// </summary>
        public static XdeCollisionGroup DefaultCollisionGroup
        {
            get
            {
                if(s_defaultCollisionGroup == null)
                {
                    s_defaultCollisionGroup = GetCollisionResource<XdeCollisionGroup>(DEFAULT_COLLISION_GROUP_NAME);
                }
                return s_defaultCollisionGroup;
            }
        }
        public static XdeContactMaterial DefaultContactMaterial
        {
            get
            {
                if (s_defaultContactMaterial == null)
                {
                   s_defaultContactMaterial = GetCollisionResource<XdeContactMaterial>(DEFAULT_CONTACT_MATERIAL_NAME);
                }
                return s_defaultContactMaterial;
            }
        }

        /// <summary>
        /// Looks up the group by name, so index 2 searches for an asset named "Player 2".
        /// </summary>
        public static XdeCollisionGroup GetPlayerCollisionGroup(int p_playerIndex)
        {
            return GetCollisionGroup($"Player {p_playerIndex}");
        }

        /// <summary>
        /// Reuses an existing "Player N" group found by name; otherwise creates it in the default
        /// collision folder, and optionally adds it to the rule.
        /// </summary>
        public static XdeCollisionGroup CreatePlayerCollisionGroup(int p_playerIndex, XdeCollisionRule p_addToRule = null)
        {
            return CreateCollisionGroup($"Player {p_playerIndex}", p_addToRule);
        }
        #endregion

        #region Physicalization
        /// <summary>
        /// Adds or reuses the simulation components on one object and returns its joint. All Undo
        /// operations inside are grouped under one name, so a single undo reverts the whole call.
        /// </summary>
        public static XdeJoint Physicalize(
            GameObject p_gameObject, JointTypes p_jointType, XdeCollisionGroup p_collisionGroup = null,
            XdeContactMaterial p_contactMaterial = null, int p_lod = 0)
        {
            PreObjectPhysicalization?.Invoke(p_gameObject);

            if (p_collisionGroup == null)
            {
                p_collisionGroup = DefaultCollisionGroup;
            }
            if (p_contactMaterial == null)
            {
                p_contactMaterial = DefaultContactMaterial;
            }

            Undo.SetCurrentGroupName("Physicalize " + p_gameObject.name);

            // Captured before the old joint is removed, because removal would make a later check
            // report a first-time physicalization.
            var wasRephysicalized = p_gameObject.TryGetComponent(out XdeJoint _);
            s_isRephysicalizing = wasRephysicalized;
            if (wasRephysicalized)
            {
                RemoveExistingJoint(p_gameObject);
                // Set again after removal so the transfer branch below is taken whatever the
                // removal did to the flag.
                s_isRephysicalizing = true;
            }
            XdeRigidBody rigidBody = AddRigidBody(p_gameObject);
            // Existing groups on a reused rigid body are kept; the given or default group is
            // applied only when the body has none.
            if (rigidBody.collisionGroups == null || rigidBody.collisionGroups.Count == 0)
            {
                SetupCollisionGroup(rigidBody, p_collisionGroup);
            }

            if (rigidBody.contactMaterial == null)
            {
                SetupContactMaterial(rigidBody, p_contactMaterial);
            }

            XdeJoint joint = AddJoint(p_gameObject, p_jointType);
            // Fixed joints get a part that cannot be grabbed. Other joints only ensure the part
            // exists and keep its current Grabbable value.
            if (joint is XdeFixedJoint)
            {
                if (!p_gameObject.TryGetComponent(out XdeAsbPart xdeAsbPart))
                {
                    xdeAsbPart = Undo.AddComponent<XdeAsbPart>(p_gameObject);
                }
                xdeAsbPart.Grabbable = false;
            }
            else
            {
                if (!p_gameObject.TryGetComponent(out XdeAsbPart _))
                {
                    Undo.AddComponent<XdeAsbPart>(p_gameObject);
                }
            }

            // A first-time physicalization resets the saved limits to their defaults, so
            // TransferJointData is never fed values left over from an unrelated object.
            if (!s_isRephysicalizing)
            {
                ResetMinandMaxValues();
            }
            else if (s_isRephysicalizing)
            {
                // Copies the removed joint's saved settings onto the new joint, then rebinds
                // effort, PD and friction components to the new joint.
                TransferJointData(joint);
                UpdateDependency(p_gameObject);
            }
            // Uses wasRephysicalized so a re-physicalized object only keeps or repairs colliders
            // it already had and gains no new ones.
            AddMeshColliders(p_gameObject, p_lod, wasRephysicalized);

            if (Preferences.MeshBasedInertiaComputation)
            {
                // Unity's Vector3 equality tolerates tiny float errors, so a scale of (1, 1,
                // 1.0000001) still passes while (2, 1, 1) is rejected.
                bool isLossyScaleCorrect = rigidBody.transform.lossyScale == Vector3.one;
                if (!isLossyScaleCorrect)
                {
                    UDebug.LogWarning("Rigid body not compatible with Mesh-based physics computation. Transform lossy scale must be equal to (1, 1, 1).", rigidBody);
                }
                else
                {
                    SolidProperties solidProperties = Interact.Geometry.SolidPropertiesTools.ComputeObjectPhysics(rigidBody);
                    // Skips degenerate results: a zero or negative mesh volume, or a NaN centre of
                    // mass, leaves the rigid body's existing mass properties untouched.
                    if (solidProperties.meshVolume > 0 && !double.IsNaN(solidProperties.centerOfMass.x))
                    {
                        {
                            rigidBody.overwriteCOG = true;
                            rigidBody.centerOfGravity = solidProperties.localCenterOfMass;
                        }
                        {
                            rigidBody.customMomentsOfInertia = true;
                            rigidBody.defineFullInertiaMatrix = true;
                            // The tensor is symmetric, so only the upper triangle is copied from
                            // its columns: m12 comes from column 1 row 0, m23 from column 2 row 1,
                            // and so on.
                            rigidBody.inertiaMatrix = new Matrix3s
                            {
                                m11 = solidProperties.inertiaTensor.c0.x,
                                m12 = solidProperties.inertiaTensor.c1.x,
                                m13 = solidProperties.inertiaTensor.c2.x,
                                m22 = solidProperties.inertiaTensor.c1.y,
                                m23 = solidProperties.inertiaTensor.c2.y,
                                m33 = solidProperties.inertiaTensor.c2.z
                            };
                        }
                    }
                }
            }

            PostObjectPhysicalization?.Invoke(p_gameObject);

            // Marks the scene or prefab stage dirty so the added components are saved.
            PrefabStageEditorUtility.MarkCurrentSceneDirty();
            return joint;
        }

        /// <summary>
        /// Resolves the defaults once for the whole batch. It then physicalizes deepest objects
        /// first and returns the joints in that sorted order, not in input order.
        /// </summary>
        public static IEnumerable<XdeJoint> Physicalize(
            IEnumerable<GameObject> p_gameObjects, JointTypes p_jointTypes, XdeCollisionGroup p_collisionGroup = null,
            XdeContactMaterial p_contactMaterial = null, int p_lod = 0)
        {
            if (p_collisionGroup == null)
            {
                p_collisionGroup = DefaultCollisionGroup;
            }
            if (p_contactMaterial == null)
            {
                p_contactMaterial = DefaultContactMaterial;
            }
            List<XdeJoint> joints = new List<XdeJoint>();
            List<GameObject> sortedGameObjects = SortGameObjectsByHierarchyDepth(p_gameObjects);
            foreach (GameObject gameObject in sortedGameObjects)
            {
                joints.Add(Physicalize(gameObject, p_jointTypes, p_collisionGroup, p_contactMaterial, p_lod));
            }
            return joints;
        }

        /// <summary>
        /// Deepest first: for root (depth 0), child (1) and grandchild (2), the order is
        /// grandchild, child, root. OrderByDescending is stable, so equal depths keep their input
        /// order.
        /// </summary>
        private static List<GameObject> SortGameObjectsByHierarchyDepth(IEnumerable<GameObject> p_gameObjects)
        {
            return p_gameObjects.OrderByDescending(p_go => GetHierarchyDepth(p_go.transform)).ToList();
        }

        /// <summary>
        /// Counts the ancestors up to the scene root; a root object has depth 0.
        /// </summary>
        private static int GetHierarchyDepth(Transform p_transform)
        {
            int depth = 0;
            Transform current = p_transform;
            while (current.parent != null)
            {
                depth++;
                current = current.parent;
            }
            return depth;
        }

        public static TXdeJointType Physicalize<TXdeJointType>(
            GameObject p_gameObject, XdeCollisionGroup p_collisionGroup = null,
            XdeContactMaterial p_contactMaterial = null, int p_lod = 0) where TXdeJointType : XdeJoint
        {
            // A type that is not a value of JOINT_TYPES (a base class, for instance) is refused
            // with an error and null is returned.
            if (JOINT_TYPES.Values.All(p_type => p_type != typeof(TXdeJointType)))
            {
                UDebug.LogError($"Cannot physicalize {p_gameObject.name} with joint type {typeof(TXdeJointType).Name}: type not supported.");
                return default;
            }
            JointTypes jointType = JOINT_TYPES.FirstOrDefault(p_type => p_type.Value == typeof(TXdeJointType)).Key;
            // The cast holds because AddJoint adds exactly the type mapped to this kind.
            return (TXdeJointType) Physicalize(p_gameObject, jointType, p_collisionGroup, p_contactMaterial, p_lod);
        }

        /// <summary>
        /// Same as the non-generic batch overload: defaults are resolved once, objects run deepest
        /// first, and unsupported types give null entries.
        /// </summary>
        public static IEnumerable<TXdeJointType> Physicalize<TXdeJointType>(
            IEnumerable<GameObject> p_gameObjects, XdeCollisionGroup p_collisionGroup = null,
            XdeContactMaterial p_contactMaterial = null, int p_lod = 0) where TXdeJointType : XdeJoint
        {
            if (p_collisionGroup == null)
            {
                p_collisionGroup = DefaultCollisionGroup;
            }
            if (p_contactMaterial == null)
            {
                p_contactMaterial = DefaultContactMaterial;
            }
            List<TXdeJointType> joints = new List<TXdeJointType>();
            List<GameObject> sortedGameObjects = SortGameObjectsByHierarchyDepth(p_gameObjects);
            foreach (GameObject gameObject in sortedGameObjects)
            {
                joints.Add(Physicalize<TXdeJointType>(gameObject,p_collisionGroup, p_contactMaterial, p_lod));
            }
            return joints;
        }

        /// <summary>
        /// Removes every listed component from the object and its active descendants, one type at a
        /// time in array order. All removals share one Undo group name.
        /// </summary>
        public static void Dephysicalize(GameObject p_gameObject)
        {
            PreObjectDephysicalization?.Invoke(p_gameObject);

            Type[] types =
            {
                typeof(XdeUnitJointMonitor),
                typeof(XdeUnitJointAdditionalParameters),
                typeof(XdeUnitJointPositionMonitor),
                typeof(XdeMappedJointMonitor),
                typeof(XdeCartesianPDcouplingMonitor),
                typeof(XdeInternalPDCouplingMonitor),
                typeof(XdeSphereCollider),
                typeof(XdeFreeJoint),
                typeof(XdeWeldableJoint),
                typeof(XdeMappedJoint),
                typeof(XdeRigidBody),
                typeof(XdeFixedJoint),
                typeof(XdeHingeJoint),
                typeof(XdePrismaticJoint),
                typeof(XdeBallJoint),
                typeof(XdeHelicalJoint),
                typeof(XdePlanarJoint),
                typeof(XdeCylindricalJoint),
                typeof(XdePointOnLineJoint),
                typeof(XdeMeshCollider),
                typeof(XdeUnitJointPDController),
                typeof(XdeCartesianPDcoupling),
                typeof(XdeInternalPDcoupling),
                typeof(XdeAsbPart),
                typeof(XdeExtWrench),
                typeof(XdeJointDryFrictionControl),
                typeof(XdeJointEffort),
                typeof(XdeCircularBeamAttach),
                typeof(CableGenerator),
                typeof(XdeBeamMeshRenderer)
            };

            Undo.SetCurrentGroupName("Dephysicalize " + p_gameObject.name);

            foreach (var type in types)
            {
                foreach (var component in p_gameObject.GetComponentsInChildren(type))
                {
                    // A cable generator first has its original mesh display restored and its
                    // generated beam removed, then is destroyed like the others.
                    if (component.GetType() == typeof(CableGenerator))
                    {
                        DephysicalizeCable(component);
                    }
                    Undo.DestroyObjectImmediate(component);
                }
            }

            PostObjectDephysicalization?.Invoke(p_gameObject);
        }

        /// <summary>
        /// Re-enables the object's own renderer and mesh collider and removes its spline container,
        /// all only when a renderer is present. The generated circular beam's GameObject is
        /// destroyed when both a renderer (possibly the object's own, since GetComponentInChildren
        /// includes it) and a beam exist.
        /// </summary>
        private static void DephysicalizeCable(Component p_cableGenerator)
        {
            MeshRenderer currentRenderer = p_cableGenerator.gameObject.GetComponent<MeshRenderer>();
            if (currentRenderer != null)
            {
                Undo.RegisterCompleteObjectUndo(currentRenderer, "Undo Dephysicalize Cable");
                currentRenderer.enabled = true;
                
                MeshCollider meshCollider = p_cableGenerator.gameObject.GetComponent<MeshCollider>();
                if (meshCollider != null)
                {
                    meshCollider.enabled = true;
                }

                SplineContainer splineContainer = p_cableGenerator.gameObject.GetComponent<SplineContainer>();
                if (splineContainer != null)
                {
                    Undo.DestroyObjectImmediate(splineContainer);
                }
            }
            currentRenderer = p_cableGenerator.transform.GetComponentInChildren<MeshRenderer>();
            XdeCircularBeam circularBeam = p_cableGenerator.transform.GetComponentInChildren<XdeCircularBeam>();
            if (currentRenderer != null && circularBeam != null)
            {
                Undo.DestroyObjectImmediate(circularBeam.gameObject);
            }
        }

        /// <summary>
        /// Unlike Dephysicalize, this touches only the object itself, not its children. It removes
        /// joints and their monitors while leaving the rigid body, mesh colliders, assembly part
        /// and controllers in place.
        /// </summary>
        public static void RemoveDependency(GameObject p_gameObject)
        {
            Type[] types =
            {
                typeof(XdeUnitJointMonitor),
                typeof(XdeUnitJointAdditionalParameters),
                typeof(XdeUnitJointPositionMonitor),
                typeof(XdeMappedJointMonitor),
                typeof(XdeCartesianPDcouplingMonitor),
                typeof(XdeInternalPDCouplingMonitor),
                typeof(XdeSphereCollider),
                typeof(XdeFreeJoint),
                typeof(XdeWeldableJoint),
                typeof(XdeMappedJoint),
                typeof(XdeFixedJoint),
                typeof(XdeHingeJoint),
                typeof(XdePrismaticJoint),
                typeof(XdeBallJoint),
                typeof(XdeHelicalJoint),
                typeof(XdePlanarJoint),
                typeof(XdeCylindricalJoint),
                typeof(XdePointOnLineJoint),
            };

            Undo.SetCurrentGroupName("Dephysicalize " + p_gameObject.name);

            foreach (var type in types)
            {
                foreach (var component in p_gameObject.GetComponents(type))
                {
                    Undo.DestroyObjectImmediate(component);
                }
            }
        }

        /// <summary>
        /// Points each controller on the object at its current unit joint. If no unit joint is
        /// present, the target becomes null.
        /// </summary>
        public static void UpdateDependency(GameObject p_gameObject)
        {
            if (p_gameObject.TryGetComponent(out XdeJointEffort xdeJointEffect))
            {
                xdeJointEffect.targetJoint = p_gameObject.GetComponent<XdeUnitJoint>();
            }

            if (p_gameObject.TryGetComponent(out XdeUnitJointPDController xdePdController))
            {
                xdePdController.targetJoint = p_gameObject.GetComponent<XdeUnitJoint>();
            }

            if (p_gameObject.TryGetComponent(out XdeJointDryFrictionControl xdeDryFriction))
            {
                xdeDryFriction.targetJoint = p_gameObject.GetComponent<XdeUnitJoint>();
            }
        }

        /// <summary>
        /// An existing rigid body is returned unchanged. A new one starts with mass 1 and weight
        /// disabled on start.
        /// </summary>
        private static XdeRigidBody AddRigidBody(GameObject p_gameObject)
        {
            XdeRigidBody rigidbody = p_gameObject.GetComponent<XdeRigidBody>();

            if (!rigidbody)
            {
                rigidbody = Undo.AddComponent<XdeRigidBody>(p_gameObject);
                rigidbody.weightEnabledOnStart = false;
                rigidbody.mass = 1.0f;
            }

            return rigidbody;
        }

        /// <summary>
        /// Replaces any existing groups, so the body ends up in exactly one group.
        /// </summary>
        private static void SetupCollisionGroup(XdeRigidBody p_rigidBody, XdeCollisionGroup p_collisionGroup)
        {
            p_rigidBody.collisionGroups.Clear();
            p_rigidBody.collisionGroups.Add(p_collisionGroup);
        }

        private static void SetupContactMaterial(XdeRigidBody p_rigidBody, XdeContactMaterial p_contactMaterial)
        {
            p_rigidBody.contactMaterial = p_contactMaterial;
        }
        
        /// <summary>
        /// Collects mesh filters belonging to this body: its own, plus those of descendants reached
        /// through active children that have no rigid body of their own. A child with its own rigid
        /// body, or an inactive child, stops the descent along that branch.
        /// </summary>
        public static List<MeshFilter> GetMeshFiltersInRigidbody(GameObject p_gameObject)
        {
            List<MeshFilter> meshFilters = new List<MeshFilter>();

            MeshFilter meshfilter = p_gameObject.GetComponent<MeshFilter>();
            if (meshfilter != null)
            {
                meshFilters.Add(meshfilter);
            }

            foreach (Transform child in p_gameObject.transform)
            {
                if (child.gameObject.activeSelf && child.GetComponent<XdeRigidBody>() == null)
                {
                    meshFilters.AddRange(GetMeshFiltersInRigidbody(child.gameObject));
                }
            }

            return meshFilters;
        }
        
        /// <summary>
        /// Returns null for a kind not in JOINT_TYPES. An existing joint of the type is reused as
        /// is; default damping and axis guessing apply only to a newly added joint.
        /// </summary>
        private static XdeJoint AddJoint(GameObject p_gameObject, JointTypes p_jointType)
        {
            if (!JOINT_TYPES.TryGetValue(p_jointType, out var type))
            {
                return null;
            }
            XdeJoint joint = (XdeJoint) p_gameObject.GetComponent(type);
            if (!joint)
            {
                joint = (XdeJoint) Undo.AddComponent(p_gameObject, type);

                // The hinge case sits here, so a new hinge gets damping 1 and an axis guess only
                // when the preference is on. With it off, the else branch below has no hinge case
                // and the hinge gets no damping defaults.
                if (p_jointType == JointTypes.HINGE && Preferences.GuessHingeBestAxis)
                {
                    if (joint is XdeHingeJoint hj)
                    {
                        hj.useDamping = true;
                        hj.damping = 1f;
                    }

                    // The axis guess needs the physics manager instance; without one the hinge
                    // keeps its default axis and centre.
                    if (InteractPhysicsManager.TryGetInstance(out var interact))
                    {
                        ShapeDetectionManager shapeDetection = interact.ShapeDetectionManager;

                        var axisList = new List<MainAxisResolver.Axis>();
                        foreach (var l_meshFilter in GetMeshFiltersInRigidbody(p_gameObject))
                        {
                            Mesh mesh = l_meshFilter.sharedMesh;
                            shapeDetection.ComputeForMesh(mesh, 5, 0.01f);
                            var faces = shapeDetection.GetFaces(mesh).SelectMany(p_face => p_face.m_shapes).Where(p_shape => p_shape.m_type == Shape.Type.Cylinder).ToList();
                            // Cylinder centres and axes come back in mesh space and are converted
                            // to world space, so axes from meshes on different children can be
                            // compared together.
                            var axes = faces.ConvertAll(p_shape => new MainAxisResolver.Axis
                            {
                                Center = l_meshFilter.transform.TransformPoint(p_shape.m_center),
                                Direction = l_meshFilter.transform.TransformDirection(p_shape.m_axis),
                                Radius = p_shape.m_radius
                            });
                            axisList.AddRange(axes);
                        }
                        var result = MainAxisResolver.ResolveBruteForce(axisList);
                        if (result != null && result.BestAxis != null)
                        {
                            var hinge = (XdeHingeJoint)joint;
                            // The chosen world axis is stored in the joint's configuration frame
                            // when one is set, otherwise in the joint's own transform.
                            var transform = hinge.configurationTransform ?? hinge.transform;
                            hinge.center = transform.InverseTransformPoint(result.BestAxis.Center);
                            hinge.axis = transform.InverseTransformDirection(result.BestAxis.Direction);
                        }
                    }
                }
                else
                {
                    // Free, fixed and mapped joints fall through every case and keep their
                    // component defaults.
                    if (joint is XdePrismaticJoint pj)
                    {
                        pj.useDamping = true;
                        pj.damping = 1f;
                    }
                    else if (joint is XdeBallJoint b)
                    {
                        b.useDamping = true;
                        b.rotationDamping = 0.05f;
                    }
                    else if (joint is XdeWeldableJoint w)
                    {
                        w.useDamping = true;
                        w.translationDamping = 1.0;
                        w.rotationDamping = 0.05f;
                    }
                    else if (joint is XdeHelicalJoint h)
                    {
                        h.useDamping = true;
                        h.damping = 0.05f;
                    }
                    else if (joint is XdeCylindricalJoint c)
                    {
                        c.useDamping = true;
                        c.rotationDamping = 0.05f;
                        c.translationDamping = 1;
                    }
                    else if (joint is XdePlanarJoint pl)
                    {
                        pl.useDamping = true;
                        pl.angularDamping = 0.05f;
                        pl.linearDamping = new Vector2(1, 1);
                    }
                    else if (joint is XdePointOnLineJoint po)
                    {
                        po.useDamping = true;
                        po.translationDamping = 1f;
                    }
                }
            }
            // The joint always drives the rigid body on its own object.
            joint.childBody = p_gameObject.GetComponent<XdeRigidBody>();
            
            return joint;
        }

        /// <summary>
        /// Defaults used by first-time physicalization: all limits off, hinge and helical at -180
        /// to 180, prismatic at -1 to 1. Damping and friction fields are not reset.
        /// </summary>
        private static void ResetMinandMaxValues()
        {
            s_isPreviousHingeMinLimitActive = false;
            s_isPreviousPrismaticMinLimitActive = false;
            s_isPreviousHelicalMinLimitActive = false;
            s_isPreviousHingeMaxLimitActive = false;
            s_isPreviousPrismaticMaxLimitActive = false;
            s_isPreviousHelicalMaxLimitActive = false;
            s_previousHingeMinValue = -180.0f;
            s_previousHingeMaxValue = 180.0f;
            s_previousPrismaticMinValue = -1.0f;
            s_previousPrismaticMaxValue = 1.0f;
            s_previousHelicalMinValue = -180.0f;
            s_previousHelicalMaxValue = 180.0f;
        }

        /// <summary>
        /// With a LOD group and p_lod other than -1, colliders go only on the first renderer of
        /// that LOD level. Otherwise every active mesh filter below the object gets one, including
        /// those under child rigid bodies. Point clouds outside the LOD path get none.
        /// </summary>
        private static void AddMeshColliders(GameObject p_gameObject, int p_lod, bool p_isRephysicalizing)
        {
            LODGroup lodGroup = p_gameObject.GetComponent<LODGroup>();
            if (p_lod != -1 && lodGroup)
            {
                // A level past the end adds nothing: with 3 levels, p_lod 3 returns here.
                if (lodGroup.lodCount <= p_lod)
                {
                    return;
                }
                LOD[] lods = lodGroup.GetLODs();
                GameObject lod0Object = lods[p_lod].renderers?.First()?.gameObject;
                if (lods[p_lod].renderers?.Length > 1)
                {
                    UDebug.LogWarning("GameObject physicalization only supports one renderer per LOD", lod0Object);
                }
                if (lod0Object != null)
                {
                    MeshFilter meshFilter = lod0Object.GetComponent<MeshFilter>();
                    // When re-physicalizing, a LOD object that had no simulation collider is left
                    // without one.
                    if (p_isRephysicalizing && !lod0Object.GetComponent<XdeMeshCollider>())
                    {
                        return;
                    }

                    // Point clouds get no Unity MeshCollider but still receive a simulation
                    // collider below, even without a mesh filter.
                    if (lod0Object.GetComponent<MeshCollider>() == null && !IsPointCloud(p_gameObject))
                    {
                        Undo.AddComponent<MeshCollider>(lod0Object);
                    }
                    
                    if (meshFilter || IsPointCloud(p_gameObject))
                    {
                        var component = lod0Object.GetComponent<XdeMeshCollider>();
                        if (!component)
                        {
                            Undo.AddComponent<XdeMeshCollider>(lod0Object);
                        }
                        else if (meshFilter && component.mesh == null && meshFilter.sharedMesh != null)
                        {
                            Undo.RecordObject(component, "Reassign mesh to XdeMeshCollider");
                            component.mesh = meshFilter.sharedMesh;
                        }
                    }
                }
            }
            else if (!IsPointCloud(p_gameObject))
            {
                foreach (var l_meshFilter in p_gameObject.GetComponentsInChildren<MeshFilter>())
                {
                    var component = l_meshFilter.GetComponent<XdeMeshCollider>();
                    // Re-physicalization only repairs existing colliders; filters that had none
                    // are skipped.
                    if (!component && p_isRephysicalizing)
                        continue;
                        
                    if (!component)
                    {
                        Undo.AddComponent<XdeMeshCollider>(l_meshFilter.gameObject);
                    }
                    else if (component.mesh == null && l_meshFilter.sharedMesh != null)
                    {
                        Undo.RecordObject(component, "Reassign mesh to XdeMeshCollider");
                        component.mesh = l_meshFilter.sharedMesh;
                    }
                        
                    if (!l_meshFilter.gameObject.GetComponent<MeshCollider>())
                    {
                        Undo.AddComponent<MeshCollider>(l_meshFilter.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Treats the object as a point cloud when either octree component is present on the object
        /// itself.
        /// </summary>
        private static bool IsPointCloud(GameObject p_gameObject)
        {
           return p_gameObject.GetComponent<OctopclTree>() || p_gameObject.GetComponent<OctopclTreeServer>();
        }
        #endregion
        #region Collision
        /// <summary>
        /// These lookups match by asset file name anywhere in the project, not by folder; see
        /// SearchForAsset.
        /// </summary>
        public static XdeCollisionGroup GetCollisionGroup(string p_name)
        {
            return SearchForAsset<XdeCollisionGroup>(p_name);
        }

        public static XdeCollisionRule GetCollisionRule(string p_name)
        {
            return SearchForAsset<XdeCollisionRule>(p_name);
        }

        public static XdeContactMaterial GetContactMaterial(string p_name)
        {
            return SearchForAsset<XdeContactMaterial>(p_name);
        }

        public static XdeContactRule GetContactRule(string p_name)
        {
            return SearchForAsset<XdeContactRule>(p_name);
        }

        /// <summary>
        /// An existing group with this name anywhere in the project is reused, and only when none
        /// is found is one created under p_path. The rule check uses Unity's object truthiness, so
        /// a null or destroyed rule is skipped.
        /// </summary>
        public static XdeCollisionGroup CreateCollisionGroup(string p_collisionName, string p_path, XdeCollisionRule p_addToRule = null)
        {
            var group = GetCollisionGroup(p_collisionName);
            if (group == null)
            {
                group = GetOrCreateObjectAtPath<XdeCollisionGroup>(Path.Combine(p_path, p_collisionName + ".asset"));
            }
            if (p_addToRule)
            {
                AddCollisionGroupToRule(p_addToRule, group);
            }
            
            return group;
        }
        
        public static XdeCollisionGroup CreateCollisionGroup(string p_collisionName, XdeCollisionRule p_addToRule = null)
        {
            return CreateCollisionGroup(p_collisionName, COLLISION_PATH, p_addToRule);
        }

        /// <summary>
        /// A null or empty path falls back to the default folder; an asset already at the exact
        /// path is returned instead of a new one.
        /// </summary>
        public static XdeCollisionRule CreateCollisionRule(string p_ruleName, string p_path = null)
        {
            if (string.IsNullOrEmpty(p_path))
            {
                p_path = COLLISION_PATH;
            }
            return GetOrCreateObjectAtPath<XdeCollisionRule>(Path.Combine(p_path, p_ruleName + ".asset"));
        }

        /// <summary>
        /// Same lookup-then-create flow as CreateCollisionGroup: a project-wide name match wins
        /// over p_path.
        /// </summary>
        public static XdeContactMaterial CreateContactMaterial(string p_materialName, string p_path, XdeContactRule p_addToRule = null)
        {
            var group = GetContactMaterial(p_materialName);
            if (group == null)
            {
                group = GetOrCreateObjectAtPath<XdeContactMaterial>(Path.Combine(p_path, p_materialName + ".asset"));
            }
            if (p_addToRule)
            {
                AddContactMaterialToRule(p_addToRule, group);
            }
            
            return group;
        }
        
        public static XdeContactMaterial CreateContactMaterial(string p_materialName, XdeContactRule p_addToRule = null)
        {
            return CreateContactMaterial(p_materialName, COLLISION_PATH, p_addToRule);
        }

        public static XdeContactRule CreateContactRule(string p_ruleName, string p_path = null)
        {
            if (string.IsNullOrEmpty(p_path))
            {
                p_path = COLLISION_PATH;
            }
            return GetOrCreateObjectAtPath<XdeContactRule>(Path.Combine(p_path, p_ruleName + ".asset"));
        }
        #endregion
        #region Collision Setup
        /// <summary>
        /// Does nothing if the group is already listed. Otherwise it adds the group, runs the
        /// rule's CleanUp and ResetMatrix, and saves the rule asset to disk at once.
        /// </summary>
        public static void AddCollisionGroupToRule(XdeCollisionRule p_rule, XdeCollisionGroup p_group)
        {
            if (p_rule.groups.Contains(p_group))
                return;

            p_rule.groups.Add(p_group);
            p_rule.CleanUp(false);
            p_rule.ResetMatrix();

            EditorUtility.SetDirty(p_rule);
            AssetDatabase.SaveAssetIfDirty(p_rule);
        }

        /// <summary>
        /// Mirror of AddCollisionGroupToRule: no-op when absent; otherwise removes, rebuilds, and
        /// saves immediately.
        /// </summary>
        public static void RemoveCollisionGroupFromRule(XdeCollisionRule p_rule, XdeCollisionGroup p_group)
        {
            if (!p_rule.groups.Contains(p_group))
                return;
            
            p_rule.groups.Remove(p_group);
            p_rule.CleanUp(false);
            p_rule.ResetMatrix();
            
            EditorUtility.SetDirty(p_rule);
            AssetDatabase.SaveAssetIfDirty(p_rule);
        }

        /// <summary>
        /// Same pattern for contact rules: duplicates are ignored, and each change is followed by
        /// CleanUp, ResetMatrix and an immediate save.
        /// </summary>
        public static void AddContactMaterialToRule(XdeContactRule p_rule, XdeContactMaterial p_material)
        {
            if (p_rule.materials.Contains(p_material))
                return;

            p_rule.materials.Add(p_material);
            p_rule.CleanUp(false);
            p_rule.ResetMatrix();

            EditorUtility.SetDirty(p_rule);
            AssetDatabase.SaveAssetIfDirty(p_rule);
        }
        
        public static void RemoveContactMaterialFromRule(XdeContactRule p_rule, XdeContactMaterial p_material)
        {
            if (!p_rule.materials.Contains(p_material))
                return;
            
            p_rule.materials.Remove(p_material);
            p_rule.CleanUp(false);
            p_rule.ResetMatrix();
            
            EditorUtility.SetDirty(p_rule);
            AssetDatabase.SaveAssetIfDirty(p_rule);
        }

        /// <summary>
        /// Replaces the groups on the object's rigid body, or with p_applyToChildren on every
        /// active rigid body in the object and its descendants, leaving each in exactly this one
        /// group.
        /// </summary>
        public static void SetCollisionGroup(GameObject p_gameObject, XdeCollisionGroup p_group, bool p_applyToChildren = false)
        {
            List<XdeRigidBody> rigidbodies;
            if (!p_applyToChildren)
            {
                rigidbodies = new List<XdeRigidBody>();
                rigidbodies.Add(p_gameObject.GetComponent<XdeRigidBody>());
            }
            else
            {
                rigidbodies = p_gameObject.GetComponentsInChildren<XdeRigidBody>().ToList();
            }
            
            foreach (var rigidbody in rigidbodies)
            {
                XdeBody body = rigidbody;
                body.collisionGroups.Clear();
                body.collisionGroups.Add(p_group);
            }
        }
        #endregion
        #region Utility
        /// <summary>
        /// Loads the asset at the exact path, or creates the folder and then the asset;
        /// AssetDatabase.CreateAsset needs the folder to exist.
        /// </summary>
        private static T GetOrCreateObjectAtPath<T>(string p_path) where T : ScriptableObject
        {
            T rule = AssetDatabase.LoadAssetAtPath<T>(p_path);
            if (rule == null)
            {
                PersistentDataUtility.CreateDirectoryOfPath(p_path);
                rule = ScriptableObject.CreateInstance<T>();
                AssetDatabase.CreateAsset(rule, p_path);
            }
            
            return rule;
        }

        /// <summary>
        /// The name must include its extension, as the DEFAULT_ names above do.
        /// </summary>
        private static T GetCollisionResource<T>(string p_name) where T : ScriptableObject
        {
            return AssetDatabase.LoadAssetAtPath<T>($"{COLLISION_RESOURCES_PATH}/{p_name}");
        }

        /// <summary>
        /// FindAssets matches any asset of type T whose name contains the search terms, so "Player
        /// 1" also finds "Player 10". Keeping only paths ending in the name plus ".asset" drops
        /// "Player 10.asset" but keeps, for example, "Other Player 1.asset". The first such path is
        /// loaded, and null is returned when none matches.
        /// </summary>
        private static T SearchForAsset<T>(string p_name) where T : ScriptableObject
        {
            T asset = null;
            string path = AssetDatabase.FindAssets($"t:{typeof(T).Name} {p_name}")
                .Select(AssetDatabase.GUIDToAssetPath)
                .FirstOrDefault(p_path => p_path.EndsWith(p_name + ".asset"));
            if (path != null)
            {
                asset = AssetDatabase.LoadAssetAtPath<T>(path);
            }
            return asset;
        }
        #endregion
    }
}
