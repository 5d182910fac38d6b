/*
 * Turns finger contacts, fingertip distances, finger angles or the space bar into debounced
 * hand-closed and hand-opened events. Each Update, when the permission filter allows, clears the
 * per-frame closed flags and computes distances and the averaged angle only if the start or stop
 * mode needs them. CheckIfShouldGrab then latches m_shouldGrab: the start switch can only set it,
 * and the stop switch, which runs second, can only clear it. UpdateGrabbing requires the latched
 * state to persist longer than m_grabTimer or m_ungrabTimer before invoking m_handClosed or
 * m_handOpened, once per transition.
 */
using RalmeTor.Core;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Interact.Immersion
{
    public class HandGrabEvents : MonoBehaviour, IXdePermissionUser
    {
        [SerializeField]
        private GrabbingDetection m_startGrabbingCondition = GrabbingDetection.Collisions;
        /// <summary>
        /// Angle thresholds in degrees, compared against the averaged angle from Update: the
        /// collision-and-angle one feeds CollisionsAndAngles, and the compute-angle one feeds
        /// ComputeAngle start and stop.
        /// </summary>
        [SerializeField]
        private float m_collisionAndAngleGrabThreshold = 70;
        [SerializeField]
        private float m_computeAngleGrabThreshold = 70;
        /// <summary>
        /// Distance hysteresis in world units: fingertips closer than 0.04 start a grab, and
        /// release needs both the tip gap and the palm measure above 0.07.
        /// </summary>
        [SerializeField]
        private float m_grabDistanceThreshold = 0.04f;
        [SerializeField] 
        private float m_ungrabDistanceThreshold = 0.07f;
        /// <summary>
        /// Seconds that m_shouldGrab must stay set (or cleared) before the closed (or opened) event
        /// fires.
        /// </summary>
        [SerializeField]
        private float m_grabTimer = 0.1f;
        [SerializeField]
        private float m_ungrabTimer = 0.1f;
        [SerializeField]
        private bool m_ungrabOnDisable = true;

        /// <summary>
        /// Event to generate when hand get opened. Mainly used to drop a tracked object.
        /// </summary>
        public UnityEvent m_handOpened;

        /// <summary>
        /// Event to generate when hand get closed. Mainly used to grasp a tracked object.
        /// </summary>
        public UnityEvent m_handClosed;

        [SerializeField]
        private GrabbingDetection m_stopGrabbingCondition;

        /// <summary>
        /// Reference manages collision component
        /// </summary>
        public TouchDevice[] m_indexDevices;

        /// <summary>
        /// Reference manages mesh collider component
        /// </summary>
        public TouchDevice[] m_thumbDevices;

        /// <summary>
        /// Used to detect if the hand will go out of the camera's field of view with a device like the "Leap Motion". This param is used to generate an ungrab event 
        /// </summary>
        [Tooltip(
            "Used to detect if the hand will go out of the camera's field of view with a device like the \"Leap Motion\". This param is used to generate an ungrab event")]
        [SerializeField]
        private Transform m_devicePalm;

        /// <summary>
        /// Contains angle calculators between a point on the index and the
        /// base of the hand.
        /// </summary>
        /// <seealso cref="m_computeAngleThumb"/>
        [FormerlySerializedAs("m_computeAngleFinger1")]
        [SerializeField]
        private HandComputeAngle[] m_computeAngleIndex;

        /// <summary>
        /// Contains angle calculators between a point on the thumb and the base
        /// of the hand.
        /// </summary>
        /// <seealso cref="m_computeAngleIndex"/>
        [FormerlySerializedAs("m_computeAngleFinger2")]
        [SerializeField]
        private HandComputeAngle[] m_computeAngleThumb;

        [SerializeField]
        private Transform m_indexTip;
        [SerializeField]
        private Transform m_thumbTip;

        // Internal state attributes
        private bool m_shouldGrab = false;
        /// <summary>
        /// Time accumulated toward the next closed or opened event; each timer resets while the
        /// other direction is active.
        /// </summary>
        private float m_grabTime;
        private float m_unGrabTime;

        /// <summary>
        /// Recomputed from the angles each frame; both stay false when no angle mode is configured.
        /// </summary>
        private bool m_areFingersClosed = false;
        private bool m_areFingersCollidingAndFingersClosed = false;
        /// <summary>
        /// Kept from the last frame they were computed, so they hold earlier values, or 0 before
        /// the first computation, while a tip or palm transform is missing.
        /// </summary>
        private float m_distanceBetweenFingerTips;
        private float m_distanceBetweenIndexAndPalm;

        /// <summary>
        /// m_grabbed and m_ungrabbed make each event fire once per transition; m_ungrabbed starts
        /// false, so with no grab the opened event fires once, about m_ungrabTimer after start.
        /// </summary>
        private bool m_grabbed = false;
        private bool m_ungrabbed = false;
        private IXdePermissionFilter m_permissionFilter;

        /// <summary>
        /// Two fingers count as colliding only when the last touching index device and the last
        /// touching thumb device touch the same object.
        /// </summary>
        private CollisionState IsGrabbingWithCollision(bool p_useOneFinger = true)
        {
            // Takes the last device in array order that touches anything; the implicit Unity bool
            // treats a missing or destroyed device as no object.
            var indexDevice = m_indexDevices.LastOrDefault(p_finger => p_finger.TouchedObject != null);
            var indexGameObject = indexDevice ? indexDevice.TouchedObject : null;

            var thumbDevice = m_thumbDevices.LastOrDefault(p_finger => p_finger.TouchedObject != null);
            var thumbGameObject = thumbDevice ? thumbDevice.TouchedObject : null;

            // Index and thumb on the same object count as two fingers; on different objects the
            // result is one finger.
            if (indexGameObject && indexGameObject == thumbGameObject)
            {
                return CollisionState.TwoFingerAreColliding;
            }

            if (p_useOneFinger && (indexGameObject ? indexGameObject : thumbGameObject))
            {
                return CollisionState.OneFingerIsColliding;
            }
            
            return CollisionState.NoCollision;
        }

        private void Awake()
        {
            UpdatePermission();
        }

        /// <summary>
        /// Forces the hand open: timers and m_grabbed are reset, and m_ungrabbed is set so
        /// UpdateGrabbing does not fire a second opened event. m_shouldGrab is kept, so if it is
        /// still set the closed event fires again m_grabTimer after re-enabling.
        /// </summary>
        private void OnDisable()
        {
            if (m_ungrabOnDisable)
            {
                m_grabTime = 0.0f;
                m_unGrabTime = 0.0f;
                m_grabbed = false;
                m_ungrabbed = true;
                m_handOpened?.Invoke();
            }
        }

        /// <summary>
        /// Used to make the sum between all angles.
        /// </summary>
        /// <param name="p_angles">List of the angles to sum.</param>
        /// <returns>Return sum of all angles.</returns>
        private float AngleSum(HandComputeAngle[] p_angles)
        {
            // Null entries are skipped, and an empty array sums to 0.
            float sum = 0;
            for (int i = 0; i < p_angles.Length; i++)
            {
                if (p_angles[i] != null)
                {
                    sum += p_angles[i].GetAngle();
                }
            }
            return sum;
        }

        /// <summary>
        /// MonoBehavior function called each frame.
        /// </summary>
        void Update()
        {
            if (!CheckPermission())
            {
                return;
            }

            // Cleared each frame so the flags reflect only this frame's angles.
            m_areFingersClosed = false;
            m_areFingersCollidingAndFingersClosed = false;

            // Distances and angles are each computed only when the start or stop mode uses them.
            if (m_startGrabbingCondition == GrabbingDetection.Distance
                || m_startGrabbingCondition == GrabbingDetection.CollisionsAndDistance
                || m_stopGrabbingCondition == GrabbingDetection.Distance
                || m_stopGrabbingCondition == GrabbingDetection.CollisionsAndDistance)
            {
                // Logs on every frame that the transforms stay missing.
                if (m_indexTip == null || m_thumbTip == null || m_devicePalm == null)
                {
                    Debug.LogError($"Hand grab initialization failed: missing required transforms. " +
                        $"IndexTip={(m_indexTip == null ? "missing" : "ok")}, " +
                        $"ThumbTip={(m_thumbTip == null ? "missing" : "ok")}, " +
                        $"DevicePalm={(m_devicePalm == null ? "missing" : "ok")}", this);
                }
                else
                {
                    m_distanceBetweenFingerTips = (m_indexTip.position - m_thumbTip.position).magnitude;
                    m_distanceBetweenIndexAndPalm = (m_indexTip.position - m_devicePalm.position).magnitude;
                }
            }
            if (m_startGrabbingCondition == GrabbingDetection.ComputeAngle
                     || m_startGrabbingCondition == GrabbingDetection.CollisionsAndAngles
                     || m_stopGrabbingCondition == GrabbingDetection.ComputeAngle)
            {
                // Half of the combined sum, not a per-finger mean: index angles 40 and 30 plus a
                // thumb angle of 50 give (70 + 50) / 2 = 60, which stays below the default 70, so
                // both flags stay false.
                float anglesSum = (AngleSum(m_computeAngleIndex) + AngleSum(m_computeAngleThumb)) / 2;
                // Used to open / close hand
                if (anglesSum >= m_computeAngleGrabThreshold)
                {
                    m_areFingersClosed = true;
                }

                if (anglesSum >= m_collisionAndAngleGrabThreshold)
                {
                    m_areFingersCollidingAndFingersClosed = true;
                }
            }

            // The m_shouldGrab decision for this frame must be made before the timers read it.
            CheckIfShouldGrab();
            UpdateGrabbing();
        }

        private void CheckIfShouldGrab()
        {
            // Condition to start grab
            switch (m_startGrabbingCondition)
            {
                case GrabbingDetection.ComputeAngle:
                    if (m_areFingersClosed)
                    {
                        m_shouldGrab = true;
                    }
                    break;
                case GrabbingDetection.Collisions:
                    var collisionState = IsGrabbingWithCollision(true);
                    if (collisionState == CollisionState.TwoFingerAreColliding)
                    {
                        m_shouldGrab = true;
                    }
                    break;
                case GrabbingDetection.Distance:
                    // Either the tips are closer than the threshold or the index tip is within
                    // threshold + 0.04 of the palm; with a threshold of 0.04 that is 0.08.
                    if (m_distanceBetweenFingerTips < m_grabDistanceThreshold
                        || (m_distanceBetweenIndexAndPalm - 0.04f) < m_grabDistanceThreshold)
                    {
                        m_shouldGrab = true;
                    }
                    break;
                case GrabbingDetection.CollisionsAndDistance:
                    var stateDis = IsGrabbingWithCollision(true);
                    // Two fingers on one object grab at once; a single touching finger also needs
                    // the tips within the grab distance.
                    if (stateDis == CollisionState.TwoFingerAreColliding || (stateDis == CollisionState.OneFingerIsColliding && m_distanceBetweenFingerTips < m_grabDistanceThreshold))
                    {
                        m_shouldGrab = true;
                    }
                    break;
                case GrabbingDetection.CollisionsAndAngles:
                    var compareState = IsGrabbingWithCollision(true);
                    // Same as above, but a single finger needs the averaged angle past
                    // m_collisionAndAngleGrabThreshold.
                    if (compareState == CollisionState.TwoFingerAreColliding || (compareState == CollisionState.OneFingerIsColliding && m_areFingersCollidingAndFingersClosed))
                    {
                        m_shouldGrab = true;
                    }
                    break;
                case GrabbingDetection.Keyboard:
                    // Legacy Input Manager: true only on the frame Space goes down, and the latch
                    // holds it until the stop condition clears it.
                    if (Input.GetKeyDown(KeyCode.Space))
                    {
                        m_shouldGrab = true;
                    }
                    break;
                default:
                    // A value not listed here stops the frame with an exception.
                    throw new System.ArgumentOutOfRangeException();
            }

            // Condition to stop grab
            switch (m_stopGrabbingCondition)
            {
                case GrabbingDetection.ComputeAngle:
                    if (!m_areFingersClosed)
                    {
                        m_shouldGrab = false;
                        return;
                    }
                    break;
                case GrabbingDetection.Distance:
                    // Release needs both measures beyond the ungrab threshold, the opposite of the
                    // start test's either-or, so a tip gap between 0.04 and 0.07 keeps its state.
                    if (m_distanceBetweenFingerTips > m_ungrabDistanceThreshold
                        && (m_distanceBetweenIndexAndPalm - 0.04f) > m_ungrabDistanceThreshold)
                    {
                        m_shouldGrab = false;
                        return; 
                    }
                    break;
                case GrabbingDetection.Collisions:
                case GrabbingDetection.CollisionsAndAngles:
                case GrabbingDetection.CollisionsAndDistance:
                {
                    // A collision stop mode only logs each frame and never clears m_shouldGrab, so
                    // once set, a grab stays.
                    Debug.LogError(
                        $"Invalid configuration: Collision-based detection cannot be used for ungrabbing. " +
                        $"Current mode: {m_stopGrabbingCondition}. Use Distance or Keyboard detection instead.", this);
                    return;
                }
                case GrabbingDetection.Keyboard:
                    if (Input.GetKeyUp(KeyCode.Space))
                    {
                        m_shouldGrab = false;
                        return;
                    }
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void UpdateGrabbing(bool p_forceUnGrab = false)
        {
            // Trace with the 0.1 s timer and deltaTime 0.016: the closed event fires on the
            // seventh frame of m_shouldGrab, when m_grabTime reaches 0.112.
            if (m_shouldGrab)
            {
                m_unGrabTime = 0.0f;
                m_ungrabbed = false;
                // Once grabbed, later frames only keep the ungrab side reset until m_shouldGrab
                // clears.
                if (m_grabbed)
                {
                    return;
                }
                m_grabTime += Time.deltaTime;
                if (m_grabTime > m_grabTimer)
                {
                    m_handClosed?.Invoke();
                    m_grabbed = true;
                }
            }
            else
            {
                m_grabTime = 0.0f;
                m_grabbed = false;
                if (m_ungrabbed)
                {
                    return;
                }
                m_unGrabTime += Time.deltaTime;
                if (m_unGrabTime > m_ungrabTimer || p_forceUnGrab)
                {
                    m_handOpened?.Invoke();
                    m_ungrabbed = true;
                }
            }
        }

        /// <summary>
        /// With no filter component, every frame is permitted.
        /// </summary>
        public bool CheckPermission()
        {
            var hasPermission = true;
            if (m_permissionFilter != null)
            {
                hasPermission = m_permissionFilter.HasPermission();
            }
            return hasPermission;
        }

        /// <summary>
        /// Awake calls this once; calling it again re-reads the component on this GameObject.
        /// </summary>
        public void UpdatePermission()
        {
            m_permissionFilter = GetComponent<IXdePermissionFilter>();
        }
    }
}
