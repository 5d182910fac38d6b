/*
 * Holds the joint and link records read from a robot description file, plus static helpers that
 * read and write joint and rigid-body settings on scene transforms. Each joint helper branches on
 * the joint type found for the target, then gets the matching component and reads or writes one
 * field; unhandled types fall through to a default return or leave the target unchanged. Mapped
 * joints take their limits and limit flags from their controlling joint, recursively. Axis and
 * center getters turn stored local values into world space through the joint's configuration
 * referential, or through its parent body when no referential is set. RigidBodyManager routes each
 * setter through IsPartValid, so a transform without a rigid body is skipped silently.
 */
using System.Collections.Generic;
using Interact;
using UnityEngine;
using xde.unity.math;
using xde.unity.utils;
using RalmeTor.Core;

namespace InteractEditor.IO
{
    /// <summary>
    /// Joint description read from a robot description file, kept as scene transforms rather than
    /// names so it can be resolved against built bodies.
    /// </summary>
    internal class UrdfJoint
    {
        /// <summary>
        /// Parent and child are scene transforms; ParentOrigin reads only m_parent.
        /// </summary>
        public Transform m_parent;
        public Transform m_child;

        /// <summary>
        /// Selects which joint component and fields the rest of the record applies to.
        /// </summary>
        public JointTypes m_type;

        public Vector3 m_originPos;
        public Vector3 m_originRot;

        public Vector3 m_axis;

        /// <summary>
        /// Each limit has its own flag next to its value, so a present zero limit and a missing one
        /// can be told apart.
        /// </summary>
        public bool m_hasLower;
        public float m_lower;

        public bool m_hasUpper;
        public float m_upper;

        public float m_friction;
        public float m_damping;

        /// <summary>
        /// The mimicked joint is held as a transform; multiplier and offset are the two terms
        /// applied to it.
        /// </summary>
        public Transform m_mimicJoint;
        public float m_mimicMultiplier;
        public float m_mimicOffset;

        public float m_speed;
        public float m_effort;

        /// <summary>
        /// World pose of the parent's joint center with identity rotation; with no parent the joint
        /// is rooted at the world origin.
        /// </summary>
        public Displacement ParentOrigin
        {
            // Position comes from GetPartAxisCenter on the parent, so a parent that is not a hinge
            // or mapped joint yields its own world position. Any rotation of that center is
            // dropped in favour of identity.
            get
            {
                // Unity's overloaded == makes a destroyed parent take this branch as well.
                if (m_parent == null)
                    return new Displacement(Vector3.zero, Quaternion.identity);

                return new Displacement(UrdfUtils.GetPartAxisCenter(m_parent).position, Quaternion.identity);
            }
        }
    }

    /// <summary>
    /// Link description read from a robot description file; each "Provided" flag tells whether the
    /// matching value came from the file or is still the constructor default.
    /// </summary>
    internal class UrdfLink
    {
        /// <summary>
        /// One entry per visual of a link in m_visuals; each keeps a back-reference to its owning
        /// link.
        /// </summary>
        public class Visual
        {
            public UrdfLink parentLink;

            public bool isVisualPrimitive;
            /// <summary>
            /// Starts as NULL and is replaced once the geometry element is parsed.
            /// </summary>
            public UrdfContext.UrdfGeometry visualUrdfGeometry;

            public UrdfContext.UrdfTransform visualTransform;

            public Material linkMat;
            /// <summary>
            /// Stays null until a mesh path is read; ext is set alongside it.
            /// </summary>
            public string visualPath;
            public string ext;

            public Visual(UrdfLink p_parentLink)
            {
                parentLink = p_parentLink;

                isVisualPrimitive = false;
                visualUrdfGeometry = UrdfContext.UrdfGeometry.NULL;

                visualTransform = new UrdfContext.UrdfTransform();

                // Each visual gets its own material instance, so changing one link's material
                // never affects another.
                linkMat = new Material(Shader.Find("LS/Standard Triplanar with Cut"));
                visualPath = null;
                ext = string.Empty;
            }
        }

