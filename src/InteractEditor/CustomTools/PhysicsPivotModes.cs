/*
 * Defines custom pivot position and rotation providers for physics objects: the selected rigid
 * body's center of mass, and the selected joint's world center and axis-aligned rotation.
 * PhysicsPivotSelection finds the XdeJoint or XdeRigidBody on the active selection or its
 * ancestors, falling back to the selection's own pose. PhysicsFrameUtility turns the joint's
 * serialized center and axis into a world Pose. Each property read repeats the lookup, so the
 * pivot follows edits without cached state.
 */
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEngine;
using RalmeTor.Core;

namespace InteractEditor.CustomTools
{
    internal static class PhysicsFrameUtility
    {
        // The joint frame is its configurationTransform when one is set.
        // Otherwise the frame is the parent body's transform.
        public static Pose GetJointWorldPose(XdeJoint p_joint)
        {
            using SerializedObject so = new(p_joint);
            // Fields are read by serialized name. When center is missing or not a Vector3, the
            // joint GameObject's own pose is used instead.
            SerializedProperty center = so.FindProperty("center");
            if (center == null || center.propertyType != SerializedPropertyType.Vector3)
            {
                return new Pose(p_joint.transform.position, p_joint.transform.rotation);
            }
            SerializedProperty axis = so.FindProperty("axis");
            // A missing axis becomes zero, which AxisRotation turns into the frame's own rotation.
            Vector3 axisValue = axis != null && axis.propertyType == SerializedPropertyType.Vector3 ? axis.vector3Value : Vector3.zero;
            Transform configuration = so.FindProperty("configurationTransform")?.objectReferenceValue as Transform;
            Transform parent = p_joint.parentBody != null ? p_joint.parentBody.transform : null;
            return ComputeJointWorldPose(center.vector3Value, axisValue, configuration, parent);
        }

        /// <summary>
        /// Center and axis are local to the chosen frame. The configuration path applies full scale
        /// through TransformPoint. The parent path scales the center by lossyScale before rotating,
        /// so a parent at (1,0,0) with scale 2, identity rotation and center (0,0,1) gives (1,0,2).
        /// With neither frame, the values are taken as world space.
        /// </summary>
        internal static Pose ComputeJointWorldPose(Vector3 p_center, Vector3 p_axis, Transform p_configurationTransform, Transform p_parentTransform)
        {
            if (p_configurationTransform != null)
            {
                return new Pose(p_configurationTransform.TransformPoint(p_center), AxisRotation(p_configurationTransform.TransformDirection(p_axis), p_configurationTransform.rotation));
            }
            if (p_parentTransform != null)
            {
                return new Pose(p_parentTransform.position + p_parentTransform.rotation * Vector3.Scale(p_parentTransform.lossyScale, p_center),
                    AxisRotation(p_parentTransform.rotation * p_axis, p_parentTransform.rotation));
            }
            return new Pose(p_center, AxisRotation(p_axis, Quaternion.identity));
        }

        /// <summary>
        /// Adds centerOfGravity, rotated by the body's rotation but not scaled, to the body
        /// position. Position (0,1,0) with a 90° yaw and offset (1,0,0) gives (0,1,−1).
        /// </summary>
        public static Vector3 GetCenterOfMass(XdeRigidBody p_body)
        {
            Transform transform = p_body.transform;
            return transform.position + transform.rotation * p_body.centerOfGravity;
        }

        // Rotation whose Z axis is p_axis, keeping the other axes roughly aligned with p_frame.
        private static Quaternion AxisRotation(Vector3 p_axis, Quaternion p_frame)
        {
            // A near-zero axis has no direction to look along, so the frame rotation is returned
            // unchanged.
            if (p_axis.sqrMagnitude < 1e-12f)
            {
                return p_frame;
            }
            Vector3 reference = p_frame * Vector3.up;
            // When the axis is almost parallel to the frame's up, LookRotation's up hint would be
            // undefined, so the frame's right is used. Axis (0,1,0) in an identity frame therefore
            // uses (1,0,0).
            if (Vector3.Cross(p_axis, reference).sqrMagnitude < 1e-6f * p_axis.sqrMagnitude)
            {
                reference = p_frame * Vector3.right;
            }
            return Quaternion.LookRotation(p_axis, reference);
        }
    }

    internal static class PhysicsPivotSelection
    {
        // Shared by all three pivot modes: resolve the joint / rigid body component on the active selected object or its parents, if any.
        public static bool TryGetJoint(out XdeJoint p_joint)
        {
            Transform active = Selection.activeTransform;
            p_joint = active != null ? active.GetComponentInParent<XdeJoint>() : null;
            return p_joint != null;
        }

        public static bool TryGetRigidBody(out XdeRigidBody p_body)
        {
            Transform active = Selection.activeTransform;
            p_body = active != null ? active.GetComponentInParent<XdeRigidBody>() : null;
            return p_body != null;
        }

        /// <summary>
        /// Used when no matching component is found: the active object's pose, or the world origin
        /// and identity when nothing is selected.
        /// </summary>
        public static Vector3 FallbackPosition => Selection.activeTransform != null ? Selection.activeTransform.position : Vector3.zero;
        public static Quaternion FallbackRotation => Selection.activeTransform != null ? Selection.activeTransform.rotation : Quaternion.identity;
    }

    [CustomPivot("Center of Mass", tooltip = "Handle at the center of mass of the selected rigid body")]
    [Icon("Assets/INTERACT/00_CORE/Content/ToolIcons/Pivots/CenterOfMassPivot.png")]
    public sealed class CenterOfMassPivotMode : CustomPivotMode
    {
        public override Vector3 position
        {
            get
            {
                // Falls back to the selection's position when neither it nor its parents carry a
                // rigid body.
                return PhysicsPivotSelection.TryGetRigidBody(out XdeRigidBody body) ? PhysicsFrameUtility.GetCenterOfMass(body) : PhysicsPivotSelection.FallbackPosition;
            }
        }
    }

    [CustomPivot("Joint Center", tooltip = "Handle at the center of the selected body's joint")]
    [Icon("Assets/INTERACT/00_CORE/Content/ToolIcons/Pivots/JointCenterPivot.png")]
    public sealed class JointCenterPivotMode : CustomPivotMode
    {
        public override Vector3 position
        {
            get
            {
                // Position part of the joint's world pose.
                return PhysicsPivotSelection.TryGetJoint(out XdeJoint joint) ? PhysicsFrameUtility.GetJointWorldPose(joint).position : PhysicsPivotSelection.FallbackPosition;
            }
        }
    }

    [CustomPivot("Joint Axis", tooltip = "Handle Z axis along the axis of the selected body's joint")]
    [Icon("Assets/INTERACT/00_CORE/Content/ToolIcons/Pivots/JointAxisPivot.png")]
    public sealed class JointAxisPivotRotation : CustomPivotRotation
    {
        public override Quaternion rotation
        {
            get
            {
                // Rotation whose Z axis follows the joint axis, so a handle's Z arrow points along
                // it.
                return PhysicsPivotSelection.TryGetJoint(out XdeJoint joint) ? PhysicsFrameUtility.GetJointWorldPose(joint).rotation : PhysicsPivotSelection.FallbackRotation;
            }
        }
    }
}
