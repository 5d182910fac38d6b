/*
 * Marks a scene node to be driven by one Leap Motion joint, chosen by device id, side and bone.
 * The node registers with the injected manager either at injection, if it is active, or when it is
 * enabled. It unregisters when destroyed. The manager then sets its pose and quality flag each
 * tick.
 */
using UnityEngine;

using Zenject;

using xde_types;

using static RalmeTor.Core.XdeBehaviour;

namespace RalmeTor.Hand.Device
{
	[AddComponentMenu("XDE/Leap Motion/Leap Motion Transform")]
	public class LeapMotionTransform : MonoBehaviour
	{
        // Leap bone target:
        [Tooltip("This is the device ID of your Leap Motion. Typically 0, unless you have multiple Leap Motions.")]
        public int deviceId = 0;
        [Tooltip("This is the part of the hand where this node is placed. For example, if you place this on the outside tip of the left middle finger, you should select the Left side and the DistalDistal bone.")]
        public leap_hands handSide = leap_hands.RIGHT;
        public leap_bones boneId = leap_bones.PROXIMAL;

        // Absolute positioning
        [Tooltip("You can set an absolute position of this bone in the world file. Otherwise, you can use this as a state data in your simulation scripts.")]
        public bool absolute = false;
        /// <summary>
        /// Used only when absolute is set; null means the world origin.
        /// </summary>
        public Transform baseFrame;

        // Quality:
        [System.NonSerialized]
        public bool quality = false;


        [Inject]
		private LeapMotionManager m_manager;
		
		[Inject]
		private void PostInject()
		{
			// Only components that are enabled in the hierarchy at injection time register here;
			// one enabled later registers in OnEnable.
			if (EnabledInHierarchy(this))
			{
				m_manager.Register(this);
			}
		}

		private void OnEnable()
		{
			// Before injection the manager is null, so PostInject handles the first registration.
			if (m_manager != null)
			{
				m_manager.Register(this);
			}
		}

		private void OnDestroy()
		{
			if (m_manager != null)
			{
				m_manager.Unregister(this);
			}
		}

	}
}