        public string m_linkName;
        public string m_robotName;

        public Transform m_transform;

        public bool m_isVirtual;

        public bool m_massProvided;
        public double m_mass;

        public bool m_comProvided;
        public Vector3 m_com;

        public bool m_inertiaProvided;
        public double[] m_inertia;

        public List<Visual> m_visuals;

        /// <summary>
        /// Inertia stays null until provided, so readers must check m_inertiaProvided before
        /// indexing it.
        /// </summary>
        public UrdfLink()
        {
            m_transform = null;

            m_isVirtual = false;

            m_massProvided = false;
            m_mass = 0.0;

            m_comProvided = false;
            m_com = Vector3.zero;

            m_inertiaProvided = false;
            m_inertia = null;

            m_visuals = new List<Visual>();
        }
    }

    internal partial class UrdfUtils
    {
        /// <summary>
        /// Returns false both for a null transform and for one without a T component, so callers
        /// need only one check.
        /// </summary>
        public static bool IsPartValid<T>(Transform p_target, out T p_result) where T : Component
        {
            // The explicit == null test uses Unity's overloaded operator, so a destroyed transform
            // also gives a null result rather than a call on a dead object.
            p_result = p_target == null ? null : p_target.GetComponent<T>();
            // T is constrained to Component, so this comparison also uses Unity's null semantics.
            return p_result != null;
        }

        // JOINT
        public static float GetPartAxisMinValue(Transform p_target)
        {
            // Hinge and prismatic joints return their stored minimum. A mapped joint computes
            // offset + scale * limit. Example: offset 0.1, scale -2, controlling range -1 to 1;
            // scale is negative, so the controlling max 1 is used, giving 0.1 - 2 = -1.9. A scale
            // of zero takes the max branch, but the product is zero and the result is the offset.
            // Any other type returns 0.
            switch (GetJointTypeFromTarget(p_target))
            {
                case JointTypes.HINGE:
                    return p_target.GetComponent<XdeHingeJoint>().minValue;
                case JointTypes.PRISMATIC:
                    return p_target.GetComponent<XdePrismaticJoint>().minValue;
                case JointTypes.MAPPED:
                    XdeMappedJoint joint = p_target.GetComponent<XdeMappedJoint>();
                    Transform child = joint.controllingJoint.transform;
                    // Recurses through chained mappings; a mapped joint without a controlling
                    // joint fails here.
                    return joint.offset + joint.scale * (joint.scale > 0.0f ? GetPartAxisMinValue(child) : GetPartAxisMaxValue(child));
            }

            return 0.0f;
        }

        /// <summary>
        /// Hinge and prismatic read their own flag; a mapped joint asks its controlling joint;
        /// other types report false.
        /// </summary>
        public static bool GetPartAxisMinUse(Transform p_target)
        {
            switch (GetJointTypeFromTarget(p_target))
            {
                case JointTypes.HINGE:
                    return p_target.GetComponent<XdeHingeJoint>().useMin;
                case JointTypes.PRISMATIC:
                    return p_target.GetComponent<XdePrismaticJoint>().useMin;
                case JointTypes.MAPPED:
                    // Whether a mapped limit is active follows the controlling joint; with a
                    // negative scale this still reads the controlling min flag, not the max one.
                    return GetPartAxisMinUse(p_target.GetComponent<XdeMappedJoint>().controllingJoint.transform);
            }

            return false;
        }

