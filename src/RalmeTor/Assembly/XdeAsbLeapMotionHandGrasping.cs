using UnityEngine;
using UnityEngine.Events;

using RalmeTor.Core;
using RalmeTor.Hand.Device;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// A class to manage assembly using tracked hands with Leap Motion.
    /// Works Only with XdeLeapMotionTransforms.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Leap Motion Hand Grasping")]
    public class XdeAsbLeapMotionHandGrasping : MonoBehaviour, IXdePermissionUser
    {
        #region extra-functions
        /// <summary>
        /// Raised when the averaged finger-to-palm angle drops back below handGraspingThreshold
        /// after having been at or above it.
        /// </summary>
        public UnityEvent onRightHandOpened;
        /// <summary>
        /// While the echo lasts this is raised every frame, not once per closing, so listeners must
        /// tolerate repeated calls.
        /// </summary>
        public UnityEvent onRightHandClosed;
        public UnityEvent onLeftHandOpened;
        public UnityEvent onLeftHandClosed;
        private float graspingLeft;
        private float graspingRight;

        // Leap Motion Data
        [Range(0, 180)] public int handGraspingThreshold = 110;
        /// <summary>
        /// Palm and the four fingertip bones per hand are looked up once in Awake from
        /// LeapMotionTransform children; Update assumes all ten were found.
        /// </summary>
        Transform palmRight;
        Transform[] fingersRight;
        Transform palmLeft;
        Transform[] fingersLeft;
        #endregion
        #region FPS_Scenario
        /// <summary>
        /// When zero or negative, the closed event fires only on the frame the threshold is crossed
        /// instead of for a window.
        /// </summary>
        public float echoDuration = 0.5f; //echo of clamping effect in seconds
        /// <summary>
        /// Zero means no echo is running; the closed edge stores Time.time here, which is above
        /// zero after the first frame.
        /// </summary>
        float echoStartRight = -1f;
        float echoStartLeft = -1f;
        [HideInInspector] [System.Obsolete]
        public string clientId = "";
        #endregion

        IXdePermissionFilter permissionFilter;
        public bool CheckPermission()
        {
            bool result = true;
            if (!(permissionFilter is null))
            {
                result = permissionFilter.HasPermission();
            }
            return result;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }
        private void Awake()
        {
            UpdatePermission();
            // Four slots hold index, middle, ring and pinky tips in that order; a missing bone
            // leaves its slot null.
            fingersRight = new Transform[4];
            fingersLeft = new Transform[4];

            // Inactive children are included so nodes disabled by CreateLeapMotionNodesIfNeeded
            // are still found.
            foreach (LeapMotionTransform t in transform.GetComponentsInChildren<LeapMotionTransform>(true))
            {
                if (t.handSide == xde_types.leap_hands.RIGHT)
                {
                    if (t.boneId == xde_types.leap_bones.xleap_bone_plam)
                    {
                        palmRight = t.transform;
                    }
                    else if (t.boneId == xde_types.leap_bones.xleap_bone_index4)
                    {
                        fingersRight[0] = t.transform;
                    }
                    else if (t.boneId == xde_types.leap_bones.xleap_bone_middle4)
                    {
                        fingersRight[1] = t.transform;
                    }
                    else if (t.boneId == xde_types.leap_bones.xleap_bone_ring4)
                    {
                        fingersRight[2] = t.transform;
                    }
                    else if (t.boneId == xde_types.leap_bones.xleap_bone_pinky4)
                    {
                        fingersRight[3] = t.transform;
                    }
                }
                else
                {
                    if (t.boneId == xde_types.leap_bones.xleap_bone_plam)
                    {
                        palmLeft = t.transform;
                    }
                    else if (t.boneId == xde_types.leap_bones.xleap_bone_index4)
                    {
                        fingersLeft[0] = t.transform;
                    }
                    else if (t.boneId == xde_types.leap_bones.xleap_bone_middle4)
                    {
                        fingersLeft[1] = t.transform;
                    }
                    else if (t.boneId == xde_types.leap_bones.xleap_bone_ring4)
                    {
                        fingersLeft[2] = t.transform;
                    }
                    else if (t.boneId == xde_types.leap_bones.xleap_bone_pinky4)
                    {
                        fingersLeft[3] = t.transform;
                    }
                }
            }
            // Enable Leap Motion hand
            if (palmLeft != null)
            {
                palmLeft.gameObject.SetActive(true);
            }
            if (palmRight != null)
            {
                palmRight.gameObject.SetActive(true);
            }
            // Both arrays have length 4, so one loop covers both hands.
            for (int i = 0; i < fingersRight.Length; i++)
            {
                if (fingersRight[i] != null)
                {
                    fingersRight[i].gameObject.SetActive(true);
                }
                if (fingersLeft[i] != null)
                {
                    fingersLeft[i].gameObject.SetActive(true);
                }
            }
        }

        void Start()
        {
        }

        void Update()
        {
            // Without permission no scores or events are updated, so the stored scores keep their
            // last values.
            if (!CheckPermission()) return;
            // Compute grasping gesture score from left and right tracked hands (for right hand)
            float currentGraspingRight = 0.0f;
            for (int i = 0; i < fingersRight.Length; i++)
            {
                // Each term is 0 to 180 degrees. A null palm or finger from Awake throws here
                // every frame.
                currentGraspingRight += Vector3.Angle(palmRight.forward, fingersRight[i].forward);
            }
            // Compute grasping gesture score from left and right tracked hands (for right hand)
            currentGraspingRight *= 0.25f;

            // Only a rising edge, from below the threshold last frame to at or above it now,
            // starts the echo.
            if (currentGraspingRight >= this.handGraspingThreshold && graspingRight < handGraspingThreshold)
            {
                echoStartRight = Time.time;
                if (echoDuration <= 0f)
                    onRightHandClosed?.Invoke();
            }

            // Opening clears the echo, so a release during the echo window stops further closed
            // events.
            if (currentGraspingRight < this.handGraspingThreshold && graspingRight >= handGraspingThreshold)
            {
                onRightHandOpened?.Invoke();
                echoStartRight = 0f;
            }

            // Fires the closed event on every frame for echoDuration seconds after the closing
            // edge, even if the hand stays closed.
            if (echoStartRight > 0f && Time.time - echoStartRight < echoDuration)
            {
                onRightHandClosed?.Invoke();
            }
            else
            {
                echoStartRight = 0f;
            }

            this.graspingRight = currentGraspingRight;


            // Compute grasping gesture score from left and right tracked hands (for left hand)
            float currentGraspingLeft = 0.0f;
            // Uses the right array's length as the bound; both arrays hold four entries.
            for (int i = 0; i < fingersRight.Length; i++)
            {
                currentGraspingLeft += Vector3.Angle(palmLeft.forward, fingersLeft[i].forward);
            }
            // Compute grasping gesture score from left and right tracked hands (for left hand)
            currentGraspingLeft *= 0.25f;

            if (currentGraspingLeft >= this.handGraspingThreshold && graspingLeft < handGraspingThreshold)
            {
                echoStartLeft = Time.time;
                if (echoDuration <= 0f)
                    onLeftHandClosed?.Invoke();
            }

            if (currentGraspingLeft < this.handGraspingThreshold && graspingLeft >= handGraspingThreshold)
            {
                onLeftHandOpened?.Invoke();
                echoStartLeft = 0f;
            }

            if (echoStartLeft > 0f && Time.time - echoStartLeft < echoDuration)
            {
                onLeftHandClosed?.Invoke();
            }
            else
            {
                echoStartLeft = 0f;
            }

            // Save for next update
            this.graspingLeft = currentGraspingLeft;

        }

        /// <summary>
        /// Returns the score of the grasping gesture used by the right hand.
        /// </summary>
        /// <returns>A float indicating the average angle between a finger direction and the hand direction</returns>
        public float getRightGraspingScore()
        {
            return graspingRight; // Return the average angle in degrees
        }

        /// <summary>
        /// Returns the score of the grasping gesture used by the left hand.
        /// </summary>
        /// <returns>A float indicating the average angle between a finger direction and the hand direction</returns>
        public float getLeftGraspingScore()
        {
            return graspingLeft; // Return the average angle in degrees
        }

        /// <summary>
        /// Disables every mesh renderers contained by the hand GameObject. Used if we don't want to see
        /// the hands but still want to interact with XDE parts with our hands.
        /// </summary>
        public void DisableMeshRenderers()
        {
            // Deactivates the whole GameObject of each renderer rather than just the renderer, so
            // anything else on that object stops too. Only active children are found.
            foreach (MeshRenderer mr in transform.GetComponentsInChildren<MeshRenderer>())
            {
                mr.gameObject.SetActive(false);
            }
        }

        public void CreateLeapMotionNodesIfNeeded()
        {
            // Generates nodes only when none exist yet, which keeps repeated calls from
            // duplicating them.
            if (transform.GetComponentsInChildren<LeapMotionTransform>(true).Length == 0)
            {
                LeapMotionTransforms nodeGenerator = GetComponent<LeapMotionTransforms>();
                if (nodeGenerator)
                {
                    nodeGenerator.GenerateLeapMotionNodes();
                    foreach (LeapMotionTransform t in transform.GetComponentsInChildren<LeapMotionTransform>(true))
                    { t.gameObject.SetActive(false); }
                }
            }
        }
    }

}
