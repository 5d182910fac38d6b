/*
 * Routes Leap Motion tracking frames to registered LeapMotionTransform nodes each tick, and
 * derives hand-model parameters from a frame on request. Nodes register under a key built from
 * device, side and bone. Tick waits for the server to report Leap devices. It then fetches a frame
 * for each device, writes each joint pose to the matching nodes and records the visible sides in
 * HandIds. ScanHands flags a device so that a later tick also fills HandParams from that frame.
 */
using System;
using System.Collections.Generic;

using Zenject;

using xde.unity.math;

using xde_types;
using System.Linq;
using UnityEngine;

using XdeNetwork;

namespace RalmeTor.Hand.Device
{
	public class LeapMotionManager : IInitializable, ITickable
	{

		/// <summary>
		/// Maps each device id to the sides seen in the latest frame; it is rebuilt every tick.
		/// </summary>
		public Dictionary<int, List<leap_hands>> HandIds
		{
			get { return handIds; }
		}

		/// <summary>
		/// Maps each device id to a hand_parameters entry keyed by side as an int, filled when a
		/// scan runs.
		/// </summary>
		public Dictionary<int,Dictionary<int,xde_types.hand.hand_parameters>> HandParams
		{
			get { return handParams; }
		}

		public void Initialize()
		{
		}


		public void Register(LeapMotionTransform at)
		{
            // The key is deviceId*46 + side*23 + bone, giving each of the 23 bones per side its
            // own slot; for example, device 1, side value 1 and bone 4 give 46 + 23 + 4 = 73. Tick
            // must build the same keys from the frame.
            int id = at.deviceId * 2 * 23 + (int)at.handSide * 23 + (int)at.boneId;

            // A node already registered under the key is not added twice, so repeated OnEnable
            // calls do not duplicate it.
            if (m_tranforms.ContainsKey(id))
			{
				if (!m_tranforms[id].Contains(at))
				{
					m_tranforms[id].Add(at);
				}
			}
			else
			{
				List<LeapMotionTransform> list = new List<LeapMotionTransform>();
				list.Capacity = 1;
				list.Add(at);
				m_tranforms.Add(id,list);
			}
		}

		public void Unregister(LeapMotionTransform at)
		{
            int id = at.deviceId * 2 * 23 + (int)at.handSide * 23 + (int)at.boneId;
            if (m_tranforms.ContainsKey(id))
			{
				m_tranforms[id].Remove(at);
				if (m_tranforms[id].Count == 0)
				{
					// All LMTransform has been destroyed
					m_tranforms.Remove(id); // Remove the Id associated to this joint
				}
			}
		}



		public void Tick()
		{
			if (m_tranforms.Count== 0)
			{
				return; // No LMT component registered yet
			}

			// Is Leap server OK ?
			if (leap_started == false)
			{
				// Device ids are read once, when the server first reports ready, and each device
				// starts with no scan pending.
				if (m_client.serverOK)
				{
					leap_ids = m_client.client.leap_ids;
					if (leap_ids.Count > 0)
                    {
                        leap_started = true;
                    }
                    for (int i = 0; i < leap_ids.Count; i++)
                    {
                        leapScan.Add(leap_ids[i], false);
                    }
                }
                // If the server is not ready or lists no devices, the tick ends and the check
                // repeats on the next tick.
                if (leap_started == false)
                {
                    return; // No Leap device
                }
            }

            // HandIds is rebuilt each tick, so a hand that leaves view, or a device whose frame
            // fetch fails, ends up with no sides listed.
            handIds.Clear();
            for (int i = 0; i < leap_ids.Count; ++i)
            {
                handIds.Add(leap_ids[i], new List<leap_hands>());
                if (m_client.client.get_leap_frame(ref m_leap_frame, leap_ids[i]))
                {

                    // Serialise frame into transform tables
                    for (int h = 0; h < m_leap_frame.hands.Count; ++h)
                    {
                        leap_hand_data hand = m_leap_frame.hands[h];
                        // Joints are written in frame order starting from this key: wrist, palm,
                        // each finger's bones by next_joint, then elbow, so the bone enum order
                        // must follow this sequence. For example, a left hand on device 0 starts
                        // at 23, with the wrist at 23 and the palm at 24.
                        int id = leap_ids[i] * 2 * 23 + (hand.is_left ? 23 : 0); // Id = deviceId*2*23 + side*23 + bonedId

                        handIds[leap_ids[i]].Add(hand.is_left ? leap_hands.LEFT : leap_hands.RIGHT);
                        AddLeapTransform(id++, hand.wrist_position, (hand.confidence > 0.5));
                        AddLeapTransform(id++, hand.palm_position, (hand.confidence > 0.5));
                        for (int f = 0; f < hand.fingers.Count; ++f)
                        {
                            leap_finger_data finger = hand.fingers[f];

                            for (int b = 0; b < finger.bones.Count; ++b)
                            {
                                AddLeapTransform(id++, finger.bones[b].next_joint, (hand.confidence > 0.5));
                            }
                        }
                        AddLeapTransform(id++, hand.elbow_position, (hand.confidence > 0.5));
                    }

                    // A pending scan uses this device's frame once, then clears itself.
                    if (leapScan[leap_ids[i]]==true)
                    {
                        UpdateHandParameters(leap_ids[i], m_leap_frame);
                        leapScan[leap_ids[i]]=false;
                    }

                }

            }

        }

