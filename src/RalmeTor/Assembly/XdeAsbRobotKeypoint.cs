using UnityEngine;
using xde.unity;
using xde.unity.math;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Robot program keypoint class
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Keypoint")]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/ComponentsIcons/asb_keypoint16.png")]
    public class XdeAsbRobotKeypoint : XdeAsbKeypoint
    {
        /// <summary>
        /// Linear velocity of the robot (in meter per second)
        /// </summary>
        [Tooltip("Linear velocity of the robot (in meter per second)")]
        public float linearSpeed = 0.1f;
        /// <summary>
        /// Angular velocity of the robot (in degree per second)
        /// </summary>
        [Tooltip("Angular velocity of the robot (in degree per second)")]
        public float angularSpeed = 90f;

        /// <summary>
        /// Require the robot to be stationary before validating the keypoint
        /// </summary>
        [Tooltip("Require the robot to be stationary before validating the keypoint")]
        public bool standStill = false;
        /// <summary>
        /// Maximal linear velocity tolerated to consider the robot as stationary (in meter per second)
        /// </summary>
        [Tooltip("Maximal linear velocity tolerated to consider the robot as stationary (in meter per second)")]
        public float linearSpeedTolerance = 0.001f;
        /// <summary>
        /// Maximal angular velocity tolerated to consider the robot as stationary (in degree per second)
        /// </summary>
        [Tooltip("Maximal angular velocity tolerated to consider the robot as stationary (in degree per second)")]
        public float angularSpeedTolerance = 1f;

        /// <summary>
        /// Builds the ghost only once; a preview that already exists is kept until it is removed.
        /// </summary>
        public override void DisplayPartPreview()
        {
            if (preview == null)
            {
                var ghostMaterial = Resources.Load<Material>("Ghost");
                // Every move step in the scene is searched, so a keypoint shared by several moves
                // gets one ghost per coupled part.
                var moves = GameObject.FindObjectsByType<XdeAsbRobotMove>(FindObjectsSortMode.InstanceID);
                preview = new GameObject(PreviewName);
                preview.transform.SetParent(transform);
                preview.transform.localPosition = Vector3.zero;
                preview.transform.localRotation = Quaternion.identity;
                preview.transform.localScale = Vector3.one;
                // DontSave keeps the editor-only ghost out of the saved scene.
                preview.hideFlags = HideFlags.DontSave;
                foreach (var move in moves)
                {
                    if (move.keypoints != null && move.keypoints.Contains(this))
                    {
                        if (move.robotCoupling != null && move.robotCoupling.targetRigidBody != null)
                        {
                            var part = move.robotCoupling.targetRigidBody.gameObject;
                            var clone = CopyMeshRecursive(part.transform, preview.transform, ghostMaterial);
                            // Maps the part from its coupling frame onto this keypoint: keypoint *
                            // inverse(coupling frame) * part pose, so the ghost shows where the
                            // part sits once its coupling frame reaches the keypoint.
                            var initialTransform = Displacement.FromTransformWorld(move.robotCoupling.H_ic_0_t0 != null ? move.robotCoupling.H_ic_0_t0 : move.robotCoupling.targetRigidBody.transform);
                            var dispToSetTransform = Displacement.FromTransformWorld(preview.transform) * initialTransform.inverse * Displacement.FromTransformWorld(move.robotCoupling.targetRigidBody.transform);
                            dispToSetTransform.ToTransformWorld(clone.transform);
                            var scaleSelf = part.transform.lossyScale;
                            var scaleParent = transform.lossyScale;
                            // The clone is parented under the keypoint, so its local scale divides
                            // out the keypoint's world scale; a part at scale 2 under a keypoint
                            // at scale 0.5 gets a local scale of 4.
                            clone.transform.localScale = new Vector3(scaleSelf.x / scaleParent.x, scaleSelf.y / scaleParent.y, scaleSelf.z / scaleParent.z);
                        }
                    }
                }
            }
        }
    }
}
