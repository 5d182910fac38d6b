/*
 * Keeps a hand's physical description in serializable Unity fields: a palm displacement, radius
 * and mass, plus a displacement for each finger and a length, radius and mass for each bone. It
 * converts this description to and from xde_types.hand.hand_parameters. The injected
 * UCHandParameters is registered with this behaviour if the behaviour is enabled in the hierarchy.
 * A separate component can be built on demand for the editor resolve path, and parameter updates
 * are forwarded to the injected component.
 */
using System.Threading.Tasks;

using UnityEngine;

using Zenject;

using RalmeTor.Core;
using RalmeTor.Hand.Component;


namespace RalmeTor.Hand
{
	/// <summary>
	/// The MonoBehaviours component uses to manage hand physical attributes.
	/// </summary>
	[AddComponentMenu("XDE/Hand/Xde Hand Parameters")]
	public class XdeHandParameters : XdeBehaviour, IXdeEditorBehaviour
	{
		[HideInInspector]
		public string xmlFile = "";
		[HideInInspector]
		public string drfFile = "";

		[Inject]
		UCHandParameters m_component = null;

		UCHandParameters m_component_for_resolve;

		/// <summary>
		/// Whether this skeleton corresponds to the left hand (otherwise: right hand).
		/// </summary>
		public bool isLeft;

		public UnityHandParameters internalParams;

		public xde_types.hand.hand_parameters_generator generatorMode;

		[HideInInspector]
		public int drfHandId;

		[System.Serializable]
		public class UnityFingerBoneParameters
		{
			public double radius;
			public double length;
			public double mass;
		}

		[System.Serializable]
		public class UnityFingerParameters
		{
			public xde.unity.math.Displacement hFingerPalm;
			/// <summary>
			/// Defaults to 4 bone slots per finger, and the hand defaults to 5 fingers, which gives
			/// 20 bone entries in total.
			/// </summary>
			public UnityFingerBoneParameters[] fingerBones = new UnityFingerBoneParameters[4];
		}

		[System.Serializable]
		public class UnityHandParameters
		{
			public xde.unity.math.Displacement hPalmRoot;
			public double palmRadius;
			public double palmMass;
			public UnityFingerParameters[] fingers = new UnityFingerParameters[5];
			
			/// <summary>
			/// Converts Unity hand parameters into XSM hand parameters.
			/// </summary>
			public xde_types.hand.hand_parameters FromUnityToXsmParams()
			{
				xde_types.hand.hand_parameters hand_params = new xde_types.hand.hand_parameters();

				// Displacements go through CastAndNormalize on the way to XSM and through a plain
				// cast on the way back.
				hand_params.H_palm_root = xde.unity.math.Displacementd.CastAndNormalize(hPalmRoot);
				hand_params.palm_radius = palmRadius;
				hand_params.palm_mass = palmMass;

				hand_params.fingers = new XSMList<xde_types.hand.finger_parameters>();

				// Both loops walk the Unity arrays, so every finger and bone element must be
				// non-null or a NullReferenceException is thrown.
				for (int f = 0; f < fingers.Length; f++)
				{
					xde_types.hand.finger_parameters finger = new xde_types.hand.finger_parameters();
					finger.H_finger_palm = xde.unity.math.Displacementd.CastAndNormalize(fingers[f].hFingerPalm);
					
					finger.finger_bones = new XSMList<xde_types.hand.finger_bone_parameters>();
					for (int b = 0; b < fingers[f].fingerBones.Length; b++)
					{
						xde_types.hand.finger_bone_parameters bone = new xde_types.hand.finger_bone_parameters();

						bone.length = fingers[f].fingerBones[b].length;
						bone.radius = fingers[f].fingerBones[b].radius;
						bone.mass = fingers[f].fingerBones[b].mass;

						finger.finger_bones.Add(bone);
					}

					hand_params.fingers.Add(finger);
				}

				return hand_params;
			}

			/// <summary>
			/// Converts XSM hand parameters into Unity hand parameters.
			/// </summary>
			public void FromXsmToUnityParams(xde_types.hand.hand_parameters handParams)
			{
				hPalmRoot = (xde.unity.math.Displacement)handParams.H_palm_root;
				palmRadius = handParams.palm_radius;
				palmMass = handParams.palm_mass;

				// The loops follow the XSM counts and write into the existing Unity arrays. Counts
				// larger than those arrays throw IndexOutOfRangeException, and slots beyond the
				// counts keep their old values.
				for(int f = 0; f < handParams.fingers.Count; f++)
				{
					fingers[f].hFingerPalm = (xde.unity.math.Displacement)handParams.fingers[f].H_finger_palm;
					
					for(int b = 0; b < handParams.fingers[f].finger_bones.Count; b++)
					{
						fingers[f].fingerBones[b].length = handParams.fingers[f].finger_bones[b].length;
						fingers[f].fingerBones[b].radius = handParams.fingers[f].finger_bones[b].radius;
						fingers[f].fingerBones[b].mass = handParams.fingers[f].finger_bones[b].mass;
					}
				}
			}
		}

		/// <summary>
		/// Returns the unity hand management component if the scene virtual ecosystem has been started,
		/// else <code>null</code>. Returns the same <code>UnityComponent</code> instance as the instance
		/// fetched after the Start method (at the opening of the scene).
		/// </summary>
		public override Core.Component.IUnityComponent UnityComponent
		{
			// This is the injected instance, not the one made by GetComponentForResolve.
			get { return m_component; }
		}

		internal UCHandParameters Component
        {
            get { return m_component; }
        }

        internal UCHandParameters ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }

        [Inject]
		private void Register()
		{
			// Disabled behaviours are not registered with the injected component.
			if (EnabledInHierarchy(this))
				m_component.RegisterBehaviour(this);
		}

		public Core.Component.IUnityEditorComponent GetComponentForResolve()
        {
            // Each call replaces the previous resolve component. GetClientComponentForResolve
            // reads from it, so this method must run first.
            m_component_for_resolve = new UCHandParameters();
			m_component_for_resolve.RegisterBehaviour(this);
			
			return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

		/// <summary>
		/// A fire-and-forget wrapper, so the caller cannot observe completion or exceptions.
		/// </summary>
		public async void UpdateParams()
			=> await UpdateParamsAsync();

		public async Task UpdateParamsAsync()
        {
			// Does nothing when no component was injected.
			if (m_component != null)
				await m_component.UpdateParamsAsync();
        }
	}
}
