using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace RalmeTor.Core
{
    /// <summary>
    /// A pose device given by this object's own transform (e.g. a camera moved by the desktop
    /// navigation); like the other devices without client component here, it is not sent to the
    /// server as a device.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde Transform")]
    public class XdeTransform : XdePositionDevice
    {
        public override IUnityComponent UnityComponent => null;
    }

    /// <summary>
    /// A body, flystick or finger tracked by an ART system (through the ART server).
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde ART")]
    public class XdeART : XdePositionDevice
    {
        public xde_types.art_device type;
        [Tooltip("Tracked body id")]
        public int bodyId;
        [Tooltip("Hand id (finger tracking)")]
        public int handId;
        [Tooltip("Finger id (finger tracking)")]
        public int fingerId;

        public override IUnityComponent UnityComponent => null;
    }

    /// <summary>
    /// A rigid body tracked by an Optitrack system (through the Optitrack server).
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde Optitrack Device")]
    public class XdeOptitrackDevice : XdePositionDevice
    {
        [Tooltip("Tracked body id")]
        public int bodyId;

        public override IUnityComponent UnityComponent => null;
    }

    /// <summary>
    /// A tracker or controller of an OpenVR system, chosen by its index or by its role name.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde OpenVR Device")]
    public class XdeOpenVRDevice : XdePositionDevice
    {
        public xde_types.openvr_device type;
        public int trackerId;
        public string trackerRole;

        public override IUnityComponent UnityComponent => null;
    }

    /// <summary>
    /// A velocity device whose velocity is written by a script (e.g. XdeCustomKeyboard) and sent
    /// to the server's device, which the velocity-based manipulators given it follow.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde Velocity Provider")]
    public class XdeVelocityProvider : XdeVelocityDevice
    {
        [ReadOnly] public Twist velocity;

        [Inject]
        private UCVelocityProvider m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent => m_component;

        /// <summary>
        /// Sends the velocity once per frame, after the scripts' Update wrote it.
        /// </summary>
        void LateUpdate()
        {
            m_component?.Write();
        }

        public void WriteVelocity(Twist value)
        {
            velocity = value;
        }
    }

    /// <summary>
    /// Drives the velocity provider of this object from input axes: three translation axes and
    /// three rotation axes (an empty name is no input), scaled by the speeds.
    /// </summary>
    [RequireComponent(typeof(XdeVelocityProvider))]
    [AddComponentMenu("XDE/Devices/Xde Velocity Input")]
    public class XdeVelocityInput : MonoBehaviour
    {
        public string[] translationAxes = { "Horizontal", "", "Vertical" };
        public string[] rotationAxes = { "", "", "" };
        [Tooltip("m/s at full axis")]
        public float linearSpeed = 0.1f;
        [Tooltip("rad/s at full axis")]
        public float angularSpeed = 0.5f;

        private XdeVelocityProvider m_provider;

        private void Awake()
        {
            m_provider = GetComponent<XdeVelocityProvider>();
        }

        private static Vector3 Read(string[] axes)
        {
            var v = Vector3.zero;
            for (int i = 0; i < 3 && i < axes.Length; i++)
                if (!string.IsNullOrEmpty(axes[i]))
                    v[i] = Input.GetAxis(axes[i]);
            return v;
        }

        private void Update()
        {
            if (m_provider != null)
                m_provider.WriteVelocity(new Twist(angularSpeed * Read(rotationAxes), linearSpeed * Read(translationAxes)));
        }
    }

    /// <summary>
    /// A skeleton device whose bones follow the given tracker transforms (sent to the server's device each frame).
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde Transform Skeleton Device")]
    public class XdeTransformSkeletonDevice : XdeSkeletonDevice
    {
        public List<Transform> trackers = new List<Transform>();

        [Inject]
        private UCTransformSkeletonDevice m_transformComponent;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_transformComponent.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent => m_transformComponent;

        /// <summary>
        /// Sends the trackers' poses once per frame, after the scripts' Update moved them.
        /// </summary>
        void LateUpdate()
        {
            m_transformComponent?.Write();
        }
    }

    /// <summary>
    /// A hand tracked through OpenXR; the events tell when the tracking is acquired and lost.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde OpenXR Hand Device")]
    public class XdeOpenXRHandDevice : XdeSkeletonDevice
    {
        public event Action onTrackingAcquired;
        public event Action onTrackingLost;

        private bool m_tracked;

        public bool IsTracked
        {
            get { return m_tracked; }
            set
            {
                if (value == m_tracked)
                    return;
                m_tracked = value;
                if (value)
                    onTrackingAcquired?.Invoke();
                else
                    onTrackingLost?.Invoke();
            }
        }
    }

    /// <summary>
    /// The adapter of a device component that gives its own device id (haptic arms, skeleton
    /// devices).
    /// </summary>
    public interface IDeviceComponent
    {
        long GetDeviceId();
    }
}

namespace RalmeTor.Core.Device
{
    /// <summary>
    /// Poses this object from an ART tracked body (or flystick, glove...), absolute or relative
    /// to a base frame.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Art Transform")]
    public class ArtTransform : XdePositionDevice
    {
        public xde_types.art_device type;
        public int bodyId;
        public int handId;
        public int fingerId;
        [Tooltip("Pose in the tracking frame rather than relative to the base frame")]
        public bool absolute;
        public Transform baseFrame;

        public override IUnityComponent UnityComponent => null;
    }

    /// <summary>
    /// Poses this object from an Optitrack tracked body, absolute or relative to a base frame.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Optitrack Transform")]
    public class OptitrackTransform : XdePositionDevice
    {
        public int bodyId;
        public bool absolute;
        public Transform baseFrame;

        public override IUnityComponent UnityComponent => null;
    }

    /// <summary>
    /// Poses this object from an OpenVR tracker, chosen by its index or its role name.
    /// </summary>
    [AddComponentMenu("XDE/Devices/OpenVR Transform")]
    public class OpenVRTransform : XdePositionDevice
    {
        public xde_types.openvr_device type;
        public int trackerId;
        public string trackerRole;

        public override IUnityComponent UnityComponent => null;
    }

    /// <summary>
    /// The velocity of an OpenVR tracker, chosen by its index or its role name.
    /// </summary>
    [AddComponentMenu("XDE/Devices/OpenVR Velocity")]
    public class OpenVRVelocity : XdeVelocityDevice
    {
        public xde_types.openvr_device type;
        public int trackerId;
        public string trackerRole;

        public override IUnityComponent UnityComponent => null;
    }
}