        /// <summary>
        /// Example: offset 0.5, scale 2, controlling max 1 gives 2.5. With scale -2 and controlling
        /// min -1, the result is 0.5 + 2 = 2.5, so min stays below max for either sign.
        /// </summary>
        public static float GetPartAxisMaxValue(Transform p_target)
        {
            switch (GetJointTypeFromTarget(p_target))
            {
                case JointTypes.HINGE:
                    return p_target.GetComponent<XdeHingeJoint>().maxValue;
                case JointTypes.PRISMATIC:
                    return p_target.GetComponent<XdePrismaticJoint>().maxValue;
                case JointTypes.MAPPED:
                    XdeMappedJoint joint = p_target.GetComponent<XdeMappedJoint>();
                    Transform child = joint.controllingJoint.transform;
                    // Mirror of the min case: a negative scale maps the controlling min to this
                    // max.
                    return joint.offset + joint.scale * (joint.scale > 0.0f ? GetPartAxisMaxValue(child) : GetPartAxisMinValue(child));
            }

            return 0.0f;
        }

        /// <summary>
        /// Same pattern as GetPartAxisMinUse for the upper flag.
        /// </summary>
        public static bool GetPartAxisMaxUse(Transform p_target)
        {
            switch (GetJointTypeFromTarget(p_target))
            {
                case JointTypes.HINGE:
                    return p_target.GetComponent<XdeHingeJoint>().useMax;
                case JointTypes.PRISMATIC:
                    return p_target.GetComponent<XdePrismaticJoint>().useMax;
                case JointTypes.MAPPED:
                    return GetPartAxisMaxUse(p_target.GetComponent<XdeMappedJoint>().controllingJoint.transform);
            }

            return false;
        }

        /// <summary>
        /// Returns the configuration transform of hinge, prismatic or mapped joints, else null. A
        /// null here sends GetPartAxisCenter and GetPartAxis to their parent-body fallback.
        /// </summary>
        public static Transform GetPartAxisReferential(Transform p_target)
        {
            switch(GetJointTypeFromTarget(p_target))
            {
                case JointTypes.HINGE:
                    return p_target.GetComponent<XdeHingeJoint>().configurationTransform;
                case JointTypes.PRISMATIC:
                    return p_target.GetComponent<XdePrismaticJoint>().configurationTransform;
                case JointTypes.MAPPED:
                    return p_target.GetComponent<XdeMappedJoint>().configurationTransform;
            }

            return null;
        }

