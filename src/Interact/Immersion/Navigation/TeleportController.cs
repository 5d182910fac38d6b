/*
 * Lets the user aim a parabolic teleport arc and jump to where it lands, carrying hand and body
 * skeletons and grasped physics bodies along. The toggle inputs switch the arc on and off.
 * Whenever the trajectory reports a change, FindCurveIntersection samples the curve against the
 * optional point-cloud raycast scene and against Unity physics, then keeps the earliest hit as the
 * destination. The arc is marked valid only for walkable, roughly horizontal surfaces. A teleport
 * press from the active controller then takes the physics scene lock, records each skeleton and
 * grasped body relative to the user, moves and turns the user, and replays those relative poses at
 * the new place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using RalmeTor.Core;
using RalmeTor.Hand;
using RalmeTor.Human;
using xde.unity;
using xde.unity.math;
using Interact.Immersion.Tools;
using Interact.Tools;
using RaycastHit = xde.unity.RaycastHit;

namespace Interact.Immersion.Navigation
{

public class TeleportController: MonoBehaviour
{
    [Header("User")] 
    [SerializeField] 
    Transform m_user;

    [SerializeField] 
    Transform m_head;

    [Header("Settings")] 
    [SerializeField] 
    TeleportTrajectory m_trajectory;

    [SerializeField] 
    LayerMask m_obstacleLayer;

    [SerializeField] 
    LayerMask m_walkableLayer;

    [Header("Inputs")] 
    [SerializeField] 
    ActiveControllerTracker m_activeController;

    [SerializeField] 
    InputActionReference m_toggleLeftInput;

    [SerializeField] 
    InputActionReference m_toggleRightInput;

    [SerializeField] 
    InputActionReference m_teleportLeftInput;

    [SerializeField] 
    InputActionReference m_teleportRightInput;

    [Header("Events")] 
    [SerializeField]
    UnityEvent m_onTeleport;

    bool m_isActive;

    /// <summary>
    /// The setter mirrors the flag onto the trajectory component's enabled state, so switching it
    /// off hides the arc; with no trajectory, only the flag changes.
    /// </summary>
    public bool IsActive
    {
        get { return m_isActive; }

        set
        {
            m_isActive = value;
            if (m_trajectory != null)
            {
                m_trajectory.enabled = m_isActive;
            }
        }
    }

    Vector3 m_destinationPosition;
    float m_destinationRotation;

    bool m_foundPointCloud = false;
    /// <summary>
    /// Pairs HideAvatar with ShowAvatar, so the renderer list is captured once per hide and only
    /// the renderers this code hid are re-enabled.
    /// </summary>
    bool m_avatarDisabled = false;
    List<Renderer> m_avatarRenderers;
    List<XdeGraspManipulator> m_graspManipulators = new List<XdeGraspManipulator>();
    /// <summary>
    /// Poses in the user's frame, index-aligned with m_skeletons.
    /// </summary>
    List<Displacement> m_previousHandsPosition = new List<Displacement>();
    /// <summary>
    /// Poses in the user's frame, index-aligned with m_graspBodies, with identity for manipulators
    /// holding nothing.
    /// </summary>
    List<Displacement> m_previousTargetBodiesPosition = new List<Displacement>();
    List<XdeBody> m_graspBodies = new List<XdeBody>();
    List<XdeSkeleton> m_skeletons = new List<XdeSkeleton>();
    /// <summary>
    /// The trajectory's MaxHeight as it was on enable. StartRay adds the user's height to it, and
    /// OnDisable restores it.
    /// </summary>
    float m_baseMaxHeight;

    OctopclRaycastScene m_scenePcl;
    XdeScene m_xdeScene = null;
    void Awake()
    {
        m_xdeScene = Interact.Simulation.InteractPhysicsManager.Instance.XdeScene;
        // The point-cloud raycast scene is optional; when it is absent, only physics linecasts
        // find hits.
        if (Interact.Simulation.InteractPhysicsManager.Instance.RaycastScene != null)
        {
            m_scenePcl = Interact.Simulation.InteractPhysicsManager.Instance.RaycastScene;
        }
    }

    void OnEnable()
    {
        // Example: with a base of 2 and the user at y = 5, StartRay sets MaxHeight to 7, and
        // OnDisable puts back 2.
        m_baseMaxHeight = m_trajectory.MaxHeight;

        XdeFullBody l_fullBody = m_user.GetComponentInChildren<XdeFullBody>();
        if (l_fullBody != null)
        {
            m_skeletons.Add(l_fullBody);
        }

        // The full body is added first, then the hands; GetAllPhysicalBodies and
        // TeleportPhysicalBodies rely on this same index order.
        foreach(XdeParametricHand l_hand in m_user.GetComponentsInChildren<XdeParametricHand>())
        {
            m_skeletons.Add(l_hand);
        }

        m_trajectory.TrajectoryChanged += UpdateCurrentPosition;

        // Each enable starts with the arc off.
        IsActive = false;

        m_toggleLeftInput.action.performed += ToggleLeftRay;
        m_toggleRightInput.action.performed += ToggleRightRay;
        m_teleportLeftInput.action.performed += TeleportLeft;
        m_teleportRightInput.action.performed += TeleportRight;

        OctopclTree octopclTree = FindAnyObjectByType<OctopclTree>();
        OctopclTreeServer octopclServer = FindAnyObjectByType<OctopclTreeServer>();

        // The point-cloud server starts only if the raycast scene exists and an octree or octree
        // server object is in the scene.
        if (m_scenePcl != null && (octopclTree != null || octopclServer != null))
        {
            m_scenePcl.StartServer();
        }

        m_graspManipulators = m_user.GetComponentsInChildren<XdeGraspManipulator>().ToList();

        // Throws if no parent has a NavigationController. Each strategy change switches the arc
        // off.
        GetComponentInParent<NavigationController>().OnNavigationChanged += StopRay;
    }

    void OnDisable()
    {
        m_trajectory.MaxHeight = m_baseMaxHeight;
        // Cleared so that re-enabling does not add the same skeletons twice.
        m_skeletons.Clear();
        m_toggleLeftInput.action.performed -= ToggleLeftRay;
        m_toggleRightInput.action.performed -= ToggleRightRay;
        m_teleportLeftInput.action.performed -= TeleportLeft;
        m_teleportRightInput.action.performed -= TeleportRight;
    }

    void UpdateCurrentPosition(TeleportTrajectory p_trajectory)
    {
        FindCurveIntersection();
    }

    void FindCurveIntersection()
    {
        var l_p0 = m_trajectory.transform.position;
        var l_p1 = l_p0;

        // A Parabolic Curve has an acceleration and a velocity
        var l_v = m_trajectory.ComputeVelocity();

        var l_normal = Vector3.up;

        // Checks if collision happens on walkable surface 
        bool l_isWalkable = false;
        // Reset to 20 before every search. SetDestination later shortens it to the hit time; with
        // no hit, it stays 20.
        m_trajectory.Duration = 20f;

        UniversalRaycastHit? l_hit = null;

        // Starts at the full duration and only decreases, so the point-cloud hit with the earliest
        // sample time wins.
        float l_pictureDuration = m_trajectory.Duration;
        if (m_scenePcl != null)
        {
            List<Vector3> l_points = new List<Vector3>();
            List<float> l_times = new List<float>();
            // First step: find all intersections with octotree
            for (float l_t = 0; l_t < 20f; l_t += m_trajectory.Timestep)
            {
                var l_p = TeleportTrajectory.ParabolicCurve(l_p0, l_v, TeleportTrajectory.Acceleration, l_t);
                l_points.Add(l_p);
                l_times.Add(l_t);
            }

            RaycastHit[] l_pclIntersections = m_scenePcl.Raycast(gameObject.GetInstanceID(), l_points.ToArray(), Mathf.Infinity);
            if (l_pclIntersections.Length > 0)
            {
                // For all the possible collision with the octotree
                RaycastHit? l_selectedHit = null;
                foreach (RaycastHit l_pclIntersection in l_pclIntersections)
                {
                    var l_hitPoint = l_pclIntersection.point;
                    // Each hit is matched to the first sample within 0.5 units, and that sample's
                    // time becomes the hit's time; hits farther than that from every sample are
                    // ignored.
                    int l_index = l_points.FindIndex(p_point => Vector3.Distance(l_hitPoint, p_point) <= 0.5);

                    // On est assez proche
                    if (l_index >= 0)
                    {
                        // The comparison is strict, so of two hits at the same sample time, the
                        // first one is kept.
                        if (l_times[l_index] < l_pictureDuration)
                        {
                            l_selectedHit = l_pclIntersection;
                            l_pictureDuration = l_times[l_index];
                        }
                    }
                }

                if (l_selectedHit != null)
                {
                    l_hit = new UniversalRaycastHit
                    {
                        point = l_selectedHit.Value.point,
                        normal = l_selectedHit.Value.normal,
                        transform = l_selectedHit.Value.transform
                    };
                }
            }
        }

        UniversalRaycastHit? l_worldHit = null;
        float l_worldDuration = m_trajectory.Duration;
        // Linecasts each segment from the previous sample to the current one; the first segment,
        // at t = 0, has zero length.
        for (float l_t = 0; l_t < m_trajectory.Duration; l_t += m_trajectory.Timestep)
        {
            // Update parabolic curve
            var l_p = TeleportTrajectory.ParabolicCurve(l_p0, l_v, TeleportTrajectory.Acceleration, l_t);
            if (Physics.Linecast(l_p1, l_p, out UnityEngine.RaycastHit l_physicsHit, m_obstacleLayer | m_walkableLayer))
            {
                l_worldHit = new UniversalRaycastHit
                {
                    point = l_physicsHit.point,
                    normal = l_physicsHit.normal,
                    transform = l_physicsHit.transform
                };
                // The time of the sample that ends the hitting segment, comparable with the
                // point-cloud sample times.
                l_worldDuration = l_t;
                break;
            }

            l_p1 = l_p;
        }

        UniversalRaycastHit? l_ralmeTorhit = null;
        var l_duration = m_trajectory.Duration;
        if (l_worldHit != null && l_hit != null)
        {
            // The earlier hit wins, and a tie goes to the point-cloud hit. Example: world 1.2 and
            // cloud 0.9 give the cloud hit with duration 0.9.
            l_duration = l_worldDuration < l_pictureDuration ? l_worldDuration : l_pictureDuration;
            l_ralmeTorhit = l_worldDuration < l_pictureDuration ? l_worldHit : l_hit;
        }
        else if (l_worldHit != null)
        {
            l_duration = l_worldDuration;
            l_ralmeTorhit = l_worldHit;
        }
        else if (l_hit != null)
        {
            l_duration = l_pictureDuration;
            l_ralmeTorhit = l_hit;
        }

        if (l_ralmeTorhit != null)
        {
            // The destination heading is the head's current yaw, so the user keeps the facing they
            // had while aiming.
            SetDestination(l_ralmeTorhit.Value.point, m_head.transform.rotation.eulerAngles.y, l_duration);
            // Tests the hit object's layer bit against the walkable mask; layer 8 gives 1 << 8 =
            // 256, which is ANDed with the mask.
            l_isWalkable = ((1 << l_ralmeTorhit.Value.transform.gameObject.layer) & m_walkableLayer.value) != 0;
            l_normal = l_ralmeTorhit.Value.normal;
        }

        // 5. Update trajectory
        m_trajectory.UpdateCurve();

        var l_angleToGround = Vector3.Angle(l_normal, Vector3.up);
        // Valid only when the surface is walkable and its normal is within 45° of straight up or
        // down. A 30° slope passes, a 90° wall fails, and no hit leaves the arc invalid.
        m_trajectory.IsValid = l_isWalkable && (l_angleToGround <= 45 || l_angleToGround >= 135);
        m_trajectory.PadOrientation = l_normal;
    }

    void SetDestination(Vector3 p_destinationPosition, float p_destinationRotation, float p_time)
    {
        m_destinationPosition = p_destinationPosition;
        m_destinationRotation = p_destinationRotation;
        m_trajectory.Duration = p_time;
        // Gives the trajectory the hit point as the end of its drawn curve.
        m_trajectory.m_destination = p_destinationPosition;
    }

    void ToggleLeftRay(InputAction.CallbackContext p_callbackContext)
    {
        ToggleRay();
    }

    void ToggleRightRay(InputAction.CallbackContext p_callbackContext)
    {
        ToggleRay();
    }

    void ToggleRay()
    {
        if (!IsActive)
        {
            StartRay();
        }
        else
        {
            StopRay();
        }
    }

    void StartRay()
    {
        // Makes the arc's height limit relative to the user's current height.
        m_trajectory.MaxHeight = m_user.position.y + m_baseMaxHeight;
        IsActive = true;
    }

    void StopRay()
    {
        IsActive = false;
    }

    void Turn(float p_rotation)
    {
        m_user.RotateAround(m_head.position, Vector3.up, p_rotation);
    }
    
    /// <summary>
    /// Only the controller the tracker reports as active triggers a teleport, so a press on the
    /// other hand is ignored.
    /// </summary>
    async void TeleportLeft(InputAction.CallbackContext p_callbackContext)
    {
        if(m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT)
        {
            await Teleport();
        }
    }

    async void TeleportRight(InputAction.CallbackContext p_callbackContext)
    {
        if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT)
        {
            await Teleport();
        }
    }

    void HideAvatar()
    {
        if (!m_avatarDisabled)
        {
            m_avatarDisabled = true;
            // Only renderers that are currently enabled are captured, so ones hidden for other
            // reasons stay hidden after ShowAvatar.
            m_avatarRenderers = m_user.GetComponentsInChildren<Renderer>().Where(p_x => p_x.enabled).ToList();
            foreach (Renderer l_renderer in m_avatarRenderers)
            {
                l_renderer.enabled = false;
            }
        }
    }
    
    void ShowAvatar()
    {
        if (m_avatarDisabled)
        {
            foreach (Renderer l_renderer in m_avatarRenderers)
            {
                // Unity's null check skips renderers destroyed while hidden.
                if (l_renderer)
                {
                    l_renderer.enabled = true;
                }
            }

            m_avatarDisabled = false;
        }
    }

    void GetAllPhysicalBodies()
    {
        foreach (XdeGraspManipulator l_manipulator in m_graspManipulators)
        {
            // Auto-detach is turned off so grasps hold while bodies move; Teleport turns it back
            // on after its final delay.
            l_manipulator.autoDetach = false;
        }

        m_previousHandsPosition.Clear();
        
        foreach (XdeSkeleton l_xdeSkeleton in m_skeletons)
        {
            // Stores inverse(user) × joint, the skeleton's free-joint pose in the user's frame;
            // this throws if a skeleton has no XdeFreeJoint child.
            m_previousHandsPosition.Add(Displacement.FromTransformWorld(m_user.transform).inverse * Displacement.FromTransformWorld(l_xdeSkeleton.GetComponentInChildren<XdeFreeJoint>().transform));
        }
        
        var l_grasps = m_user.GetComponentsInChildren<XdeGraspManipulator>();
        
        // Rebuilt on every teleport, with one entry per manipulator, null when it holds nothing,
        // so indices follow manipulator order.
        m_graspBodies = new();
        m_previousTargetBodiesPosition = new();

        foreach (XdeGraspManipulator l_manipulator in l_grasps)
        {
            if (l_manipulator.AttachedRigidBody != null)
            {
                m_previousTargetBodiesPosition.Add(Displacement.FromTransformWorld(m_user.transform).inverse * Displacement.FromTransformWorld(l_manipulator.AttachedRigidBody.transform));
                    
                m_graspBodies.Add(l_manipulator.AttachedRigidBody);
            }
            else
            {
                m_previousTargetBodiesPosition.Add(Displacement.identity);
                m_graspBodies.Add(null);
            }
        }
    }

    async Task TeleportPhysicalBodies()
    {
        // Math.Min keeps the loop inside both lists if their counts differ.
        for (int l_i = 0; l_i < Math.Min(m_skeletons.Count, m_previousHandsPosition.Count); l_i++)
        {
            await m_skeletons[l_i].UpdateSkeletonPositionAsync();
            // The user's new pose × the stored relative pose puts the joint at the same offset
            // from the user as before.
            await m_skeletons[l_i].GetComponentInChildren<XdeFreeJoint>().SetPositionAsync(Displacement.FromTransformWorld(m_user.transform) * m_previousHandsPosition[l_i]);
        }
        
        for (int i = 0; i < m_graspBodies.Count; i++)
        {
            if (m_graspBodies[i] != null)
            {
                var l_finalPosition = Displacement.FromTransformWorld(m_user.transform) * m_previousTargetBodiesPosition[i];
                // A weldable joint takes precedence over a free joint; a body with neither is not
                // moved.
                if (m_graspBodies[i].GetComponent<XdeWeldableJoint>() != null)
                {
                    await m_graspBodies[i].GetComponent<XdeWeldableJoint>().SetPositionAsync(l_finalPosition);
                }
                else if (m_graspBodies[i].GetComponent<XdeFreeJoint>() != null)
                {
                    await m_graspBodies[i].GetComponent<XdeFreeJoint>().SetPositionAsync(l_finalPosition);
                }
            }
        }
    }

    /// <summary>
    /// Moves the rig so the head, not the rig origin, ends up over the destination horizontally,
    /// while the rig's y becomes the destination's y. Example: rig (0,0,0), head (0.3,1.7,0.2) and
    /// destination (5,1,5) move the rig to (4.7,1,4.8), putting the head at (5,2.7,5).
    /// </summary>
    void WarpVRPlayer()
    {
        // Get the position offset
        var l_positionOffset = m_user.transform.position + (m_destinationPosition - m_head.position);
        // Get the rotation angle
        var l_angleOffset = m_destinationRotation;
        // Warp the VR Player at same position 
        m_user.transform.position = new Vector3(l_positionOffset.x, m_destinationPosition.y, l_positionOffset.z);
        // Rotate the VR player 
        m_user.transform.RotateAround(m_head.position, Vector3.up, l_angleOffset - m_head.eulerAngles.y);
    }

    async Task Teleport()
    {
        // Returns silently when the arc is off or the target is invalid.
        if (!IsActive || !m_trajectory.IsValid)
        {
            return;
        }
        
        HideAvatar();
        
        // Lock to make sure no Update is currently running by the engine
        await m_xdeScene.AcquireLock();
        
        // Poses are captured after the lock is taken, so they cannot change between capture and
        // replay.
        GetAllPhysicalBodies();

        // Turn first rotates by the stored yaw d, making the head yaw h + d. WarpVRPlayer then
        // rotates by d − (h + d), so the final head yaw is d.
        Turn(m_destinationRotation);
        WarpVRPlayer();

        StopRay();
        
        await TeleportPhysicalBodies();

        // The lock is released only after every skeleton and body has been placed, and the avatar
        // is shown only after that.
        await m_xdeScene.ReleaseLock();
        
        ShowAvatar();
        
        m_onTeleport?.Invoke(); 

        // Auto-detach comes back only after this 500 ms wait, so grasps stay held through the
        // first half second after arrival.
        await Task.Delay(500);

        foreach (XdeGraspManipulator l_manipulator in m_graspManipulators)
        {
            l_manipulator.autoDetach = true;
        }
    }
}
}
