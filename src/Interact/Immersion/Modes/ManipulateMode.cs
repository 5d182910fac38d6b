/*
 * Implements a laser grab that either ties a rigid body to a position-based manipulator at the hit
 * point, or hands a LaserManipulable object its own scripted attach. Awake must resolve the
 * manipulator before any other call. Enable starts a grab, UpdateDatas moves the grab along the
 * laser from pull or push input, and Disable releases it. The three share m_isGrabbing,
 * m_attachPoint and the two grab lengths. SwitchMode chooses whether the manipulator uses its
 * lever arm, but the laser and drag line visibility only follow that choice at the next Enable.
 */
using Interact.Immersion.Tools;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using UnityEngine.InputSystem;

namespace Interact.Immersion.Modes
{
    /// <summary>
    /// Laser grab that drives a physics manipulator on rigid bodies, or a scripted attach on
    /// LaserManipulable objects. Buttons pull or push along the laser.
    /// </summary>
    public class ManipulateMode : MonoBehaviour, ILaserGrabMode
    {
        /// <summary>
        /// Pushed to the manipulator's tau in Awake and again through the ResponseTime setter.
        /// </summary>
        [Header("Manipulate mode")]
        [Tooltip("Response time in seconds")]
        [SerializeField] private float m_responseTime = .1f;
        /// <summary>
        /// Rate at which pull or push changes the grab length, in world units per second. At 2 and
        /// a deltaTime of 0.02, each frame moves the grab by 0.04.
        /// </summary>
        [SerializeField] private float m_pullSpeed = 2;
        
        [Header("Inputs")]
        [SerializeField] private InputActionReference m_pullLeftInput;
        [SerializeField] private InputActionReference m_pullRightInput;
        [SerializeField] private InputActionReference m_pushLeftInput;
        [SerializeField] private InputActionReference m_pushRightInput;
 
        [SerializeField] private XdePositionBasedManipulator m_manipulator;
        [SerializeField] private LineRenderer m_dragLine;
        [SerializeField] private bool m_canSwitchManipMode;
        [SerializeField] private InputActionReference m_rightManipModeToggle;
        [SerializeField] private InputActionReference m_leftManipModeToggle;
        
        private bool m_isGrabbing;
        private AGrabbable m_grabbedObject;
        private Transform m_attachPoint;
        /// <summary>
        /// Offset of the manipulator device from the controller along the laser. It is zero at grab
        /// time and accumulates the pull and push steps.
        /// </summary>
        private float m_manipulatorGrabLength;
        /// <summary>
        /// Current laser reach while grabbing. It starts at the hit distance and changes by the
        /// same steps as m_manipulatorGrabLength.
        /// </summary>
        private float m_laserGrabLength;

        /// <summary>
        /// Starts as LEVER, the enum's first value. The manipulator's enableLeverArm is only set
        /// when SwitchMode runs.
        /// </summary>
        private ManipMode m_manipMode;
        private bool m_manipModeTogglePressed;

        public bool IsGrabbing => m_isGrabbing;

        public float ResponseTime
        {
            get => m_responseTime;
            set
            {
                m_responseTime = value;
                // The bool cast uses Unity's destroyed-object check, so edits in the editor do
                // nothing while the manipulator is missing.
                if ((bool) m_manipulator)
                {
                    m_manipulator.tau = value;
                    m_manipulator.UpdateTau();
                }
            }
        }

        /// <summary>
        /// Routes inspector edits through the setter so they reach the manipulator.
        /// </summary>
        private void OnValidate()
        {
            ResponseTime = m_responseTime;
        }

        private void Awake()
        {
            if (!m_manipulator)
            {
                // Falls back to a fixed child path under the PlayerInfo. If that lookup fails, the
                // lines below throw.
                m_manipulator = GetComponentInParent<PlayerInfo>()?.transform
                    .Find("Devices/LaserManipulator")
                    ?.GetComponent<XdePositionBasedManipulator>();
            }

            m_manipulator.tau = m_responseTime;
            // Set once here. The ResponseTime setter only changes tau.
            m_manipulator.rotationTau = 50000;
        }

