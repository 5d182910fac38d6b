using System;
using UnityEngine;
using RalmeTor.Core.UI;

namespace RalmeTor.Core
{
    /// <summary>
    /// A device giving a pose that manipulators follow; its id is the one of its client component.
    /// </summary>
    public abstract class XdePositionDevice : XdeBehaviour
    {
        public virtual long DeviceId => UnityComponent?.ICComponent != null ? UnityComponent.ICComponent.getId() : -1;
    }

    /// <summary>
    /// A device giving a velocity that manipulators follow; its id is the one of its client
    /// component.
    /// </summary>
    public abstract class XdeVelocityDevice : XdeBehaviour
    {
        public virtual long DeviceId => UnityComponent?.ICComponent != null ? UnityComponent.ICComponent.getId() : -1;
    }

    /// <summary>
    /// A 3D mouse giving a velocity; it has no client component here, so it is not sent to the
    /// server as a device.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Xde Space Mouse")]
    public class XdeSpaceMouse : XdeVelocityDevice
    {
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent => null;
    }

    /// <summary>
    /// Calls methods when a 3D mouse button is pressed (see XdeKeyMatcher for keys).
    /// </summary>
    [AddComponentMenu("XDE/UI/Xde Space Mouse Matcher")]
    public class XdeSpaceMouseMatcher : MonoBehaviour
    {
        [Serializable]
        public class XdeSpaceMouseCallback
        {
            public int button;
            public MethodCaller caller;
        }

        public XdeSpaceMouseCallback[] callbacks;
    }
}

namespace RalmeTor.Core.Device
{
    /// <summary>
    /// Calls methods when an ART flystick button is pressed.
    /// </summary>
    [AddComponentMenu("XDE/Devices/Art Flystick Matcher")]
    public class ArtFlystickMatcher : MonoBehaviour
    {
        [Serializable]
        public class ArtFlystickCallback
        {
            public int button;
            public MethodCaller cbMatch;
        }

        public ArtFlystickCallback[] m_callbacks;
    }

    /// <summary>
    /// Calls methods when an OpenVR controller button is pressed.
    /// </summary>
    [AddComponentMenu("XDE/Devices/OpenVR Button Matcher")]
    public class OpenVRButtonMatcher : MonoBehaviour
    {
        [Serializable]
        public class OpenVRButtonCallback
        {
            public int button;
            public MethodCaller cbMatch;
        }

        public OpenVRButtonCallback[] m_callbacks;
    }
}
