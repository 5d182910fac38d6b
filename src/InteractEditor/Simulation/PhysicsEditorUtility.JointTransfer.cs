/*
 * Lets a joint be replaced without losing its settings. RemoveExistingJoint reads the current
 * joint into static fields of the class and then removes it. TransferJointData later writes those
 * fields onto the new joint. It copies a value only where the new joint has a matching setting and
 * the recorded joint type had that kind of setting. The two calls share this static state, so the
 * removal must happen before the transfer. The transfer empties the list of mapped joints, so
 * those joints are redirected only once.
 */
using System;
using System.Linq;
using RalmeTor.Core;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace InteractEditor.Simulation
{
    // Rephysicalization: the joint already on an object is recorded and removed, and its settings are given to
    // the joint that replaces it.
    public static partial class PhysicsEditorUtility
    {
        // Type of the recorded joint: a setting is given back only to a joint that has the same kind of setting.
        private static Type s_previousJointType;

        /// <summary>
        /// Records the settings of the joint on p_gameObject (bodies, frame, center, axis, limits, damping,
        /// friction, and the mapped joints it controls), then removes it with its monitors (RemoveDependency).
        /// </summary>
        private static void RemoveExistingJoint(GameObject p_gameObject)
        {
            XdeJoint joint = p_gameObject.GetComponent<XdeJoint>();
            // With no joint on the object nothing is recorded, and the static fields keep whatever
            // an earlier call stored in them.
            if (joint != null)
            {
                RecordJointData(joint);
            }
            // Recording runs first because RemoveDependency removes the very joint whose values
            // are read here.
            RemoveDependency(p_gameObject);
        }

        /// <summary>
        /// Copies the settings every joint has, then the settings of its own type. Each call
        /// overwrites what the previous call stored.
        /// </summary>
        private static void RecordJointData(XdeJoint p_joint)
        {
            // GetType gives the exact runtime type, so the == tests in TransferJointData match
            // only that exact class and never a base class.
            s_previousJointType = p_joint.GetType();
            s_previousJointParentRb = p_joint.parentBody;
            s_previousTransDampingValue = p_joint.transDamping;
            s_previousRotDampingValue = p_joint.rotDamping;
            s_previousTransStiffnessValue = p_joint.transStiffness;
            s_previousRotStiffnessValue = p_joint.rotStiffness;

            // Mapped joints driven by this joint are pointed at the new one afterwards.
            s_previousMappedJoint.Clear();
            // Only a unit joint is compared with controllingJoint, so for any other joint type the
            // mapped list stays empty.
            if (p_joint is XdeUnitJoint unitJoint)
            {
                // FindObjectsInactive.Include also collects mapped joints on inactive objects.
                // FindObjectsSortMode.None leaves their order unspecified.
                s_previousMappedJoint.AddRange(Object.FindObjectsByType<XdeMappedJoint>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                    .Where(p_mapped => p_mapped.controllingJoint == unitJoint));
            }

            // Limits a joint type lacks keep their defaults.
            ResetMinandMaxValues();
            // Frame, center and axis are reset as well. A type without them therefore records
            // null, Vector3.zero and Vector3.right instead of an earlier joint's values. For
            // example, a weldable joint records no frame, and a ball joint records no axis.
            s_previousJointConfigurationTransform = null;
            s_previousJointCenter = Vector3.zero;
            s_previousJointAxis = Vector3.right;
            s_isPreviousDampingActive = false;
            s_isPreviousFrictionActive = false;

            // XdeFixedJoint, XdeFreeJoint and any other type with no case here leave only the
            // common values and the defaults set just above.
            switch (p_joint)
            {
                case XdeHingeJoint hinge:
                    s_previousJointConfigurationTransform = hinge.configurationTransform;
                    s_previousJointCenter = hinge.center;
                    s_previousJointAxis = hinge.axis;
                    s_isPreviousHingeMinLimitActive = hinge.useMin;
                    s_previousHingeMinValue = hinge.minValue;
                    s_isPreviousHingeMaxLimitActive = hinge.useMax;
                    s_previousHingeMaxValue = hinge.maxValue;
                    s_isPreviousDampingActive = hinge.useDamping;
                    s_previousDampingValue = hinge.damping;
                    s_isPreviousFrictionActive = hinge.useFriction;
                    s_previousFrictionValue = hinge.friction;
                    break;
                case XdePrismaticJoint prismatic:
                    s_previousJointConfigurationTransform = prismatic.configurationTransform;
                    s_previousJointAxis = prismatic.axis;
                    s_isPreviousPrismaticMinLimitActive = prismatic.useMin;
                    s_previousPrismaticMinValue = prismatic.minValue;
                    s_isPreviousPrismaticMaxLimitActive = prismatic.useMax;
                    s_previousPrismaticMaxValue = prismatic.maxValue;
                    s_isPreviousDampingActive = prismatic.useDamping;
                    s_previousDampingValue = prismatic.damping;
                    s_isPreviousFrictionActive = prismatic.useFriction;
                    s_previousFrictionValue = prismatic.friction;
                    break;
                case XdeHelicalJoint helical:
                    s_previousJointConfigurationTransform = helical.configurationTransform;
                    s_previousJointCenter = helical.center;
                    s_previousJointAxis = helical.axis;
                    s_isPreviousHelicalMinLimitActive = helical.useMin;
                    s_previousHelicalMinValue = helical.minValue;
                    s_isPreviousHelicalMaxLimitActive = helical.useMax;
                    s_previousHelicalMaxValue = helical.maxValue;
                    s_isPreviousDampingActive = helical.useDamping;
                    s_previousDampingValue = helical.damping;
                    s_isPreviousFrictionActive = helical.useFriction;
                    s_previousFrictionValue = helical.friction;
                    break;
                case XdeCylindricalJoint cylindrical:
                    s_previousJointConfigurationTransform = cylindrical.configurationTransform;
                    s_previousJointCenter = cylindrical.center;
                    s_previousJointAxis = cylindrical.axis;
                    // The rotation-side limits go into the hinge fields and the translation-side
                    // limits into the prismatic fields. This lets a later hinge or prismatic joint
                    // pick them up. The casts convert each value to float.
                    s_isPreviousHingeMinLimitActive = cylindrical.useMinHinge;
                    s_previousHingeMinValue = (float)cylindrical.minValueHinge;
                    s_isPreviousHingeMaxLimitActive = cylindrical.useMaxHinge;
                    s_previousHingeMaxValue = (float)cylindrical.maxValueHinge;
                    s_isPreviousPrismaticMinLimitActive = cylindrical.useMinPrismatic;
                    s_previousPrismaticMinValue = (float)cylindrical.minValuePrismatic;
                    s_isPreviousPrismaticMaxLimitActive = cylindrical.useMaxPrismatic;
                    s_previousPrismaticMaxValue = (float)cylindrical.maxValuePrismatic;
                    s_isPreviousDampingActive = cylindrical.useDamping;
                    // Cylindrical damping goes into separate rotation and translation fields, not
                    // the single damping value. Friction is not read, so its flag stays false.
                    s_previousRotationDampingValue = cylindrical.rotationDamping;
                    s_previousTranslationDampingValue = cylindrical.translationDamping;
                    break;
                case XdePointOnLineJoint pointOnLine:
                    s_previousJointConfigurationTransform = pointOnLine.configurationTransform;
                    s_previousJointAxis = pointOnLine.axis;
                    s_isPreviousPrismaticMinLimitActive = pointOnLine.useMinPrismatic;
                    s_previousPrismaticMinValue = (float)pointOnLine.minValuePrismatic;
                    s_isPreviousPrismaticMaxLimitActive = pointOnLine.useMaxPrismatic;
                    s_previousPrismaticMaxValue = (float)pointOnLine.maxValuePrismatic;
                    s_isPreviousDampingActive = pointOnLine.useDamping;
                    s_previousTranslationDampingValue = pointOnLine.translationDamping;
                    break;
                case XdeBallJoint ball:
                    s_previousJointConfigurationTransform = ball.configurationTransform;
                    s_previousJointCenter = ball.center;
                    s_isPreviousDampingActive = ball.useDamping;
                    // The cast converts the ball's rotation damping to float so that it fits the
                    // shared rotation field.
                    s_previousRotationDampingValue = (float)ball.rotationDamping;
                    break;
                case XdePlanarJoint planar:
                    s_previousJointConfigurationTransform = planar.configurationTransform;
                    s_previousJointAxis = planar.axis;
                    s_isPreviousDampingActive = planar.useDamping;
                    // Planar damping has its own linear and angular fields, which only a planar
                    // joint reads back.
                    s_previousLinearDampingValue = planar.linearDamping;
                    s_previousAngularDampingValue = planar.angularDamping;
                    break;
                case XdeWeldableJoint weldable:
                    // A weldable joint records no frame, center or axis, so those keep the
                    // defaults set above.
                    s_isPreviousDampingActive = weldable.useDamping;
                    s_previousTranslationDampingValue = (float)weldable.translationDamping;
                    s_previousRotationDampingValue = (float)weldable.rotationDamping;
                    break;
                case XdeMappedJoint mapped:
                    // A mapped joint records only its frame and axis. Its limits stay at the reset
                    // defaults.
                    s_previousJointConfigurationTransform = mapped.configurationTransform;
                    s_previousJointAxis = mapped.axis;
                    break;
            }
        }

        /// <summary>
        /// Gives the recorded settings to p_joint, the joint that replaces the removed one: parent body,
        /// stiffness and damping of the joint, frame, center and axis where p_joint has them, limits (hinge,
        /// prismatic and helical limits, all at their defaults unless recorded), damping and friction of the same
        /// kind as the removed joint's; the mapped joints that the removed joint drove now follow p_joint.
        /// </summary>
        private static void TransferJointData(XdeJoint p_joint)
        {
            // s_previousJointType is null until RecordJointData first runs, so with nothing
            // recorded the new joint keeps all its own values.
            if (p_joint == null || s_previousJointType == null)
            {
                return;
            }

            // When no parent body was recorded, the new joint keeps the parent it already has.
            if (s_previousJointParentRb != null)
            {
                p_joint.parentBody = s_previousJointParentRb;
            }
            // These four values exist on every joint, so they are copied whatever the two joint
            // types are.
            p_joint.transDamping = s_previousTransDampingValue;
            p_joint.rotDamping = s_previousRotDampingValue;
            p_joint.transStiffness = s_previousTransStiffnessValue;
            p_joint.rotStiffness = s_previousRotStiffnessValue;

            // Each flag says whether the recorded joint type held that kind of value. For example,
            // a recorded XdeCylindricalJoint sets hadRotationDamping, hadTranslationDamping,
            // hadCenter and hadAxis, but not hadUnitDamping.
            bool hadUnitDamping = s_previousJointType == typeof(XdeHingeJoint) || s_previousJointType == typeof(XdePrismaticJoint) || s_previousJointType == typeof(XdeHelicalJoint);
            bool hadRotationDamping = s_previousJointType == typeof(XdeCylindricalJoint) || s_previousJointType == typeof(XdeBallJoint) || s_previousJointType == typeof(XdeWeldableJoint);
            bool hadTranslationDamping = s_previousJointType == typeof(XdeCylindricalJoint) || s_previousJointType == typeof(XdePointOnLineJoint) || s_previousJointType == typeof(XdeWeldableJoint);
            bool hadPlanarDamping = s_previousJointType == typeof(XdePlanarJoint);
            bool hadCenter = s_previousJointType == typeof(XdeHingeJoint) || s_previousJointType == typeof(XdeHelicalJoint) || s_previousJointType == typeof(XdeCylindricalJoint) || s_previousJointType == typeof(XdeBallJoint);
            // && binds tighter than ||, so the first term is (hadCenter and not a ball). A
            // recorded ball joint therefore has a center but no axis. A recorded weldable joint
            // has neither.
            bool hadAxis = hadCenter && s_previousJointType != typeof(XdeBallJoint) || s_previousJointType == typeof(XdePrismaticJoint) || s_previousJointType == typeof(XdePointOnLineJoint) || s_previousJointType == typeof(XdePlanarJoint) || s_previousJointType == typeof(XdeMappedJoint);

            switch (p_joint)
            {
                case XdeHingeJoint hinge:
                    // The frame is assigned in every case. If the recorded type had no frame, the
                    // reset value null is assigned.
                    hinge.configurationTransform = s_previousJointConfigurationTransform;
                    if (hadCenter) hinge.center = s_previousJointCenter;
                    if (hadAxis) hinge.axis = s_previousJointAxis;
                    // The limits come from the hinge fields. A recorded cylindrical joint's
                    // rotation limits therefore carry over to a new hinge.
                    hinge.useMin = s_isPreviousHingeMinLimitActive;
                    hinge.minValue = s_previousHingeMinValue;
                    hinge.useMax = s_isPreviousHingeMaxLimitActive;
                    hinge.maxValue = s_previousHingeMaxValue;
                    // Damping and friction are taken only from a hinge, prismatic or helical
                    // joint. After any other type, the new joint keeps its own damping and
                    // friction.
                    if (hadUnitDamping)
                    {
                        hinge.useDamping = s_isPreviousDampingActive;
                        hinge.damping = s_previousDampingValue;
                        hinge.useFriction = s_isPreviousFrictionActive;
                        hinge.friction = s_previousFrictionValue;
                    }
                    break;
                case XdePrismaticJoint prismatic:
                    prismatic.configurationTransform = s_previousJointConfigurationTransform;
                    if (hadAxis) prismatic.axis = s_previousJointAxis;
                    // The prismatic fields are shared with the translation limits of cylindrical
                    // and point-on-line joints, so those limits carry over here.
                    prismatic.useMin = s_isPreviousPrismaticMinLimitActive;
                    prismatic.minValue = s_previousPrismaticMinValue;
                    prismatic.useMax = s_isPreviousPrismaticMaxLimitActive;
                    prismatic.maxValue = s_previousPrismaticMaxValue;
                    if (hadUnitDamping)
                    {
                        prismatic.useDamping = s_isPreviousDampingActive;
                        prismatic.damping = s_previousDampingValue;
                        prismatic.useFriction = s_isPreviousFrictionActive;
                        prismatic.friction = s_previousFrictionValue;
                    }
                    break;
                case XdeHelicalJoint helical:
                    helical.configurationTransform = s_previousJointConfigurationTransform;
                    if (hadCenter) helical.center = s_previousJointCenter;
                    if (hadAxis) helical.axis = s_previousJointAxis;
                    // Helical limits have their own fields, so only a recorded helical joint
                    // supplies values other than the defaults.
                    helical.useMin = s_isPreviousHelicalMinLimitActive;
                    helical.minValue = s_previousHelicalMinValue;
                    helical.useMax = s_isPreviousHelicalMaxLimitActive;
                    helical.maxValue = s_previousHelicalMaxValue;
                    if (hadUnitDamping)
                    {
                        helical.useDamping = s_isPreviousDampingActive;
                        helical.damping = s_previousDampingValue;
                        helical.useFriction = s_isPreviousFrictionActive;
                        helical.friction = s_previousFrictionValue;
                    }
                    break;
                case XdeCylindricalJoint cylindrical:
                    cylindrical.configurationTransform = s_previousJointConfigurationTransform;
                    if (hadCenter) cylindrical.center = s_previousJointCenter;
                    if (hadAxis) cylindrical.axis = s_previousJointAxis;
                    cylindrical.useMinHinge = s_isPreviousHingeMinLimitActive;
                    // The stored float limits are assigned back to the cylindrical joint's limit
                    // members.
                    cylindrical.minValueHinge = s_previousHingeMinValue;
                    cylindrical.useMaxHinge = s_isPreviousHingeMaxLimitActive;
                    cylindrical.maxValueHinge = s_previousHingeMaxValue;
                    cylindrical.useMinPrismatic = s_isPreviousPrismaticMinLimitActive;
                    cylindrical.minValuePrismatic = s_previousPrismaticMinValue;
                    cylindrical.useMaxPrismatic = s_isPreviousPrismaticMaxLimitActive;
                    cylindrical.maxValuePrismatic = s_previousPrismaticMaxValue;
                    // useDamping is set if either kind of damping was recorded. After a
                    // point-on-line joint, only translation damping is copied and rotation damping
                    // keeps its value.
                    if (hadRotationDamping || hadTranslationDamping) cylindrical.useDamping = s_isPreviousDampingActive;
                    if (hadRotationDamping) cylindrical.rotationDamping = s_previousRotationDampingValue;
                    if (hadTranslationDamping) cylindrical.translationDamping = s_previousTranslationDampingValue;
                    break;
                case XdePointOnLineJoint pointOnLine:
                    pointOnLine.configurationTransform = s_previousJointConfigurationTransform;
                    if (hadAxis) pointOnLine.axis = s_previousJointAxis;
                    pointOnLine.useMinPrismatic = s_isPreviousPrismaticMinLimitActive;
                    pointOnLine.minValuePrismatic = s_previousPrismaticMinValue;
                    pointOnLine.useMaxPrismatic = s_isPreviousPrismaticMaxLimitActive;
                    pointOnLine.maxValuePrismatic = s_previousPrismaticMaxValue;
                    if (hadTranslationDamping)
                    {
                        pointOnLine.useDamping = s_isPreviousDampingActive;
                        pointOnLine.translationDamping = s_previousTranslationDampingValue;
                    }
                    break;
                case XdeBallJoint ball:
                    ball.configurationTransform = s_previousJointConfigurationTransform;
                    if (hadCenter) ball.center = s_previousJointCenter;
                    // Only a recorded cylindrical, ball or weldable joint supplies the rotation
                    // damping and its flag.
                    if (hadRotationDamping)
                    {
                        ball.useDamping = s_isPreviousDampingActive;
                        ball.rotationDamping = s_previousRotationDampingValue;
                    }
                    break;
                case XdePlanarJoint planar:
                    planar.configurationTransform = s_previousJointConfigurationTransform;
                    if (hadAxis) planar.axis = s_previousJointAxis;
                    // Planar damping is copied only from another planar joint, because no other
                    // type fills the linear and angular fields.
                    if (hadPlanarDamping)
                    {
                        planar.useDamping = s_isPreviousDampingActive;
                        planar.linearDamping = s_previousLinearDampingValue;
                        planar.angularDamping = s_previousAngularDampingValue;
                    }
                    break;
                case XdeWeldableJoint weldable:
                    // Both flags are true only for a recorded cylindrical or weldable joint,
                    // because those are the only types in both damping groups.
                    if (hadRotationDamping && hadTranslationDamping)
                    {
                        weldable.useDamping = s_isPreviousDampingActive;
                        weldable.translationDamping = s_previousTranslationDampingValue;
                        weldable.rotationDamping = s_previousRotationDampingValue;
                    }
                    break;
                case XdeMappedJoint mapped:
                    // A mapped joint gets back only its frame and, where the recorded type had
                    // one, its axis.
                    mapped.configurationTransform = s_previousJointConfigurationTransform;
                    if (hadAxis) mapped.axis = s_previousJointAxis;
                    break;
            }

            // Only a unit joint can become the controlling joint. For any other type the recorded
            // mapped joints keep their old controller.
            if (p_joint is XdeUnitJoint unitJoint)
            {
                foreach (XdeMappedJoint mapped in s_previousMappedJoint)
                {
                    // This skips mapped joints destroyed since recording, which Unity's overloaded
                    // != treats as null, and skips p_joint itself so that no joint controls
                    // itself.
                    if (mapped != null && mapped != p_joint)
                    {
                        // Undo.RecordObject runs before the assignment so that the editor can undo
                        // the reassignment and knows the object changed.
                        Undo.RecordObject(mapped, "Rephysicalize " + p_joint.name);
                        mapped.controllingJoint = unitJoint;
                    }
                }
            }
            // The list is cleared in every case, so a later transfer cannot redirect the same
            // mapped joints again.
            s_previousMappedJoint.Clear();
        }
    }
}
