/*
 * Keeps a behaviour's array of targets, indexed by bone id, in step with a skeleton controller
 * client component, with poses expressed relative to an optional base frame. Create subscribes to
 * the manager's simulation start. The handler then either reads targets back from the controller
 * or pushes the local ones, and afterwards sets init so that Write streams the poses of enabled
 * targets. Calls that change targets on the controller set isOperating, which makes Write skip
 * sending while they await, and most of them finish by re-reading targets through GetTargetsAsync.
 * The shared enabledTargetsCount, set by the refresh and read-back paths, sizes the list that
 * Write sends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Component;


namespace RalmeTor.Human.Component {
	using xde_types.human;
	using xde_types;
	using xde.unity.math;
internal class UCSkeletonController : UnityComponent<xde.client.human.SkeletonController, XdeSkeletonController> {
	/// <summary>
	/// Number of enabled targets as last counted by RefreshEnabledTargetsAsync or GetTargetsAsync;
	/// Write sizes sendTargets from this value, not from the enabled flags.
	/// </summary>
	private int enabledTargetsCount;
	/// <summary>
	/// Buffers from the last GetTargetsAsync; the modes and weights are paired with the targets by
	/// list position.
	/// </summary>
	xde_types.vector_pair_int_Displacementd readTargets;
	xde_types.vector_pair_int_int readModes;
	xde_types.vector_pair_int_double readWeights;
	/// <summary>
	/// Stays false until the simulation-start handler has finished, and is reset by Destroy; until
	/// then Write sends only the base frame.
	/// </summary>
	bool init;
	/// <summary>
	/// Set for the duration of controller-side target operations so that Write does not send stale
	/// local poses in the meantime.
	/// </summary>
	bool isOperating;

	public void RegisterEvents() {
		// Without a manager, no handler is attached and init never becomes true.
		if (m_manager != null)
			m_manager.SimulationStarted += OnSimulationStarted;
	}

	public void UnregisterEvents() {
		if (m_manager != null)
			m_manager.SimulationStarted -= OnSimulationStarted;
	}

	async public Task OnSimulationStarted() {
		// Either adopt the targets the controller already holds or register the local targets,
		// modes and weights with it.
		if (m_behaviour.initTargetsAtStart)
			await GetTargetsAsync();
		else
			await InitAsync();
		init = true;
	}
	
	public override void Create() {
		// The handler is attached before base.Create runs.
		RegisterEvents();
		base.Create();
	}
	
	public override void Configure() {
		m_icc.humanoid = m_behaviour.humanoid.Humanoid;
	}

	//Destroy
	public override void Destroy() {
		init = false;
		UnregisterEvents();
		base.Destroy();
	}

	/// <summary>
	/// Reused across Write calls, so each frame overwrites existing pairs instead of allocating new
	/// ones.
	/// </summary>
	xde_types.vector_pair_int_Displacementd sendTargets = new xde_types.vector_pair_int_Displacementd();
	public override void Write() {
		if (!m_behaviour.CheckPermission())
			return;
		if (isOperating)
			return;

		// With no base frame, the identity makes the relative poses equal world poses.
		Displacementd H_base_ref = Displacementd.identity;
		if (m_behaviour.baseFrame != null)
			H_base_ref = Displacementd.FromTransformWorld(m_behaviour.baseFrame);

		if (m_icc != null)
			m_icc.write_base_frame(H_base_ref, false);

		if (!init)
			return;
		
	    // TARGETS
		if (sendTargets.data == null)
			sendTargets.data = new XSMList<xde_types.pair_int_Displacementd>();
		
		// The list is rebuilt only when the enabled count changes; otherwise its entries are
		// overwritten in place.
		if (sendTargets.data.Count != enabledTargetsCount)
		{
			sendTargets.data.Clear();
			for (int i = 0; i < enabledTargetsCount; i++)
			{
				sendTargets.data.Add(new xde_types.pair_int_Displacementd());
			}
		}
		
		// disabledCount counts the disabled targets seen so far, which compacts enabled targets into
		// consecutive slots. For example, if target 1 is disabled, target 2 goes to slot 1. This
		// relies on enabledTargetsCount matching the targets' enabled flags.
		int disabledCount = 0;
		for (int i = 0; i < m_behaviour.targets.Length; i++)
		{
			if (!m_behaviour.targets[i].enabled)
			{
				disabledCount ++;
			}
			else
			{
				sendTargets.data[i - disabledCount].first = i;
				// Converts the world pose into the base frame as inverse(base) times world; for
				// example, with an unrotated base at x=1 and a target at x=3, x=2 is sent.
				sendTargets.data[i - disabledCount].second = (H_base_ref.inverse * Displacementd.FromTransformWorld(m_behaviour.targets[i].position));
			}
		}

		if (m_icc != null)
			m_icc.write_targets(sendTargets, false);
	}

	public async Task InitAsync() {
		// Targets are added or removed first, so that the mode and weight lists that follow cover
		// exactly the enabled targets.
		await RefreshEnabledTargetsAsync();
		await SetTargetModesAsync();		
		await SetTargetWeightsAsync();
	}	

	public async Task GetTargetsAsync() {
		// Returns without changing any local state when no component exists.
		if (m_icc == null) return;
		
		readTargets = await m_icc.call_getAllTargetPosAsync();
		readModes = await m_icc.call_getTargetModesAsync();
		readWeights = await m_icc.call_getTargetWeightsAsync();
		
		Displacementd H_base_ref = Displacementd.identity;
		if (m_behaviour.baseFrame != null) {
			H_base_ref = Displacementd.FromTransformWorld (m_behaviour.baseFrame);
		}

		// Every target is cleared locally, and then only the indices returned by the controller
		// are re-enabled and counted.
		m_behaviour.ClearTargets ();
		enabledTargetsCount = 0; 
		Dictionary<int, Displacementd> targetDisp = new Dictionary<int, Displacementd>();
		for (int i = 0; i < readTargets.data.Count; i++)
		{
			var index = readTargets.data[i].first;
			var target = m_behaviour.targets[index];
			// Turns the controller's base-relative pose back into a world pose by multiplying by
			// the base frame.
			var disp = H_base_ref * readTargets.data[i].second;
			targetDisp[index] = disp;
			target.mode = (xde_types.human.controller_mode)readModes.data[i].second;
			target.weight = readWeights.data[i].second;
			target.enabled = true;
			enabledTargetsCount++;
		}
		// Moves the target objects for a fixed list of bones; a bone that is missing from
		// targetDisp is skipped.
		await SetTargetPosAsync(controller_bone.MID_STANCE_BOTH, targetDisp);
		await SetTargetPosAsync(controller_bone.waist, targetDisp);
		await SetTargetPosAsync(controller_bone.GROIN, targetDisp);
		await SetTargetPosAsync(controller_bone.PELV_INTERNAL, targetDisp);
		await SetTargetPosAsync(controller_bone.SPINE_MID, targetDisp);
		await SetTargetPosAsync(controller_bone.BACK, targetDisp);
		await SetTargetPosAsync(controller_bone.head, targetDisp);
		await SetTargetPosAsync(controller_bone.HEAD_INTERNAL, targetDisp);
		await SetTargetPosAsync(controller_bone.right_hand, targetDisp);
		await SetTargetPosAsync(controller_bone.right_arm, targetDisp);
		await SetTargetPosAsync(controller_bone.left_arm, targetDisp);
		await SetTargetPosAsync(controller_bone.left_hand, targetDisp);
		await SetTargetPosAsync(controller_bone.right_foot, targetDisp);
		await SetTargetPosAsync(controller_bone.left_foot, targetDisp);
	}

	private async Task SetTargetPosAsync(controller_bone targetId, Dictionary<int, Displacementd> targetDisp)
	{
		if (!targetDisp.ContainsKey((int)targetId))
			return;
		
		var target = m_behaviour.targets [(int)targetId];
		// A target that carries a weldable joint is moved through the joint; otherwise its
		// transform is set directly.
		var weldJoint = target.position.GetComponent<XdeWeldableJoint> ();
		var disp = targetDisp[(int)targetId];
		if (weldJoint != null) {
			await weldJoint.SetPositionAsync (disp);
		} else {
			disp.ToTransformWorld(target.position);
		}	
	}
	
	public async Task GetTargetPosAsync(int boneId) {
		if (m_icc == null) return;
		
		// Reads and applies the pose of one bone only, leaving the other targets, the modes, the
		// weights and the enabled count untouched.
		var disp = await m_icc.call_getTargetPosAsync(boneId);
		Displacementd H_base_ref = Displacementd.identity;
		if (m_behaviour.baseFrame != null)
		{
			H_base_ref = Displacementd.FromTransformWorld(m_behaviour.baseFrame);
		}

		var H_world_target = H_base_ref * disp;
		var weldJoint = m_behaviour.targets [boneId].position.GetComponent<XdeWeldableJoint> ();
		if (weldJoint != null) {
			await weldJoint.SetPositionAsync (H_world_target);
		} else {
			H_world_target.ToTransformWorld(m_behaviour.targets [boneId].position);
		}	
	}

	public async Task<bool> LoadTargetsAsync(string fileName, double scaleRatio) {
		if (m_icc == null) return false;
		// isOperating stays set across the load and the read-back; a failed load returns false
		// without touching the local targets.
		isOperating = true;
		bool success = await m_icc.call_loadTargetsAsync (fileName, scaleRatio);
		if (success) {
			await GetTargetsAsync ();
		}
		isOperating = false;
		return success;
	}

	public async Task SaveTargetsAsync(string fileName, double scaleRatio) {
		if (m_icc != null)
			await m_icc.call_saveTargetsAsync (fileName, scaleRatio);
	}

	public async Task SetTargetModeAsync(int boneId, controller_mode mode) {
		// The local mode is updated even when there is no component to forward it to.
		m_behaviour.targets [boneId].mode = mode;
		if (m_icc != null)
			await m_icc.call_setTargetModeAsync (boneId, (int)mode);
	}


	public async Task SetTargetWeightAsync(int boneId, double weight) {		
		// The same applies here: the local weight changes even without a component.
		m_behaviour.targets[boneId].weight = weight;
		if (m_icc != null)
			await m_icc.call_setTargetWeightAsync (boneId, weight);
	}

	xde_types.vector_pair_int_int sendModes = new xde_types.vector_pair_int_int();
	public async Task SetTargetModesAsync() {
		if (m_icc == null) return;
		if (sendModes.data == null)
			sendModes.data = new XSMList<xde_types.pair_int_int>();
		// Cleared on each call so that only the currently enabled targets, paired with their bone
		// index, are sent.
		sendModes.data.Clear();
		for (int i = 0; i < m_behaviour.targets.Length; i++) {
			if (m_behaviour.targets [i].enabled) {
				var pair_int_int = new xde_types.pair_int_int ();
				pair_int_int.first = i;
				pair_int_int.second = (int)(m_behaviour.targets [i].mode);
				sendModes.data.Add (pair_int_int);
			}
		}
		await m_icc.call_setTargetModesAsync (sendModes);
	}

	xde_types.vector_pair_int_double sendWeights = new xde_types.vector_pair_int_double();
	public async Task SetTargetWeightsAsync() {
		if (m_icc == null) return;
		if (sendWeights.data == null)
			sendWeights.data = new XSMList<xde_types.pair_int_double>();
		// Built the same way as the modes: enabled targets only, with the bone index and the
		// weight.
		sendWeights.data.Clear();
		for (int i = 0; i < m_behaviour.targets.Length; i++) {
			if (m_behaviour.targets [i].enabled) {
				var pair_int_double = new xde_types.pair_int_double ();
				pair_int_double.first = i;
				pair_int_double.second = m_behaviour.targets [i].weight;
				sendWeights.data.Add (pair_int_double);
			}
		}
		await m_icc.call_setTargetWeightsAsync (sendWeights);
	}

	public async Task RefreshEnabledTargetsAsync() {
		if (m_icc == null) return;

		Displacementd H_base_ref = Displacementd.identity;
		if (m_behaviour.baseFrame != null)
		{
			H_base_ref = Displacementd.FromTransformWorld(m_behaviour.baseFrame);
		}
		
		// The count is recomputed from the enabled flags while each target is added with its
		// base-relative pose and mode, or removed, one awaited call at a time.
		enabledTargetsCount = 0; 
		for (int i = 0; i < m_behaviour.targets.Length; i++)
		{
			if (m_behaviour.targets[i].enabled)
			{
				enabledTargetsCount++;
				
				await m_icc.call_addTargetAsync(i, H_base_ref.inverse * Displacementd.FromTransformWorld(m_behaviour.targets[i].position), (int)m_behaviour.targets[i].mode);
			}
			else
			{
				await m_icc.call_removeTargetAsync(i);
			}			
		}
	}

	public async Task EnableTargetAsync(int boneId) {
		if (m_icc == null) return;
		isOperating = true;
		Displacementd H_base_ref = Displacementd.identity;
		if (m_behaviour.baseFrame != null)
			H_base_ref = Displacementd.FromTransformWorld(m_behaviour.baseFrame);
		// Adds the target at its current object pose, sends its weight and then re-reads all
		// targets, so the enabled count and flags come from the controller.
		await m_icc.call_addTargetAsync(boneId, H_base_ref.inverse * Displacementd.FromTransformWorld(m_behaviour.targets[boneId].position), (int)m_behaviour.targets[boneId].mode);
		await m_icc.call_setTargetWeightAsync (boneId, m_behaviour.targets [boneId].weight);
		await GetTargetsAsync();
		isOperating = false;
	}

	public async Task EnableTargetAtSkeletonPosAsync(int boneId) {
		if (m_icc == null) return;
		isOperating = true;
		// The controller chooses the start position from the skeleton, and the read-back then
		// moves the target object there.
		await m_icc.call_addTargetAtSkeletonPosAsync(boneId, (int)m_behaviour.targets[boneId].mode);
		await m_icc.call_setTargetWeightAsync (boneId, m_behaviour.targets [boneId].weight);
		await GetTargetsAsync();
		isOperating = false;
	}


	public async Task DisableTargetAsync(int boneId) {
		if (m_icc == null) return;
		isOperating = true;
		// After removal, the read-back disables the target locally and lowers the count.
		await m_icc.call_removeTargetAsync(boneId);
		await GetTargetsAsync();
		isOperating = false;
	}

	public async Task SetTargetPosAtSkeletonPosAsync(int boneId) {
		if (m_icc == null) return;
		isOperating = true;
		// The single-bone form re-reads only that bone's pose.
		await m_icc.call_setTargetPosAtSkeletonPosAsync(boneId);
		await GetTargetPosAsync(boneId);
		isOperating = false;
	}

	public async Task SetTargetPosAtSkeletonPosAsync() {
		if (m_icc == null) return;
		isOperating = true;
		// The all-targets form re-reads every target through GetTargetsAsync.
		await m_icc.call_setAllTargetPosAtSkeletonPosAsync();
		await GetTargetsAsync();
		isOperating = false;
	}

	public async Task SetSkeletonPosAsTargetsAsync() {
		if (m_icc == null) return;
		isOperating = true;
		// The controller changes the targets, and the read-back moves the local target objects to
		// match.
		await m_icc.call_setSkeletonPosAsTargetsAsync();
		await GetTargetsAsync();
		isOperating = false;
	}
}
}