        /// <summary>
        /// Tests the same two cases in the same order as Enable, so a true result means Enable can
        /// attach, if the laser hits this transform.
        /// </summary>
        public bool CanGrab(Transform p_transform)
        {
            if (Utils.GetGrabbable(p_transform, out XdeRigidBody _))
            {
                return true;
            }
            
            if (p_transform.GetComponent<LaserManipulable>() != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// m_isGrabbing is set only after the awaited attach finishes. Until then, a call to
        /// UpdateDatas still treats the mode as idle and keeps the device on the controller.
        /// </summary>
        public async Task<bool> Enable(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            if (p_activeController)
            {
                m_manipulator.device.transform.position = p_activeController.transform.position;
                m_manipulator.device.transform.rotation = p_activeController.transform.rotation;
            }

            if (!m_isGrabbing
                && p_laserPointer.HasHit)
            {
                LaserManipulable l_grabbable = p_laserPointer.CurrentHit.transform.GetComponent<LaserManipulable>();
                // A rigid body takes precedence over a LaserManipulable component on the same hit.
                if ((Utils.GetGrabbable(p_laserPointer.CurrentHit.transform, out XdeRigidBody l_rb)))
                {
                    // A helper transform marks the hit point and is parented to the body so the
                    // grab offset follows it. Disable must destroy it.
                    m_attachPoint = new GameObject("OffsetOnRigidBody").transform;
                    m_attachPoint.position = p_laserPointer.CurrentHit.point;
                    m_attachPoint.localRotation = Quaternion.identity;
                    m_attachPoint.localScale = Vector3.one;
                    // Assigning parent keeps the world position set above, so the helper stays at
                    // the hit point.
                    m_attachPoint.parent = l_rb.transform;

                    bool l_linkedToSoftJoint = Utils.IsLinkedToFreeOrWeldableJoint(l_rb);
                    m_manipulator.autoComputeRotationGains = l_linkedToSoftJoint;
                    // Gains must be updated before attaching, so the attach uses the ones chosen
                    // for the joint type.
                    await m_manipulator.UpdateTauAsync();

                    m_manipulator.offset = new xde.unity.math.Displacement();
                    // Inverse body pose times helper pose gives the helper's pose in the body's
                    // frame. A body at (1,0,0) with no rotation and a hit at (1,0.5,0) give an
                    // offset of (0,0.5,0).
                    xde.unity.math.Displacement offsetOnRigidBody =
                        xde.unity.math.Displacement.FromTransformWorld(l_rb.transform).inverse *
                        xde.unity.math.Displacement.FromTransformWorld(m_attachPoint);
                    
                    await m_manipulator.AttachRigidBodyAsync(l_rb, offsetOnRigidBody);
                }
                else if (l_grabbable != null)
                {
                    m_attachPoint = new GameObject("OffsetOnRigidBody").transform;
                    m_attachPoint.position = p_laserPointer.CurrentHit.point;
                    m_attachPoint.localRotation = Quaternion.identity;
                    m_grabbedObject = l_grabbable;
                    m_attachPoint.parent = m_grabbedObject.transform;
                    m_attachPoint.localScale = Vector3.one;
                
                    // m_grabbedObject is set only in this branch. Disable and UpdateDatas use it
                    // only for LaserManipulable grabs.
                    m_grabbedObject.AttachGrabbableGo(p_laserPointer.CurrentHit.transform.gameObject , m_attachPoint, p_activeController.transform);
                }
                else
                {
                    return false;
                }
                
                m_isGrabbing = true;

                m_laserGrabLength = p_laserPointer.CurrentHit.distance;
                // Caps the laser at the hit so its tip starts on the grabbed point.
                p_laserPointer.MaxLength = m_laserGrabLength;
                // Pulling starts from zero offset. The manipulator device moves by the same amount
                // as the laser length.
                m_manipulatorGrabLength = 0;
                
                // The mode is applied to the renderers only here, at grab time.
                if (m_manipMode == ManipMode.LEVER)
                {
                    p_laserPointer.GetComponent<Renderer>().enabled = true;
                    UpdateDragLine(p_activeController, p_laserPointer);
                }
                else
                {
                    // windshield mode: hide the drag line and the laser
                    m_dragLine.enabled = false;
                    p_laserPointer.GetComponent<Renderer>().enabled = false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The caller cannot await this method. m_isGrabbing is cleared first, so a second call
        /// made before the detach finishes does nothing.
        /// </summary>
        public async void Disable(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            if (m_isGrabbing)
            {
                m_isGrabbing = false;
                
                if (m_grabbedObject != null)
                {
                    m_grabbedObject.DetachGrabbableGo();
                    m_grabbedObject = null;
                }

                // The field is left pointing at the destroyed object. Unity's null check then
                // reports it as null, which UpdateDragLine relies on.
                DestroyImmediate(m_attachPoint.gameObject);
                await m_manipulator.DetachAsync();

                m_manipulatorGrabLength = 0;
                // Resets the laser reach to 10 after release.
                m_laserGrabLength = 10;
                p_laserPointer.MaxLength = m_laserGrabLength;

                p_laserPointer.GetComponent<Renderer>().enabled = true;
                // With m_isGrabbing now false, this only hides the drag line.
                UpdateDragLine(p_activeController, p_laserPointer);
            }
        }

        public void UpdateDatas(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            if (m_isGrabbing)
            {
                float l_rate = 0.0f;
                // Only the inputs on the active controller's side are read, so the other hand's
                // buttons are ignored.
                if (p_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT && m_pullLeftInput.action.ReadValue<float>() > 0.0f)
                {
                    // Pull takes priority over push when both are pressed. A negative rate
                    // shortens both lengths, until the laser length reaches zero.
                    l_rate = -1.0f;
                }
                else if (p_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT && m_pullRightInput.action.ReadValue<float>() > 0.0f)
                {
                    l_rate = -1.0f;
                }
                else if (p_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT && m_pushLeftInput.action.ReadValue<float>() > 0.0f)
                {
                    l_rate = 1.0f;
                }
                else if (p_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT && m_pushRightInput.action.ReadValue<float>() > 0.0f)
                {
                    l_rate = 1.0f;
                }

                // The Max keeps the laser length from going below zero. For example, with a step
                // of -0.04 and a remaining length of 0.03, the step becomes -0.03 and the length
                // ends at 0. Push has no upper limit.
                float l_step = Mathf.Max(l_rate * m_pullSpeed * Time.deltaTime, -m_laserGrabLength);
                m_manipulatorGrabLength += l_step;
                // Both lengths take the same step, so their difference always stays equal to the
                // hit distance recorded at grab time.
                m_laserGrabLength += l_step;
                
                p_laserPointer.MaxLength = m_laserGrabLength;
                
                // The device is pushed along the laser by the accumulated pull or push distance,
                // which drags the attached body.
                m_manipulator.device.transform.position = p_activeController.transform.position + p_laserPointer.transform.forward * m_manipulatorGrabLength;
                m_manipulator.device.transform.rotation = p_activeController.transform.rotation;

                // The laser tip, since MaxLength was just set to m_laserGrabLength. Only a
                // LaserManipulable grab uses it.
                Vector3 l_grabbedTransformPosition =
                    p_activeController.transform.position + p_laserPointer.transform.forward * p_laserPointer.MaxLength;

                if (m_grabbedObject != null)
                {
                    m_grabbedObject.UpdateGrabDatas(l_grabbedTransformPosition, p_activeController.transform);
                }
            }

            // When not grabbing, the device follows the controller exactly, so the next attach
            // starts from the hand.
            if (!m_isGrabbing)
            {
                if (p_activeController)
                {
                    m_manipulator.device.transform.position = p_activeController.transform.position;
                    m_manipulator.device.transform.rotation = p_activeController.transform.rotation;
                }
            }
            
            else if (m_manipMode == ManipMode.LEVER)
            {
                UpdateDragLine(p_activeController, p_laserPointer);
            }
        }

        /// <summary>
        /// Can run mid-grab. It updates the manipulator at once, but the laser renderer and drag
        /// line keep the visibility set by the last Enable.
        /// </summary>
        public void SwitchMode()
        {
            m_manipMode = m_manipMode == ManipMode.LEVER ? ManipMode.WINDSHIELD : ManipMode.LEVER;
            if (m_manipMode == ManipMode.LEVER)
            {
                m_manipulator.enableLeverArm = true;
            }
            else
            {
                m_manipulator.enableLeverArm = false;
            }
            
            // Lets the manipulator apply the new lever-arm setting to its device offset.
            m_manipulator.UpdateDeviceOffset();
        }

        /// <summary>
        /// LEVER shows the drag line and uses the manipulator's lever arm. WINDSHIELD hides the
        /// line and the laser.
        /// </summary>
        private enum ManipMode
        {
            LEVER,
            WINDSHIELD
        };

        private void UpdateDragLine(ActiveControllerTracker p_activeController, LaserPointer p_laserPointer)
        {
            // The line is shown exactly while a grab is active.
            m_dragLine.enabled = m_isGrabbing;

            if (m_isGrabbing && m_attachPoint != null)
            {
                m_dragLine.SetPosition(0, m_attachPoint.position);
                // Runs from the grabbed point to the laser tip. It shows how far the body lags
                // behind the target set by pull and push.
                m_dragLine.SetPosition(1, p_activeController.transform.position + p_laserPointer.transform.forward * m_laserGrabLength);
            }
        }
    }
}
