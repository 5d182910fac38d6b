/*
 * Builds, in the editor, a full set of LeapMotionTransform child nodes for one device: 2 sides by
 * 23 bones, each with a small sphere marker. The device id, absolute flag and base frame set here
 * are copied into every generated node, so changing them requires a new generation. The nodes are
 * tracked in a list, so a rerun removes the previous set first.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace RalmeTor.Hand.Device
{
	[AddComponentMenu("XDE/Leap Motion/Leap Motion Transforms")]
	public class LeapMotionTransforms : MonoBehaviour
	{
        // Leap bone target:
        [Tooltip("This is the device ID of your Leap Motion. Typically 0, unless you have multiple Leap Motions.")]
        public int deviceId = 0;

        // Absolute positioning
        [Tooltip("You can set an absolute position of this bone in the world file. Otherwise, you can use this as a state data in your simulation scripts.")]
        public bool absolute = false;
        public Transform baseFrame;

        public void GenerateLeapMotionNodes()
        {
            // In play mode the method only logs and returns, leaving the existing nodes untouched.
            if (Application.isPlaying)
            {
                Debug.Log("Leap Motion: you cannot create nodes at runtime.");
                return;
            }

            // Previous nodes are destroyed first so that repeated runs do not stack duplicates.
            ClearLeapMotionNodes();
            // Create Leap node children

            // Loop in 2 hands
            for (int hand = 0; hand < 2; ++hand)
            {
                // Loop in Bones within the background - Use xde_types.leap_bones to access the name
                for (int bone = 0; bone < 23; ++bone)
                {
                    // Node
                    GameObject node = new GameObject(((xde_types.leap_hands)hand).ToString() + ((xde_types.leap_bones)bone).ToString());
                    // Each node is named side plus bone from the enum names, and the loops cast
                    // 0..1 and 0..22 directly into those enums, so the enums must cover these
                    // values.
                    node.transform.parent = this.transform;
                    node.transform.localPosition = new Vector3(0f, 0f, 0f);
                    node.transform.localRotation = new Quaternion(0f, 0f, 0f, 1f);
                    node.transform.localScale = new Vector3(1f, 1f, 1f);
                    // The identity local pose places the node on this object until the manager
                    // moves it.
                    LeapMotionTransform lm = node.AddComponent<LeapMotionTransform>();
                    lm.deviceId = deviceId;
                    lm.handSide = (xde_types.leap_hands)hand;
                    lm.boneId = (xde_types.leap_bones)bone;
                    lm.absolute = absolute;
                    lm.baseFrame = baseFrame;

                    // Marker = Sphere child of node
                    GameObject m_SphereGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    m_SphereGO.transform.parent = node.transform;
                    m_SphereGO.transform.localPosition = new Vector3(0f, 0f, 0f);
                    m_SphereGO.transform.localRotation = new Quaternion(0f, 0f, 0f, 1f);
                    // The marker sphere is scaled to 0.01 of a unit, and its collider is removed
                    // so that the marker takes no part in physics.
                    m_SphereGO.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

                    // Remove collider
                    SphereCollider m_SphereCollider = m_SphereGO.GetComponent<SphereCollider>();
                    // DestroyImmediate is used because this runs outside play mode, where Unity
                    // does not allow the deferred Destroy.
                    if (m_SphereCollider) DestroyImmediate(m_SphereCollider);

                    leapMotionNodesList.Add(node);

                }
            }
        }

        private void ClearLeapMotionNodes()
        {
            // Only nodes recorded by GenerateLeapMotionNodes are removed; other children of this
            // object stay.
            List<GameObject> children = new List<GameObject>();

            foreach (var child in leapMotionNodesList)
            {
                children.Add(child);
            }

            foreach (var child in children)
            {
                DestroyImmediate(child);
            }

            leapMotionNodesList.Clear();
        }

        // Private stuff

        private List<GameObject> leapMotionNodesList = new List<GameObject>();


    }
}
