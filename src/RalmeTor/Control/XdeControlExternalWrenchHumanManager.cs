using System;
using System.Collections.Generic;
using UnityEngine;

using xde.unity.math;
using xde.control;
using RalmeTor.Core;

namespace RalmeTor.Control
{
    /// <summary>
    /// A manager for the external wrenches of an humanoid
    /// </summary>
    public class XdeControlExternalWrenchHumanManager : XdeControlExternalWrenchManager
    {
        public XdeHumanoid humanoid;

        public enum ExternalWrenchBones
        {
            Waist,
            Lumbar_Spine,
            Thoracic_Spine,
            Neck,
            Head,
            Right_UpperArm,
            Right_LowerArm,
            Right_Hand,
            Left_UpperArm,
            Left_LowerArm,
            Left_Hand,
            Right_Thigh,
            Right_Leg,
            Right_Foot,
            Left_Thigh,
            Left_Leg,
            Left_Foot
        };

        /// <summary>
        /// Default offsets for each bone
        /// </summary>
        List<Vector3> defaultWrenchCenters = new List<Vector3> {
            new Vector3(0.0f, 0.0f, 0.0f),// "waist",
            new Vector3(0.0f, 0.0f, 0.0f),// "lumbar_spine_5",
            new Vector3(0.0f, 0.0f, 0.0f),// "thoracic_spine_4",
            new Vector3(0.0f, 0.0f, 0.0f),// "neck",
            new Vector3(0.0f, 0.0f, 0.0f),// "head",
            new Vector3(0.0f, 0.0f, -0.2f),// "right_arm",
            new Vector3(0.0f, 0.0f, -0.15f),// "right_forearm",
            new Vector3(0.0f, 0.0f, -0.1f),// "right_hand",
            new Vector3(0.0f, 0.0f, 0.2f),// "left_arm",
            new Vector3(0.0f, 0.0f, 0.15f),// "left_forearm",
            new Vector3(0.0f, 0.0f, 0.1f),// "left_hand",
            new Vector3(0.0f, -0.2f, 0.0f),// "right_thigh",
            new Vector3(0.0f, -0.15f, 0.0f),// "right_leg",
            new Vector3(0.1f, -0.1f, 0.0f),// "right_ankle",
            new Vector3(0.0f, -0.2f, 0.0f),// "left_thigh",
            new Vector3(0.0f, -0.15f, 0.0f),// "left_leg",
            new Vector3(0.1f, -0.1f, 0.0f),// "left_ankle",
        };

        /// <summary>
        /// Names of child objects searched under the humanoid; the order must match the enum.
        /// </summary>
        List<string> boneNames = new List<string> {
            "waist",
            "lumbar_spine_5",
            "thoracic_spine_4",
            "neck",
            "head",
            "right_arm",
            "right_forearm",
            "right_hand",
            "left_arm",
            "left_forearm",
            "left_hand",
            "right_thigh",
            "right_leg",
            "right_ankle",
            "left_thigh",
            "left_leg",
            "left_ankle",
        };

        /// <summary>
        /// Adds an external wrench to the humanoid
        /// The wrench is expressed in world and is a force/torque couple.
        /// Optionnaly, the torque can be expressed at an offset on the body.
        /// </summary>
        public void AddExternalWrench(ExternalWrenchBones boneId)
        {
            // Default viewer full scale is 50 force units.
            AddExternalWrench(boneId, defaultWrenchCenters[(int)boneId], 50.0f);
        }

        public void SwitchBone(int wrenchId, ExternalWrenchBones boneId)
        {
            SwitchBone(wrenchId, boneId, defaultWrenchCenters[(int)boneId]);
        }
        
        /// <summary>
        /// Adds an external wrench to the humanoid
        /// The wrench is expressed in world and is a force/torque couple.
        /// Optionnaly, the torque can be expressed at an offset on the body.
        /// </summary>
        public void AddExternalWrench(ExternalWrenchBones boneId, Vector3 boneOffset, float viewerMaxForce = 50.0f)
        {
            // Transform.Find searches by path from the humanoid's direct children, so these bones
            // must sit directly under it or be given as paths.
            Transform boneTransform = humanoid.transform.Find(boneNames[(int)boneId]);
            if (boneTransform == null)
                return;

            // No rigid body on the bone gives a null body, which AddExternalWrench does not check.
            XdeRigidBody xdeBody = boneTransform.GetComponent<XdeRigidBody>();
            AddExternalWrench(xdeBody, boneOffset, viewerMaxForce);
        }

        public void SwitchBone(int wrenchId, ExternalWrenchBones boneId, Vector3 boneOffset)
        {
            Transform boneTransform = humanoid.transform.Find(boneNames[(int)boneId]);
            if (boneTransform == null)
                return;

            XdeRigidBody xdeBody = boneTransform.GetComponent<XdeRigidBody>();
            SwitchBody(wrenchId, xdeBody, boneOffset);
        }

        /// <summary>
        /// Retrieves the bone where the wrench is applied
        /// </summary>
        /// <param name="wrenchId"></param>
        public ExternalWrenchBones GetBone(int wrenchId)
        {
            XdeRigidBody body = GetBody(wrenchId);
            if (body == null)
                return ExternalWrenchBones.Waist;

            return (ExternalWrenchBones)boneNames.IndexOf(body.gameObject.name);
        }
    }
}