        private static bool IsPartParentModifiable(Transform p_target)
        {
            JointTypes? jointType = GetJointTypeFromTarget(p_target);
            if (jointType.HasValue)
            {
                // Relies on the enum order, so every joint type declared up to PRISMATIC
                // counts as having a modifiable parent; reordering JointTypes changes this.
                if (jointType.Value <= JointTypes.PRISMATIC || jointType.Value == JointTypes.MAPPED || jointType.Value == JointTypes.CYLINDRICAL)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the joint type is not one with a modifiable parent, or when no parent
        /// body is assigned.
        /// </summary>
        public static Transform GetPartParent(Transform p_target)
        {
            if (!IsPartParentModifiable(p_target))
                return null;

            // Relies on every type accepted by IsPartParentModifiable carrying an XdeJoint
            // component.
            XdeRigidBody parentBody = p_target.GetComponent<XdeJoint>().parentBody;
            // Unity's bool conversion treats a destroyed body as absent.
            if (parentBody)
                return parentBody.transform;

            return null;
        }

        /// <summary>
        /// Only hinge and mapped joints store a center; every other type uses the target's own
        /// world pose.
        /// </summary>
        public static Displacement GetPartAxisCenter(Transform p_target)
        {
            // Both a missing type and any type other than hinge or mapped return the target's own
            // world pose here.
            JointTypes? jointType = GetJointTypeFromTarget(p_target);
            if (jointType != JointTypes.HINGE && jointType != JointTypes.MAPPED)
                return Displacement.FromTransformWorld(p_target);

            // The stored center comes from whichever of the two components matches the type.
            Vector3 center = jointType == JointTypes.HINGE ? p_target.GetComponent<XdeHingeJoint>().center : p_target.GetComponent<XdeMappedJoint>().center;

            Transform referential = GetPartAxisReferential(p_target);

            if (referential != null)
            {
                // The stored center is in unscaled local units, so it is scaled per axis by the
                // referential's world scale before offsetting.
                Vector3 refScale = referential.lossyScale;
                // Example: referential lossyScale (2, 1, 1) and stored center (0.5, 0, 0) give (1,
                // 0, 0) before it is composed with the referential's world pose.
                center = new Vector3(refScale.x * center.x, refScale.y * center.y, refScale.z * center.z);
                return Displacement.FromTransformWorld(referential) * new Displacement(center);
            }
            else
            {
                // No referential: the parent body, if any, is used as the frame instead.
                Transform parent = GetPartParent(p_target);
                if (parent != null)
                {
                    // Vector3.Scale is the same per-axis product as the explicit form in the
                    // referential branch.
                    center = Vector3.Scale(parent.transform.lossyScale, center);
                    return Displacement.FromTransformWorld(parent) * new Displacement(center);
                }
                else
                {
                    // With neither a referential nor a parent, the stored center is taken as a
                    // world position.
                    return new Displacement(center);
                }
            }
        }

        /// <summary>
        /// Converts a world axis into the frame the joint stores it in. That is the parent's frame
        /// when there is no referential; with a referential the axis is stored as given.
        /// </summary>
        public static void SetCurrentTargetAxis(Transform p_currentTarget, Vector3 p_axis)
        {
            // Only hinge, prismatic and mapped joints store an axis; every other type leaves the
            // target untouched.
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                case JointTypes.PRISMATIC:
                case JointTypes.MAPPED:

                    Vector3 axis = p_axis;
                    // When a referential exists, p_axis is written unchanged, and GetPartAxis
                    // rotates it by that referential on read.
                    if (GetPartAxisReferential(p_currentTarget) == null)
                    {
                        // A null parent falls to the else branch, which applies only the target's
                        // world rotation.
                        Transform parent = GetPartParent(p_currentTarget);
                        // Applies the target's rotation first and then undoes the parent's,
                        // turning an axis given in the target frame into the parent frame.
                        if (parent != null)
                        axis = Displacement.FromTransformWorld(parent).inverse.rotation * Displacement.FromTransformWorld(p_currentTarget).rotation * axis;
                        else
                            axis = Displacement.FromTransformWorld(p_currentTarget).rotation * axis;
                    }

                    // The type is read again to pick the component, since the three cases share
                    // one block.
                    if (GetJointTypeFromTarget(p_currentTarget) == JointTypes.HINGE)
                    {
                        p_currentTarget.GetComponent<XdeHingeJoint>().axis = axis;
                        return;
                    }
                    else if (GetJointTypeFromTarget(p_currentTarget) == JointTypes.PRISMATIC)
                    {
                        p_currentTarget.GetComponent<XdePrismaticJoint>().axis = axis;
                        return;
                    }
                    else
                    {
                        p_currentTarget.GetComponent<XdeMappedJoint>().axis = axis;
                        return;
                    }
                // Other types are ignored without error.
                default:
                    break;
            }
        }

        /// <summary>
        /// Inverse of SetCurrentTargetAxis: returns the stored axis rotated into world space
        /// through the referential, else the parent. Unsupported types give Vector3.zero.
        /// </summary>
        public static Vector3 GetPartAxis(Transform p_target)
        {
            // Reads the axis from the matching component, then rotates it by the referential, or
            // by the parent when there is no referential.
            Vector3 axis;
            switch (GetJointTypeFromTarget(p_target))
            {
                case JointTypes.HINGE:
                case JointTypes.PRISMATIC:
                case JointTypes.MAPPED:

                    // The same three-way split as the setter, repeated here to reach the right
                    // component.
                    if (GetJointTypeFromTarget(p_target) == JointTypes.HINGE)
                    {
                        axis = p_target.GetComponent<XdeHingeJoint>().axis;
                    }
                    else if (GetJointTypeFromTarget(p_target) == JointTypes.PRISMATIC)
                    {
                        axis = p_target.GetComponent<XdePrismaticJoint>().axis;
                    }
                    else
                    {
                        axis = p_target.GetComponent<XdeMappedJoint>().axis;
                    }

                    Transform referential = GetPartAxisReferential(p_target);
                    // With neither referential nor parent, the stored axis is returned unrotated.
                    if (referential == null)
                    {
                        Transform parent = GetPartParent(p_target);
                        if (parent != null)
                            axis = Displacement.FromTransformWorld(parent).rotation * axis;
                    }
                    else
                        axis = Displacement.FromTransformWorld(referential).rotation * axis;

                    return axis;

                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// Matches the hinge-or-mapped test in GetPartAxisCenter, the only types whose stored
        /// center is read back there.
        /// </summary>
        public static bool IsPartAxisCenterModifiable(Transform p_target)
        {
            switch (GetJointTypeFromTarget(p_target))
            {
                case JointTypes.HINGE:
                case JointTypes.MAPPED:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Also writes the center for prismatic, ball and helical joints, though
        /// IsPartAxisCenterModifiable reports only hinge and mapped as modifiable.
        /// </summary>
        public static void SetCurrentTargetCenter(Transform p_currentTarget, Vector3 p_center)
        {
            // The value is stored as given, in the unscaled local units that GetPartAxisCenter
            // later multiplies by the referential or parent scale; setting (1, 0, 0) under a scale
            // of 2 reads back as an offset of 2 units. Unhandled types are left unchanged.
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                    p_currentTarget.GetComponent<XdeHingeJoint>().center = p_center;
                    break;
                case JointTypes.PRISMATIC:
                    p_currentTarget.GetComponent<XdePrismaticJoint>().center = p_center;
                    break;
                case JointTypes.BALL:
                    p_currentTarget.GetComponent<XdeBallJoint>().center = p_center;
                    break;
                case JointTypes.HELICAL:
                    p_currentTarget.GetComponent<XdeHelicalJoint>().center = p_center;
                    break;
                case JointTypes.MAPPED:
                    p_currentTarget.GetComponent<XdeMappedJoint>().center = p_center;
                    break;
            }
        }

        /// <summary>
        /// Limit setters ignore mapped joints, whose limits are derived from the controlling joint.
        /// </summary>
        public static void SetCurrentTargetAxisMinValue(Transform p_currentTarget, float p_min)
        {
            // No check against the max value is made, so min > max is stored as given.
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                    p_currentTarget.GetComponent<XdeHingeJoint>().minValue = p_min;
                    break;
                case JointTypes.PRISMATIC:
                    p_currentTarget.GetComponent<XdePrismaticJoint>().minValue = p_min;
                    break;
            }
        }

        /// <summary>
        /// Sets whether the lower limit applies for hinge or prismatic joints; other types are
        /// unchanged.
        /// </summary>
        public static void SetCurrentTargetAxisMinUse(Transform p_currentTarget, bool p_use)
        {
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                    p_currentTarget.GetComponent<XdeHingeJoint>().useMin = p_use;
                    break;
                case JointTypes.PRISMATIC:
                    p_currentTarget.GetComponent<XdePrismaticJoint>().useMin = p_use;
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the min setter; the value is not compared with the current min.
        /// </summary>
        public static void SetCurrentTargetAxisMaxValue(Transform p_currentTarget, float p_max)
        {
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                    p_currentTarget.GetComponent<XdeHingeJoint>().maxValue = p_max;
                    break;
                case JointTypes.PRISMATIC:
                    p_currentTarget.GetComponent<XdePrismaticJoint>().maxValue = p_max;
                    break;
            }
        }

        /// <summary>
        /// Upper-limit flag for hinge or prismatic joints only.
        /// </summary>
        public static void SetCurrentTargetAxisMaxUse(Transform p_currentTarget, bool p_use)
        {
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                    p_currentTarget.GetComponent<XdeHingeJoint>().useMax = p_use;
                    break;
                case JointTypes.PRISMATIC:
                    p_currentTarget.GetComponent<XdePrismaticJoint>().useMax = p_use;
                    break;
            }
        }

        /// <summary>
        /// Only hinge and prismatic components receive damping; mapped and other types are left
        /// unchanged.
        /// </summary>
        public static void SetAxisDampingValue(Transform p_target, float p_damping)
        {
            switch (GetJointTypeFromTarget(p_target))
            {
                case JointTypes.HINGE:
                    p_target.GetComponent<XdeHingeJoint>().damping = p_damping;
                    break;
                case JointTypes.PRISMATIC:
                    p_target.GetComponent<XdePrismaticJoint>().damping = p_damping;
                    break;
            }
        }

        /// <summary>
        /// Toggles whether the damping value is applied, for the same two types.
        /// </summary>
        public static void SetAxisDampingUse(Transform p_currentTarget, bool p_use)
        {
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                    p_currentTarget.GetComponent<XdeHingeJoint>().useDamping = p_use;
                    break;
                case JointTypes.PRISMATIC:
                    p_currentTarget.GetComponent<XdePrismaticJoint>().useDamping = p_use;
                    break;
            }
        }

        /// <summary>
        /// The value goes into the dryFriction field of hinge and prismatic joints.
        /// </summary>
        public static void SetAxisFrictionValue(Transform p_currentTarget, float p_friction)
        {
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                    p_currentTarget.GetComponent<XdeHingeJoint>().dryFriction = p_friction;
                    break;
                case JointTypes.PRISMATIC:
                    p_currentTarget.GetComponent<XdePrismaticJoint>().dryFriction = p_friction;
                    break;
            }
        }

