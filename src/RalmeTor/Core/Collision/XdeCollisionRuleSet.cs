using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenject;
using UnityEngine;
using UnityEngine.SceneManagement;
using xde_types.core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Collision
{
	public struct BodyGroupOperation
	{
		public enum Type { Adding, Removing };
		/// <summary>
		/// The operation type (adding or removing a body from a group).
		/// </summary>
		public Type type;
		/// <summary>
		/// The presumably impacted body (adding or removing).
		/// </summary>
		public XdeBody body;
		/// <summary>
		/// The operated collision group (adding or removing it to/from the body).
		/// </summary>
		public XdeCollisionGroup group;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="t">The operation type (adding or removing).</param>
		/// <param name="b">The XDE body to add or remove.</param>
		/// <param name="g">The collision group to use in the operation.</param>
		public BodyGroupOperation(Type t, XdeBody b, XdeCollisionGroup g)
		{
			type = t;
			body = b;
			group = g;
		}
	}

	/// <summary>
	/// XDE custom collision rules component.
	/// Defines collision behaviour between partitions of bodies (additional to the regular geometrical collisions).
	/// It enables/disables contact detection (XdeCollider) and normal reaction forces (XdeContact) between XDE bodies.
	/// Usually applied on a root XDE node (a Scene or a Wamp Agent).
	/// </summary>
	[AddComponentMenu("XDE/Collision/Xde Collision Rule Set")]
	public class XdeCollisionRuleSet : XdeBehaviour
	{
		public List<XdeCollisionRule> rules = new List<XdeCollisionRule>();
		public List<CGInfo> overrideRules = new List<CGInfo>();
		private Dictionary<XdeCollisionGroup, int> groupsRefs = new Dictionary<XdeCollisionGroup, int>();
		private List<XdeCollisionRule> fullRules = new List<XdeCollisionRule>();

		private static XdeCollisionRuleSet s_instance;

		/// <summary>
		/// Returns the main XDE collision rule set component in the active scene.
		/// </summary>
		/// <returns>The main XDE collision rule set.</returns>
		public static XdeCollisionRuleSet Instance
		{
			get
			{
				if (!EnabledInHierarchy(s_instance))
#if UNITY_2022_2_OR_NEWER
					s_instance = FindAnyObjectByType<XdeCollisionRuleSet>();
#else
					s_instance = FindObjectOfType<XdeCollisionRuleSet>();
#endif
				return s_instance;
			}
			private set
			{
				if (s_instance == value)
					return;
				if (!EnabledInHierarchy(s_instance))
					s_instance = value;
				else
					Debug.LogError(String.Format("Another {0} already exists on {1}. Ignoring the new one.",
						"XdeCollisionRuleSet", s_instance), s_instance);
			}
		}

		private bool invalidGroups = false;
		private bool orphanBodies = false;

		/// <summary>
		/// Tells whether the set contains invalid contact groups 
		/// (ie. exisiting groups not used by any rule or unrecognized groups used in its rules).
		/// It is valid after the PrepareBodyCollisionData method has been called.
		/// </summary>
		public bool InvalidGroups
		{
			get { return invalidGroups; }
		}

		/// <summary>
		/// Tells whether the set contains bodies in unrecognized contact groups.
		/// It is valid after the PrepareBodyCollisionData method has been called.
		/// </summary>
		public bool OrphanBodies
		{
			get { return orphanBodies; }
		}

		[Inject]
		private UCCollisionRuleSet m_ruleset;

		[Inject]
		private void Register()
		{
			if (interactionMatrix == null)
			{
				configLoaded = false;
				LoadConfiguration();
			}
			if (EnabledInHierarchy(this))
			{
				Instance = this;
				m_ruleset.RegisterBehaviour(this);
			}
		}

		private void Awake()
		{
			if (!configLoaded)
				LoadConfiguration();
		}

		private void Reset()
		{
			Instance = this;
			rules.Clear();
			rules.Add(null);
			CreateNewRule(0);
		}

		public XdeCollisionRule CreateNewRule(int index, bool loadDefaultGroup = false)
		{
			if ((index < 0) || (index >= rules.Count))
				return null;
			XdeCollisionRule r = ScriptableObject.CreateInstance<XdeCollisionRule>();
			r.name = SceneManager.GetActiveScene().name + "_Collisions";
			rules[index] = r;

			XdeCollisionGroup g;
			if (loadDefaultGroup)
				g = Resources.Load("Collision/DefaultGroup") as XdeCollisionGroup;
			else
			{
				g = ScriptableObject.CreateInstance<XdeCollisionGroup>();
				g.name = "DefaultGroup";
			}
			if (g != null)
			{
				r.groups.Add(g);
				CGInfo cgi = new CGInfo();
				cgi.groupA = g;
				cgi.groupB = g;
				cgi.mode = collision_mode.MODE_NONE;
				r.infos = new List<CGInfo>();
				r.infos.Add(cgi);
			}
			return r;
		}

		/// <summary>
		/// Returns the XDE collision rule set adapter component attached to the same game object.
		/// In wamp clients, it equals null unless the ruleset is attached to an XDE component.
		/// complementing the native set defined in the agent.
		/// </summary>
		internal UCCollisionRuleSet RuleSet
		{
			get { return m_ruleset; }
		}

		public override IUnityComponent UnityComponent
		{
			get { return m_ruleset; }
		}

		private bool configLoaded = false;

		// groupId => list(body)
		private Dictionary<XdeCollisionGroup, List<XdeBody>> groupBodyMap;
		// bodyId => list(groupId)
		private Dictionary<XdeBody, List<XdeCollisionGroup>> bodyMap;
		// list of XdeDisableCollisionPair components
		private List<XdeDisableCollisionPair> disabledPairs;

		/// <summary>
		/// The set of all valid contact groups included defined by the ruleset.
		/// Can be invalid after the ruleset has been disabled or destroyed.
		/// </summary>
		private List<XdeCollisionGroup> groupList;

		private xde_types.core.collision_mode[,] interactionMatrix;

		/// <summary>
		/// Returns the collision group to body map.
		/// </summary>
		public Dictionary<XdeCollisionGroup, List<XdeBody>> GroupMap
		{
			get
			{
				if (!configLoaded)
					LoadConfiguration();
				return groupBodyMap;
			}
		}

		/// <summary>
		/// Returns the body to collision group map.
		/// </summary>
		public Dictionary<XdeBody, List<XdeCollisionGroup>> BodyMap
		{
			get
			{
				if (!configLoaded)
					LoadConfiguration();
				return bodyMap;
			}
		}

		/// <summary>
		/// Returns the disable pairs.
		/// </summary>
		public List<XdeDisableCollisionPair> DisabledPairs
		{
			get
			{
				if (!configLoaded)
					LoadConfiguration();
				return disabledPairs;
			}
		}

		/// <summary>
		/// Returns the group identifier matrix.
		/// </summary>
		public xde_types.core.collision_mode[,] InteractionMatrix
		{
			get
			{
				if (!configLoaded)
					LoadConfiguration();
				return interactionMatrix;
			}
		}

		/// <summary>
		/// Returns the list of unique contact groups included in the collision rule set.
		/// </summary>
		public List<XdeCollisionGroup> UniqueGroups
		{
			get
			{
				if (!configLoaded)
					LoadConfiguration();
				return groupList;
			}
		}

		/// <summary>
		/// Returns the list of unique collision rules included in the collision rule set.
		/// </summary>
		public List<XdeCollisionRule> UniqueRules
		{
			get
			{
				if (!configLoaded)
					LoadConfiguration();
				return fullRules;
			}
		}

		/// <summary>
		/// Returns the contact group identifier map.
		/// </summary>
		public Dictionary<XdeCollisionGroup, int> GroupIdMap
		{
			get { return groupsRefs; }
		}

		/// <summary>
		/// Return the identifier of the collision group passed as argument.
		/// </summary>
		/// <param name="group">The group whose identifier must be returned.</param>
		public int GroupId(XdeCollisionGroup group)
		{
			if (GroupIdMap != null)
			{
				int idx = 0;
				if (group == null)
					return -1;
				if (GroupIdMap.TryGetValue(group, out idx))
					return idx;
			}
			return -1;
		}

		/// <summary>
		/// Returns the collision mode corresponding to collision groups of identifiers I and J.
		/// </summary>
		/// <param name="I">The first group identifier.</param>
		/// <param name="J">The second group identifier.</param>
		/// <returns>The applicable collision mode between these collision groups. All
		/// pairs of unrecognized collision groups are supposed to interact.</returns>
		public collision_mode GetMode(int I, int J)
		{
			if (!configLoaded)
				LoadConfiguration();
			if (InteractionMatrix != null)
				return InteractionMatrix[I, J];
			else
				return collision_mode.MODE_CONTACT;
		}


		/// <summary>
		/// Returns the collision mode corresponding to collision groups groupA and groupB.
		/// </summary>
		/// <param name="groupA">The first group.</param>
		/// <param name="groupB">The second group.</param>
		/// <returns>The applicable collision rule between these collision groups. All
		/// pairs of unrecognized collision groups are supposed to interact.</returns>
		public collision_mode GetMode(XdeCollisionGroup groupA, XdeCollisionGroup groupB)
		{
			if (!configLoaded)
				LoadConfiguration();
			if (GroupIdMap != null)
			{
				int iA = GroupId(groupA);
				int iB = GroupId(groupB);
				if (iA >= 0 && iB >= 0)
					return GetMode(iA, iB);
				return collision_mode.MODE_CONTACT;
			}
			else
			{
				return GetModeRaw(groupA, groupB);
			}
		}

		private collision_mode GetModeRaw(XdeCollisionGroup groupA, XdeCollisionGroup groupB)
		{
			foreach (XdeCollisionRule r in rules)
			{
				foreach (CGInfo cgi in r.infos)
				{
					if ((cgi.groupA == groupA && cgi.groupB == groupB) || (cgi.groupA == groupB && cgi.groupB == groupA))
						return cgi.mode;
				}
			}
			return collision_mode.MODE_CONTACT;
		}

		/// <summary>
		/// Merges all the XDE collision rule sets attached to components in the scene into a single one.
		/// The resulting rule set is attached to the scene root node.
		/// </summary>
		/// <returns>The number of destroyed rule sets.</returns>
		public static int MergeRuleSets()
		{
			XdeScene scene = XdeScene.Instance;
			if (scene == null)
				return 0;
			XdeCollisionRuleSet rs = scene.GetComponent<XdeCollisionRuleSet>();
#if UNITY_2022_2_OR_NEWER
			XdeCollisionRuleSet[] aRuleSets = FindObjectsByType<XdeCollisionRuleSet>(FindObjectsSortMode.None);
#else
			XdeCollisionRuleSet[] aRuleSets = FindObjectsOfType<XdeCollisionRuleSet>();
#endif
			if (aRuleSets.Length < 2)
				return 0;

			if (rs == null)
				rs = aRuleSets[0];
			List<XdeCollisionRule> rules = new List<XdeCollisionRule>(rs.rules);

			foreach (XdeCollisionRuleSet s in aRuleSets)
			{
				if (s == rs)
					continue;
				foreach (XdeCollisionRule r in s.rules)
				{
					if (r != null && !rules.Contains(r))
						rules.Add(r);
				}
				rs.overrideRules.AddRange(s.overrideRules);
				DestroyImmediate(s);
			}
			rs.rules = rules;

			return aRuleSets.Length - 1;
		}

		public void LoadConfiguration()
		{
			// wamp client : late initial config of runtime contacts
			if (m_ruleset != null && m_ruleset.ClientComponent != null)
				return;

#if UNITY_2022_2_OR_NEWER
			XdeAdditionalRules[] additionalRules = FindObjectsByType<XdeAdditionalRules>(FindObjectsSortMode.None);
#else
			XdeAdditionalRules[] additionalRules = FindObjectsOfType<XdeAdditionalRules>();
#endif

			foreach (XdeCollisionRule cr in rules)
			{
				if (!fullRules.Contains(cr))
					fullRules.Add(cr);
			}
			foreach (XdeAdditionalRules additional in additionalRules)
			{
				foreach (XdeCollisionRule cr in additional.rules)
				{
					if (!fullRules.Contains(cr))
						fullRules.Add(cr);
				}
			}
			UpdateUniqueGroups(additionalRules);
			UpdateGroupMatrix(additionalRules);
			configLoaded = true;
		}

		private void UpdateUniqueGroups(XdeAdditionalRules[] additional)
		{
			groupList = new List<XdeCollisionGroup>();
			groupsRefs.Clear();
			foreach (XdeCollisionRule r in rules)
			{
				if (r == null)
					continue;
				foreach (XdeCollisionGroup cg in r.groups)
				{
					if (cg == null || groupsRefs.ContainsKey(cg))
						continue;
					groupsRefs.Add(cg, groupList.Count);
					groupList.Add(cg);
				}
			}
			foreach (XdeAdditionalRules rr in additional)
			{
				if (rr == null)
					continue;
				foreach (XdeCollisionRule r in rr.rules)
				{
					if (r == null)
						continue;
					foreach (XdeCollisionGroup cg in r.groups)
					{
						if (cg == null || groupsRefs.ContainsKey(cg))
							continue;
						groupsRefs.Add(cg, groupList.Count);
						groupList.Add(cg);
					}
				}
			}
			foreach (CGInfo override_rule in overrideRules)
			{
				if (override_rule == null || override_rule.groupA == null || override_rule.groupB == null)
					continue;
				if (!groupsRefs.ContainsKey(override_rule.groupA) && !groupsRefs.ContainsKey(override_rule.groupA))
				{
					groupsRefs.Add(override_rule.groupA, groupList.Count);
					groupList.Add(override_rule.groupA);
				}
				if (override_rule.groupB != override_rule.groupA && !groupsRefs.ContainsKey(override_rule.groupB))
				{
					groupsRefs.Add(override_rule.groupB, groupList.Count);
					groupList.Add(override_rule.groupB);
				}
			}
		}


		private void InsertMatrixValue(CGInfo cginfo, XdeCollisionRule rule)
		{
			int idxA;
			int idxB;
			if (cginfo.groupA != null && cginfo.groupB != null &&
				groupsRefs.TryGetValue(cginfo.groupA, out idxA) && groupsRefs.TryGetValue(cginfo.groupB, out idxB))
			{
				interactionMatrix[idxA, idxB] = cginfo.mode;
				interactionMatrix[idxB, idxA] = cginfo.mode;
			}
			else
			{
				if (rule != null)
					Debug.LogWarning("invalid contact info in rule " + rule.name);
				else
					Debug.LogWarning("invalid contact info in rule set overrides");
			}
		}

		private void UpdateGroupMatrix(XdeAdditionalRules[] additional)
		{
			int N = groupList.Count;
			interactionMatrix = new xde_types.core.collision_mode[N, N];
			foreach (XdeCollisionRule r in rules)
			{
				if (r == null)
					continue;
				foreach (CGInfo cginfo in r.infos)
				{
					InsertMatrixValue(cginfo, r);
				}
			}
			foreach (CGInfo cginfo in overrideRules)
			{
				InsertMatrixValue(cginfo, null);
			}
			foreach (XdeAdditionalRules rules in additional)
			{
				foreach (XdeCollisionRule r in rules.rules)
				{
					if (r == null)
						continue;
					foreach (CGInfo cginfo in r.infos)
					{
						InsertMatrixValue(cginfo, r);
					}
				}
			}
		}

		/// <summary>
		/// Adds more groups to the list. Usually executed as a result of creating new group assets in the editor.
		/// </summary>
		/// <param name="groups">The list of groups to add to the one defined by the ruleset.</param>
		public void AddGroups(List<XdeCollisionGroup> groups)
		{
			if (!configLoaded)
				LoadConfiguration();

			// wamp client : already handled by wamp agent
			if (m_ruleset != null && m_ruleset.ClientComponent != null)
				return;

			List<XdeCollisionGroup> newList = new List<XdeCollisionGroup>(groupList);
			foreach (XdeCollisionGroup g in groups)
			{
				if (g != null && !groupsRefs.ContainsKey(g))
				{
					groupsRefs.Add(g, newList.Count);
					newList.Add(g);
				}
			}
			int oldN = groupList.Count;
			int N = newList.Count;
			if (N == oldN)
				return;
			xde_types.core.collision_mode[,] newMat = new xde_types.core.collision_mode[N, N];
			for (int i = 0; i < oldN; i++)
			{
				for (int j = 0; j < oldN; j++)
					newMat[i, j] = interactionMatrix[i, j];
			}
			groupList = newList;
			interactionMatrix = newMat;
		}

		/// <summary>
		/// Removes some groups from the list. Usually executed as a result of deleting group assets in the editor.
		/// </summary>
		/// <param name="groups">The groups to remove from the one defined by the ruleset.</param>
		public void RemoveGroups(List<XdeCollisionGroup> groups)
		{
			if (!configLoaded)
				LoadConfiguration();

			// wamp client : already handled by wamp agent
			if (m_ruleset != null && m_ruleset.ClientComponent != null)
				return;

			int oldN = groupList.Count;
			bool[] removedGroupIndex = new bool[oldN];
			bool removed = false;
			foreach (XdeCollisionGroup g in groups)
			{
				int i;
				if (g != null && groupsRefs.TryGetValue(g, out i))
				{
					removedGroupIndex[i] = true;
					removed = true;
					continue;
				}
			}
			if (!removed)
				return;

			List<XdeCollisionGroup> newList = new List<XdeCollisionGroup>();
			int[] indexes = new int[oldN];
			int offset = 0;
			for (int i = 0; i < oldN; i++)
			{
				XdeCollisionGroup g = groupList[i];
				if (removedGroupIndex[i])
				{
					indexes[i] = -1;
					groupsRefs.Remove(g);
					offset++;
				}
				else
				{
					newList.Add(g);
					indexes[i] = offset;
					if (offset > 0)
						groupsRefs[g] -= offset;
				}
			}

			int N = newList.Count;
			xde_types.core.collision_mode[,] newMat = new xde_types.core.collision_mode[N, N];
			for (int z = 0; z < oldN; z++)
			{
				if (indexes[z] >= 0)
				{
					int i = z - indexes[z];
					for (int w = 0; w <= z; w++)
					{
						if (indexes[w] >= 0)
						{
							int j = w - indexes[w];
							newMat[i, j] = interactionMatrix[z, w];
							newMat[j, i] = interactionMatrix[z, w];
						}
					}
				}
			}
			groupList = newList;
			interactionMatrix = newMat;
		}

		public void SetInteractions(List<CGInfo> infos)
		{
			foreach (CGInfo g in infos)
				SetInteractionMode(g.groupA, g.groupB, g.mode);
		}

		/// <summary>
		/// Inserts the information of a collision rule into the matrix.
		/// Used after collision rules modification in the editor.
		/// </summary>
		/// <param name="rule">The collision rules to insert.</param>
		public void IntegrateRule(XdeCollisionRule rule)
		{
			AddGroups(rule.groups);
			SetInteractions(rule.infos);
		}

		public void RemoveRule(XdeCollisionRule rule)
		{
			RemoveGroups(rule.groups);
		}

		/// <summary>
		/// Populates all internal collision data from the XDE bodies present in the scene.
		/// Must be called before the rule set is first used, and after any change to collision groups.
		/// </summary>
		public void PrepareBodyCollisionData()
		{
			invalidGroups = false;
			orphanBodies = false;
			groupBodyMap = new Dictionary<XdeCollisionGroup, List<XdeBody>>();
			bodyMap = new Dictionary<XdeBody, List<XdeCollisionGroup>>();
			foreach (XdeCollisionGroup cg in groupList)
			{
				if (cg == null)
					continue;
				groupBodyMap.Add(cg, new List<XdeBody>());
			}

#if UNITY_2022_2_OR_NEWER
			XdeBody[] bodies = FindObjectsByType<XdeBody>(FindObjectsSortMode.None);
#else
			XdeBody[] bodies = FindObjectsOfType<XdeBody>();
#endif
			foreach (XdeBody b in bodies)
			{
				if (b.collisionGroups != null && b.collisionGroups.Count > 0)
				{
					List<XdeCollisionGroup> bcl = new List<XdeCollisionGroup>(b.collisionGroups.Count);

					foreach (XdeCollisionGroup g in b.collisionGroups)
					{
						if (g == null)
							continue;
						if (groupBodyMap.ContainsKey(g))
						{
							groupBodyMap[g].Add(b);
							bcl.Add(g);
						}
						else
						{
							orphanBodies = true;
						}
					}
					if (bcl.Count > 0)
						bodyMap.Add(b, bcl);
				}
			}

			disabledPairs = new List<XdeDisableCollisionPair>();

#if UNITY_2022_2_OR_NEWER
			XdeDisableCollisionPair[] pairs = FindObjectsByType<XdeDisableCollisionPair>(FindObjectsSortMode.None);
#else
			XdeDisableCollisionPair[] pairs = FindObjectsOfType<XdeDisableCollisionPair>();
#endif
			foreach (XdeDisableCollisionPair dp in pairs)
			{
				if (dp.isActiveAndEnabled && dp.bodyI != null && dp.bodyJ != null)
				{
					if (!bodyMap.ContainsKey(dp.bodyI))
						bodyMap.Add(dp.bodyI, new List<XdeCollisionGroup>());
					if (!bodyMap.ContainsKey(dp.bodyJ))
						bodyMap.Add(dp.bodyJ, new List<XdeCollisionGroup>());
					disabledPairs.Add(dp);
				}
			}
		}

		public async void SetInteractionMode(int gidA, int gidB, xde_types.core.collision_mode mode)
		{
			await SetInteractionModeAsync(gidA, gidB, mode);
		}

		public async void SetInteractionMode(XdeCollisionGroup gA, XdeCollisionGroup gB, xde_types.core.collision_mode mode)
		{
			await SetInteractionModeAsync(gA, gB, mode);
		}

		public async void AddBodyToGroup(XdeCollisionGroup group, XdeBody body, bool applyChanges, bool updateBody)
		{
			await AddBodyToGroupAsync(group, body, applyChanges);
			// curious case of the second time group creation (the XdeCollisionGroupEditor
			// remove_at callback is executed before the other callbacks that call this function)
			if (updateBody)
				body.collisionGroups.Add(group);
		}

		public async void RemoveBodyFromGroup(XdeCollisionGroup group, XdeBody body, bool applyChanges, bool updateBody)
		{
			await RemoveBodyFromGroupAsync(group, body, applyChanges);
			if (updateBody)
				body.collisionGroups.Remove(group);
		}

		public async void MoveBody(XdeCollisionGroup from, XdeCollisionGroup to, XdeBody body, bool applyChanges, bool updateBody)
		{
			await RemoveBodyFromGroupAsync(from, body, false);
			await AddBodyToGroupAsync(to, body, applyChanges);
			if (updateBody)
			{
				for (int icg = 0; icg < body.collisionGroups.Count; icg++)
				{
					if (body.collisionGroups[icg] == from)
						body.collisionGroups[icg] = to;
				}
			}
		}

		public async void GroupChangeOperation(List<BodyGroupOperation> operations)
		{
			await GroupChangeOperationAsync(operations);
		}

		public async Task GroupChangeOperationAsync(List<BodyGroupOperation> operations)
		{
			if (m_ruleset != null) // null only for tests
				await m_ruleset.MultiGroupOperation(operations);
		}

		public async Task SetInteractionModeAsync(int gidA, int gidB, xde_types.core.collision_mode mode)
		{
			if (gidA >= 0 && gidA < groupList.Count && gidB >= 0 && gidB < groupList.Count)
			{
				// tests : on runtime (instance ! = null) and not on agent client (null)
				interactionMatrix[gidA, gidB] = mode;
				interactionMatrix[gidB, gidA] = mode;
				if (m_ruleset != null) // null only for tests
					await m_ruleset.SetInteraction(gidA, gidB, mode);
			}
			else
			{
				Debug.LogWarning(String.Format("SetInteractionMode : groups identifier {0} or {1} invalid", gidA, gidB));
			}
		}

		public async Task SetInteractionModeAsync(XdeCollisionGroup gA, XdeCollisionGroup gB, xde_types.core.collision_mode mode)
		{
			if (gA == null || gB == null)
				return;
			if (!configLoaded)
				LoadConfiguration();
			int idxA = GroupId(gA);
			int idxB = (gA == gB) ? idxA : GroupId(gB);

			if (idxA >= 0 && idxB >= 0)
				await SetInteractionModeAsync(idxA, idxB, mode);
			else
				Debug.LogWarning(String.Format("SetInteractionMode : unknown groups {0} or {1}", gA.name, gB.name));
		}

		public async Task AddBodyToGroupAsync(XdeCollisionGroup group, XdeBody body, bool applyChanges)
		{
			// tests
			if (m_ruleset != null)
			{
				await m_ruleset.AddBody(group, body);
				if (applyChanges)
					await m_ruleset.UpdateCollisions();
			}
		}

		public async Task RemoveBodyFromGroupAsync(XdeCollisionGroup group, XdeBody body, bool applyChanges)
		{
			// tests
			if (m_ruleset != null)
			{
				await m_ruleset.RemoveBody(group, body);
				if (applyChanges)
					await m_ruleset.UpdateCollisions();
			}
		}
	}
}
