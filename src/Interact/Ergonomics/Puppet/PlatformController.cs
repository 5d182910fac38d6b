/*
 * Moves a platform under a puppet's targets and hands it over to laser grabs. Each frame Update
 * puts the platform under the followed target, using its horizontal position and yaw, unless
 * either grabbable behaviour is held or follow mode is off. Grab events switch follow mode, which
 * turns the skeleton's colliders, the target meshes' visibility and the manipulator attachment on
 * or off together. Releasing the snappable starts an async sequence: it disables interaction,
 * waits for the target to catch up, eases the platform into place if the target has not arrived,
 * and then restores interaction and follow mode.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interact.Immersion;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Human;

#nullable enable

namespace Interact.Ergonomics.Puppet
{
    internal class PlatformController : MonoBehaviour
    {
        /// <summary>
        /// Called when platform is grabbed.
        /// The Transform argument is the one of the grabbed behaviour.
        /// </summary>
        public Action<Transform>? PlatformGrabbed;
        /// <summary>
        /// Raised with no argument when either grabbable is released, before follow mode is
        /// recomputed.
        /// </summary>
        public Action? PlatformUngrabbed;
        /// <summary>
        /// Raised with false while the platform settles after a snap release, and with true once it
        /// is back under the target.
        /// </summary>
        public event Action<bool>? PlatformEnabled;
        /// <summary>
        /// Horizontal distance, in world units, within which the target counts as being on the
        /// platform.
        /// </summary>
        private const float POSITION_TOLERANCE = 0.01F;

        [Header("Follow")]
        [SerializeField] private Transform m_targetToFollow;

        /// <summary>
        /// Stays true in this class, so following always pins the platform's height to the bottom
        /// of the target meshes.
        /// </summary>
        private bool m_yFollow = true;
        /// <summary>
        /// Cleared while a grabbable holds the platform; Update only follows the target while this
        /// is set.
        /// </summary>
        private bool m_followTarget = true;

        [SerializeField] private GameObject m_targetMeshes;

        [Header("Manipulate")]
        [SerializeField] private XdePositionBasedManipulator m_manipulator;

        [Tooltip("in milliseconds")]
        [SerializeField] private float m_catchupTimeout;

        [Tooltip("in milliseconds")]
        [SerializeField] private float m_replacePlatformDuration;

        [Header("Grabbables behaviours")]
        [SerializeField] private LaserRotatable m_rotatable;
        [SerializeField] private LaserSnappable m_snappable;

        private float m_initialZControllerRotation;

        private XdeSkeletonController m_skeleton;
        private MeshRenderer[] m_targetRenderers = null!;

        private Transform m_plateform = null!;
        private Collider[] m_collider = null!;

        #region Unity Methods

        /// <summary>
        /// The skeleton is looked up among the children of this object's parent, and the stored
        /// colliders belong to the skeleton, not to the platform; both lookups must succeed before
        /// the grab handlers use them.
        /// </summary>
        protected void Awake()
        {
            m_skeleton = transform.parent.GetComponentInChildren<XdeSkeletonController>();
            m_targetRenderers = GetPuppetTargetsRenderers();
            m_plateform = transform;
            m_collider = m_skeleton.GetComponentsInChildren<Collider>();
        }

        /// <summary>
        /// These subscriptions are paired with the ones removed in OnDisable, so a disabled
        /// controller does not react to grabs.
        /// </summary>
        protected void OnEnable()
        {
            m_rotatable.GrabStarted += OnRotationStart;
            m_rotatable.GrabStopped += OnRotationStop;
            m_snappable.GrabStarted += OnSnapStart;
            m_snappable.GrabStopped += OnSnapStop;
        }

        protected void OnDisable()
        {
            m_rotatable.GrabStarted -= OnRotationStart;
            m_rotatable.GrabStopped -= OnRotationStop;
            m_snappable.GrabStarted -= OnSnapStart;
            m_snappable.GrabStopped -= OnSnapStop;

        }

        public void Update()
        {
            // The platform follows only when a target is assigned, neither behaviour is grabbed
            // and follow mode is on; otherwise it stays where the grab left it.
            FollowTarget(m_targetToFollow != null &&
                         !m_snappable.IsGrabbed &&
                         !m_rotatable.IsGrabbed &&
                         m_followTarget);
        }

        #endregion Unity Methods

        #region Events Methods

        private void OnRotationStart()
        {
            PlatformGrabbed?.Invoke(m_rotatable.transform);
            // Follow mode takes the grab state read at this moment, so it turns off only if
            // IsGrabbed is already true when the event fires.
            EnableFollowMode(!m_rotatable.IsGrabbed);
        }

        private void OnRotationStop()
        {
            PlatformUngrabbed?.Invoke();
            EnableFollowMode(!m_rotatable.IsGrabbed);
        }

        private void OnSnapStart()
        {
            PlatformGrabbed?.Invoke(m_snappable.transform);
            EnableFollowMode(!m_snappable.IsGrabbed);
        }

        /// <summary>
        /// Interaction stays off for the whole await, so no new grab can start while the platform
        /// is moved back; follow mode is restored last, once the platform sits under the target.
        /// </summary>
        private async void OnSnapStop()
        {
            PlatformUngrabbed?.Invoke();
            EnablePlatform(false);
            await WaitPlatformOnTargetAsync();
            EnablePlatform(true);
            EnableFollowMode(!m_snappable.IsGrabbed);
        }

        #endregion Events Methods

        #region Platform Behaviour

        /// <summary>
        /// Passing true turns following on, enables the skeleton colliders, shows the target meshes
        /// and detaches the manipulator; passing false reverses all four and attaches the
        /// manipulator.
        /// </summary>
        private void EnableFollowMode(bool p_value)
        {
            m_followTarget = p_value;
            EnableColliders(p_value);
            DisplayPuppetTargets(p_value);

            if (p_value) m_manipulator.Detach();
            else m_manipulator.Attach();
        }

        private void FollowTarget(bool p_enable)
        {
            if (p_enable)
            {
                GetPositionAndOrientation(out var newPosition, out var newOrientation);

                if (m_yFollow)
                {
                    // Replacing y with the lowest point of all target mesh bounds puts the
                    // platform at the feet: meshes spanning y 0.05 to 1.8 place it at 0.05.
                    newPosition.y = GetBounds(m_targetMeshes).min.y;
                }

                m_plateform.SetPositionAndRotation(newPosition, newOrientation);
            }
        }

        private async Task WaitPlatformOnTargetAsync()
        {
            // The catch-up wait ends early once the target is within tolerance. If the target is
            // still off after the timeout, the platform is eased over; otherwise it jumps to the
            // target's horizontal position and yaw.
            await WaitForTargetToCatchupAsync();

            if (!IsTargetOnPlatformXY())
            {
                await ForcePlatformOnTargetAsync(m_replacePlatformDuration / 1000f);
            }
            else
            {
                GetPositionAndOrientation(out var newWorlPosition, out var newWorldRotation);
                m_plateform.SetPositionAndRotation(newWorlPosition, newWorldRotation);
            }
        }
        #endregion Platform Behaviour

        /// <summary>
        /// Polls every 10 ms by counting its own steps rather than measuring real time. With
        /// m_catchupTimeout set to 500 it waits at most 51 times, roughly half a second. A timeout
        /// of zero still allows one wait, and a negative one allows none.
        /// </summary>
        async Task WaitForTargetToCatchupAsync()
        {
            for (var l_timer = 0; !IsTargetOnPlatformXY() && l_timer <= m_catchupTimeout; l_timer += 10)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(10));
            }
        }

        /// <summary>
        /// p_time is in seconds, because the caller divides the millisecond setting by 1000. The
        /// goal keeps the platform's current height unless that height is above the lowest
        /// target-mesh point, in which case it drops to that point; it never rises. If p_time is
        /// zero or less the loop is skipped and the last line places the platform at once.
        /// </summary>
        private async Task ForcePlatformOnTargetAsync(float p_time)
        {
            GetPositionAndOrientation(out Vector3 l_newWorlPosition, out Quaternion l_newWorldRotation);

            //Get Y pos of feet targets
            var l_targetBounds = GetBounds(m_targetMeshes);

            var l_minY = l_targetBounds.min.y;

            if (l_newWorlPosition.y > l_minY)
            {
                l_newWorlPosition.y = l_minY;
            }

            float l_elapsedTime = 0;

            Vector3 l_startPosition = m_plateform.position;

            Quaternion l_startRotation = m_plateform.rotation;

            while (l_elapsedTime < p_time)
            {
                float l_t = l_elapsedTime / p_time;

                // SmoothStep eases in and out: at halfway t stays 0.5, while at a quarter of the
                // way 0.25 becomes about 0.156.
                l_t = Mathf.SmoothStep(0f, 1f, l_t);

                var newPosition = Vector3.Lerp(l_startPosition, l_newWorlPosition, l_t);

                var newOrientation = Quaternion.Slerp(l_startRotation, l_newWorldRotation, l_t);

                m_plateform.SetPositionAndRotation(newPosition, newOrientation);

                l_elapsedTime += Time.deltaTime;

                // Lets Unity run between steps, which is what advances the elapsed time built from
                // Time.deltaTime.
                await Task.Yield();
            }

            // Places the platform exactly on the goal, since the last eased step stops short of t
            // = 1.
            m_plateform.SetPositionAndRotation(l_newWorlPosition, l_newWorldRotation);
        }

        /// <summary>
        /// The position takes the target's x and z but keeps the platform's own y. The orientation
        /// keeps only the yaw of the target's local rotation, expressed in world space through the
        /// rotation of the platform's parent, so a tilted or rolled target never tilts the
        /// platform.
        /// </summary>
        private void GetPositionAndOrientation(out Vector3 p_position, out Quaternion p_orientation)
        {
            p_position = new Vector3(m_targetToFollow.position.x, m_plateform.position.y, m_targetToFollow.position.z);

            var l_orientation = m_targetToFollow.localRotation.eulerAngles;

            l_orientation.x = 0;

            l_orientation.z = 0;
            
            p_orientation = m_plateform.parent.rotation * Quaternion.Euler(l_orientation);
        }

        private bool IsTargetOnPlatformXY()
        {
            // Copying the target's y into the platform point makes the distance purely horizontal:
            // a platform at (1,0,1) and a target at (1.005,2,1) are 0.005 apart, which is within
            // tolerance.
            var l_platformPosition = new Vector3(m_plateform.position.x, m_targetToFollow.position.y, m_plateform.position.z);

            return Math.Abs(Vector3.Distance(l_platformPosition, m_targetToFollow.position)) <= POSITION_TOLERANCE;
        }

        private void DisplayPuppetTargets(bool p_value)
        {
            foreach (MeshRenderer l_renderer in m_targetRenderers)
            {
                l_renderer.enabled = p_value;
            }
        }

        private void EnablePlatform(bool p_value)
        {
            m_snappable.Interactable = p_value;
            m_rotatable.Interactable = p_value;
            PlatformEnabled?.Invoke(p_value);
        }

        private void EnableColliders(bool p_value)
        {
            foreach (var collider in m_collider)
            {
                collider.enabled = p_value;
            }
        }

        private MeshRenderer[] GetPuppetTargetsRenderers()
        {
            List<MeshRenderer> l_renderer = new List<MeshRenderer>();

            foreach (var l_target in m_skeleton.targets)
            {
                // Each skeleton target's position transform contributes every MeshRenderer below
                // it; follow mode shows and hides these renderers.
                l_renderer.AddRange(l_target.position.GetComponentsInChildren<MeshRenderer>());
            }

            return l_renderer.ToArray();
        }

        private Bounds GetBounds(GameObject p_object)
        {
            Renderer[] l_renderers = p_object.GetComponentsInChildren<Renderer>();

            // With no renderers, the method returns a zero-size box at the platform's position, so
            // callers still read a min.y, which is then the platform's own height.
            if (l_renderers.Length == 0)
                return new Bounds(transform.position, Vector3.zero);

            // Starting from the first renderer's bounds rather than a default Bounds keeps the
            // world origin out of the union; encapsulating the first renderer again changes
            // nothing.
            Bounds l_bounds = l_renderers[0].bounds;
            foreach (Renderer r in l_renderers)
            {
                l_bounds.Encapsulate(r.bounds);
            }
            return l_bounds;
        }
    }
}