        /// <summary>
        /// Matching on/off flag for dry friction, hinge and prismatic only.
        /// </summary>
        public static void SetCurrentTargetAxisFrictionUse(Transform p_currentTarget, bool p_use)
        {
            switch (GetJointTypeFromTarget(p_currentTarget))
            {
                case JointTypes.HINGE:
                    p_currentTarget.GetComponent<XdeHingeJoint>().useDryFriction = p_use;
                    break;
                case JointTypes.PRISMATIC:
                    p_currentTarget.GetComponent<XdePrismaticJoint>().useDryFriction = p_use;
                    break;
            }
        }

        /// <summary>
        /// Targets that are not mapped joints are left unchanged.
        /// </summary>
        public static void SetCurrentTargetMappingControllingJoint(Transform p_currentTarget, Transform p_joint)
        {
            // Only hinge or prismatic joints can control a mapping; any other target, including
            // null, clears the controlling joint.
            if (GetJointTypeFromTarget(p_currentTarget) == JointTypes.MAPPED)
            {
                // The controller is stored as its XdeUnitJoint component, so hinge and prismatic
                // joints are expected to carry one.
                if (GetJointTypeFromTarget(p_joint) == JointTypes.HINGE || GetJointTypeFromTarget(p_joint) == JointTypes.PRISMATIC)
                    p_currentTarget.GetComponent<XdeMappedJoint>().controllingJoint = p_joint.GetComponent<XdeUnitJoint>();
                else
                    p_currentTarget.GetComponent<XdeMappedJoint>().controllingJoint = null;
            }
        }

