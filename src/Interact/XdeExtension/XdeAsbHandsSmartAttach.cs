/*
 * Switches hand tracking between the infield and outfield skeleton trackers based on the distance
 * between the head and the skeleton node. Beyond the threshold, infield is detached and outfield
 * attached; within it, the reverse happens. This runs only when permission is granted and the
 * simulation is running. The isAttaching and isDetaching flags allow just one switch at a time,
 * and the attached flags are re-read from the trackers after each switch and cleared when the
 * simulation stops.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using Interact.Simulation;

namespace Interact.XdeExtension
{
	/// <summary>
	///   Script to automatically manage the two XR hands and their respective trackers (infield/outfield).
	///   It checks the distance between the player's head and the active hand. If the distance is superior to a certain threshold,
	///   it detaches the hand from the skeleton and attaches the other hand.
	/// </summary>
	public class XdeAsbHandsSmartAttach : MonoBehaviour
	{
		[Tooltip("Threshold (in meters) to determine at what point stretched hands should return to a resting pose")]
		public float distThreshold = 1f;

		public XdeSkeletonTracker infieldTracker;
		public XdeSkeletonTracker outfieldTracker;

		public Transform headNode;
		public Transform skeletonNode;

		XdeScene xdeScene;
		IXdePermissionFilter m_permissionFilter;
		
		/// <summary>
		/// Set for the whole duration of an async switch so Update does not start another one.
		/// </summary>
		bool isAttaching = false;
		bool isDetaching = false;
		/// <summary>
		/// Filled asynchronously by GetValueAttached, so they can lag behind the trackers' real
		/// state.
		/// </summary>
		public bool isInfieldAttached = false;
		public bool isOutfieldAttached = false;

		void Awake()
		{
			xdeScene = InteractPhysicsManager.Instance.XdeScene;
			// Not awaited; Awake returns before the flags are known.
			GetValueAttached();
			UpdatePermission();
		}

		void OnEnable()
		{
			xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
		}

		void OnDisable()
		{
			xdeScene.SimulationStateChangedEvent -= SimulationStateChanged;
		}

		void SimulationStateChanged(SIMULATION_STATE p_state)
		{
			if (p_state == SIMULATION_STATE.STOPPED)
			{
				isInfieldAttached = false;
				isOutfieldAttached = false;
			}
		}

		void Update()
		{
			// With no permission filter component, permission is treated as granted.
			if(!CheckPermission())
			{
				return;
			}
			if (skeletonNode == null || xdeScene.SimulationState != SIMULATION_STATE.RUNNING)
				return;
			float distance = Vector3.Distance(headNode.position, skeletonNode.position);
			// At exactly the threshold distance, neither branch runs.
			if (distance > distThreshold && !isOutfieldAttached && !isDetaching && !isAttaching)
				DetachSync();
			else if (distance < distThreshold && !isInfieldAttached && !isDetaching && !isAttaching)
				AttachSync();
		}

		async void GetValueAttached()
		{
			isInfieldAttached = await infieldTracker.IsAttachedAsync();
			isOutfieldAttached = await outfieldTracker.IsAttachedAsync();
		}

		async void AttachSync()
		{
			await Attach();
		}

		async void DetachSync()
		{
			await Detach();
		}

		/// <summary>
		/// Detaches both trackers and resets the infield skeleton's posture.
		/// </summary>
		async Task DetachAll()
		{
			isDetaching = true;
			await outfieldTracker.DetachAsync();
			await infieldTracker.DetachAsync();
			await infieldTracker.targetSkeleton.GoToResetPostureAsync();
			// Not awaited, so the flags may update after isDetaching has already been cleared.
			GetValueAttached();
			isDetaching = false;
		}

		async Task Attach()
		{
			isAttaching = true;
			// Outfield is detached before infield attaches, so both are never attached at the same
			// time.
			await outfieldTracker.DetachAsync();
			await infieldTracker.AttachAsync();
			GetValueAttached();
			isAttaching = false;
		}

		async Task Detach()
		{
			isDetaching = true;
			await infieldTracker.DetachAsync();
			await outfieldTracker.AttachAsync();
			GetValueAttached();
			isDetaching = false;
		}

		private bool CheckPermission()
		{
			bool hasPermission = true;
			if(m_permissionFilter != null)
			{
				hasPermission = m_permissionFilter.HasPermission();
			}
			return hasPermission;
		}

		private void UpdatePermission()
		{
			// Looked up once in Awake; a filter component added later is not seen.
			m_permissionFilter = this.GetComponent<IXdePermissionFilter>();
		}
	}
}