		/// <summary>
		/// Applies one joint pose to every node under the key, after converting it from a direct to
		/// an indirect y-up frame. Relative nodes receive it as their local pose. Absolute nodes
		/// receive it composed with the world pose of baseFrame, or with identity when there is
		/// none. Confidence at or below 0.5 leaves the pose untouched but still clears the node's
		/// quality flag.
		/// </summary>
		private void AddLeapTransform(int id, Displacement disp, bool quality)
		{
            if (m_tranforms.ContainsKey(id))
            {
                List<LeapMotionTransform> list = m_tranforms[id];
                Displacement xDisp = YUpDirectToYUpIndirect.Convert(disp);
                for (int i = 0; i < list.Count; ++i)
                {
                    LeapMotionTransform leapT = list[i];
                    if (quality)
                    {
                        if (!leapT.absolute)
                        {
                            xDisp.ToTransformLocal(leapT.transform);
                        }
                        else
                        {
                            Displacement df;
                            if (leapT.baseFrame != null)
                            {
                                df = Displacement.FromTransformWorld(leapT.baseFrame);
                            }
                            else
                            {
                                df = Displacement.identity;
                            }
                            (df * xDisp).ToTransformWorld(leapT.transform);
                        }
                    }
                    leapT.quality = quality;
                }
            }
        }

        // Update Hand parameters

        public void ScanHands(int leapId)
        {
            // Only marks the request; the work happens on a later Tick once this device's frame
            // arrives.
            leapScan[leapId] = true;
        }