        /// <summary>
        /// Only mapped joints take a mapping type; anything else is ignored.
        /// </summary>
        public static void SetCurrentTargetMappingType(Transform p_currentTarget, xde_types.core.mapped_joint_type p_type)
        {
            if (GetJointTypeFromTarget(p_currentTarget) == JointTypes.MAPPED)
                p_currentTarget.GetComponent<XdeMappedJoint>().mappedType = p_type;
        }

        /// <summary>
        /// The sign of the scale decides which controlling limit each mapped limit getter reads, so
        /// flipping it swaps min and max sources.
        /// </summary>
        public static void SetCurrentTargetMappingScale(Transform p_currentTarget, float p_scale)
        {
            if (GetJointTypeFromTarget(p_currentTarget) == JointTypes.MAPPED)
                p_currentTarget.GetComponent<XdeMappedJoint>().scale = p_scale;
        }

        /// <summary>
        /// The offset is added after scaling in the mapped limit getters.
        /// </summary>
        public static void SetCurrentTargetMappingOffset(Transform p_currentTarget, float p_offset)
        {
            if (GetJointTypeFromTarget(p_currentTarget) == JointTypes.MAPPED)
                p_currentTarget.GetComponent<XdeMappedJoint>().offset = p_offset;
        }

        /// <summary>
        /// A parent without a recognised joint type clears the parent body. Making a joint its own
        /// parent is ignored.
        /// </summary>
        public static void SetCurrentTargetParent(Transform p_currentTarget, Transform p_parent)
        {
            // A target without a joint type is not changed at all.
            if (GetJointTypeFromTarget(p_currentTarget) != null)
            {
                if (GetJointTypeFromTarget(p_parent) != null)
                {
                    // The parent's XdeRigidBody is assigned as found, so a parent with a joint
                    // type but no rigid body also ends up with a null parentBody.
                    if (p_currentTarget != p_parent)
                        p_currentTarget.GetComponent<XdeJoint>().parentBody = p_parent.GetComponent<XdeRigidBody>();
                }
                else
                    p_currentTarget.GetComponent<XdeJoint>().parentBody = null;
            }
        }
    }

    /// <summary>
    /// Static setters for rigid-body fields; each one first checks for an XdeRigidBody and returns
    /// silently if there is none.
    /// </summary>
    internal class RigidBodyManager
    {
        public static void SetMassValue(Transform p_target, double p_value)
        {
            // NaN also fails the >= 0 test and is stored as zero.
            if (!UrdfUtils.IsPartValid(p_target, out XdeRigidBody rigidBody))
                return;

            // Negative mass is clamped to zero.
            rigidBody.mass = p_value >= 0.0 ? p_value : 0.0;
        }

        /// <summary>
        /// Stores the flag only; the center itself is set through SetCog.
        /// </summary>
        public static void SetOverwriteCog(Transform p_target, bool p_value)
        {
            if (!UrdfUtils.IsPartValid(p_target, out XdeRigidBody rigidBody))
                return;

            rigidBody.overwriteCOG = p_value;
        }

        /// <summary>
        /// The center of gravity is stored as given, with no conversion of frame or units.
        /// </summary>
        public static void SetCog(Transform p_target, Vector3 p_value)
        {
            if (!UrdfUtils.IsPartValid(p_target, out XdeRigidBody rigidBody))
                return;

            rigidBody.centerOfGravity = p_value;
        }

        /// <summary>
        /// Flag only; the moments themselves are set through SetInertiaMatrix.
        /// </summary>
        public static void SetCustomMomentsOfInertia(Transform p_target, bool p_value)
        {
            if (!UrdfUtils.IsPartValid(p_target, out XdeRigidBody rigidBody))
                return;

            rigidBody.customMomentsOfInertia = p_value;
        }

        /// <summary>
        /// Flag only, stored without touching the current matrix.
        /// </summary>
        public static void SetDefineFullInertia(Transform p_target, bool p_value)
        {
            if (!UrdfUtils.IsPartValid(p_target, out XdeRigidBody rigidBody))
                return;

            rigidBody.defineFullInertiaMatrix = p_value;
        }

        /// <summary>
        /// The matrix is assigned as given; no symmetry or sign check is made here.
        /// </summary>
        public static void SetInertiaMatrix(Transform p_target, Matrix3s p_value)
        {
            if (!UrdfUtils.IsPartValid(p_target, out XdeRigidBody rigidBody))
                return;

            rigidBody.inertiaMatrix = p_value;
        }
    }
}