        /// <summary>
        /// Rebuilds one device's entry; earlier parameters are cleared even when the frame holds no
        /// hands.
        /// </summary>
        private void UpdateHandParameters(int leapId, leap_frame leapFrame)
		{
            // Check actual HandParams
            if (!handParams.ContainsKey(leapId))
            {
                handParams.Add(leapId, new Dictionary<int, xde_types.hand.hand_parameters>());
            }
            handParams[leapId].Clear();

            if (leapFrame == null || leapFrame.hands == null)
            {
                return;
            }
            
			for (int id = 0; id < leapFrame.hands.Count; id++)
			{
				leap_hand_data leapHand = leapFrame.hands[id];

				// Each side gets one entry, and Add throws if the frame holds two hands of the
				// same side.
				int leapHandId = leapHand.is_left ? (int)leap_hands.LEFT : (int)leap_hands.RIGHT;
				handParams[leapId].Add(leapHandId, new xde_types.hand.hand_parameters());

                // A fixed rotation into the hand model's frame: 90° about x, with an extra 180°
                // about z for the right hand.
                Displacementd H_hand_xsm = new Displacementd(new Vector3d(0, 0, 0), Quaterniond.CastAndNormalize(Quaternion.AngleAxis(90f, Vector3.right)));
                if (!leapHand.is_left)
                {
                    H_hand_xsm = new Displacementd(new Vector3d(0, 0, 0), Quaterniond.CastAndNormalize(Quaternion.AngleAxis(180f, Vector3.forward))) * H_hand_xsm;
                }
                
                Displacementd H_palm_axis = 
                    new Displacementd(new Vector3d(0, 0, 0), Quaterniond.CastAndNormalize(Quaternion.AngleAxis(-90f, Vector3.forward)))
                    * new Displacementd(new Vector3d(0, 0, 0), Quaterniond.CastAndNormalize(Quaternion.AngleAxis(90f, Vector3.right)));
                Displacementd H_finger_axis =
                    new Displacementd(new Vector3d(0, 0, 0), Quaterniond.CastAndNormalize(Quaternion.AngleAxis(90f, Vector3.up)))
                    * new Displacementd(new Vector3d(0, 0, 0), Quaterniond.CastAndNormalize(Quaternion.AngleAxis(-90f, Vector3.right)));

                Displacementd H_wrist = Displacementd.CastAndNormalize(leapHand.wrist_position);
                Displacementd H_palm = Displacementd.CastAndNormalize(leapHand.palm_position);
                // The palm pose relative to the wrist, re-expressed in the hand model's frame and
                // the palm axes.
                Displacementd H_palm_root = H_wrist.inverse * H_palm;
                H_palm_root = H_hand_xsm * H_palm_root * H_palm_axis.inverse;
                handParams[leapId][leapHandId].H_palm_root = H_palm_root;


                XSMList<xde_types.hand.finger_parameters> fingers = new XSMList<xde_types.hand.finger_parameters>(leapHand.fingers.Count);


				for (int f = 0; f < leapHand.fingers.Count; f++)
				{
					leap_finger_data leapFinger = leapHand.fingers[f];

                    Displacementd H_finger_0 = Displacementd.CastAndNormalize(leapFinger.bones[0].next_joint);
                    // Each finger base is its first bone's next_joint, taken relative to the palm
                    // and moved into the palm and finger axes.
                    Displacementd relDisp = H_palm.inverse * H_finger_0;
                    relDisp = H_palm_axis * relDisp * H_finger_axis;

                    fingers[f] = new xde_types.hand.finger_parameters();
                    fingers[f].H_finger_palm = relDisp;

				    fingers[f].finger_bones = new XSMList<xde_types.hand.finger_bone_parameters>(leapFinger.bones.Count);
				    for (int b = 0; b < leapFinger.bones.Count; b++)
				    {
					    leap_bone_data leapBone = leapFinger.bones[b];
					    fingers[f].finger_bones[b] = new xde_types.hand.finger_bone_parameters();
					    fingers[f].finger_bones[b].length = leapBone.length;
					    // The radius is half the bone width; for example, width 0.018 gives radius
					    // 0.009.
					    fingers[f].finger_bones[b].radius = leapBone.width / 2.0f;
				    }
			    }
                handParams[leapId][leapHandId].fingers = fingers;
            }
		}

		[Inject]
		private XsmClient m_client;

		/// <summary>
		/// Entries are removed once empty, so Count 0 means no node is registered.
		/// </summary>
		private Dictionary<int, List<LeapMotionTransform>> m_tranforms = new Dictionary<int, List<LeapMotionTransform>>();

		private leap_frame m_leap_frame = new leap_frame();

		private List<int> leap_ids = new List<int>();
        private Dictionary<int, List<leap_hands>> handIds = new Dictionary<int, List<leap_hands>>();

        private Dictionary<int, Dictionary<int, xde_types.hand.hand_parameters>> handParams = new Dictionary<int, Dictionary<int, xde_types.hand.hand_parameters>>();
        private Dictionary<int, bool> leapScan = new Dictionary<int, bool>();

        /// <summary>
        /// Set once devices are found and never reset, so the device id list is not refreshed
        /// later.
        /// </summary>
        private bool leap_started = false;
	}
}
