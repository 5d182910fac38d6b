/*
 * A rule asset that lists collision groups and the CGInfo entries pairing them. It also keeps a
 * symmetric matrix, indexed by each group's position in groups, that caches the entry for each
 * pair. GetInfo builds the matrix on first use, and ResetMatrix drops it. CopyGroupRules and
 * CleanUp edit infos and then rebuild it. Matrix indices are list positions, so after groups
 * changes the matrix must be reset or rebuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using xde_types.core;

namespace RalmeTor.Core.Collision
{
	[Serializable]
	[CreateAssetMenu(fileName = "CollisionRule", menuName = "XDE/CollisionRule", order = 1)]
	public class XdeCollisionRule : ScriptableObject
	{
		[HideInInspector]
		public string ruleName;

		public List<XdeCollisionGroup> groups = new List<XdeCollisionGroup>();
		public List<CGInfo> infos = new List<CGInfo>();

		/// <summary>
		/// Null until built. Cells [i,j] and [j,i] always hold the same CGInfo, and a pair with no
		/// entry stays null.
		/// </summary>
		private CGInfo[,] matrix;

		/// <summary>
		/// Returns the first matching position by equality, or -1 for a null or absent group.
		/// </summary>
		public int GetGroupIndex(XdeCollisionGroup g)
		{
			if (g == null)
				return -1;
			for (int i = 0; i < groups.Count; i++)
				if (g == groups[i])
					return i;
			return -1;
		}

		public void ResetMatrix()
		{
			matrix = null;
		}

		public void UpdateMatrix()
		{
			// A later entry for the same pair overwrites an earlier one. Entries whose groups are
			// not in groups are skipped.
			matrix = new CGInfo[groups.Count, groups.Count];
			foreach (CGInfo cgi in infos)
			{
				int index1 = GetGroupIndex(cgi.groupA);
				int index2 = GetGroupIndex(cgi.groupB);
				if ((index1 >= 0) && (index2 >= 0))
				{
					matrix[index1, index2] = cgi;
					matrix[index2, index1] = cgi;
				}
			}
		}

		/// <summary>
		/// i and j are not checked, so the caller must pass the positions of ci's groups within the
		/// current matrix size.
		/// </summary>
		public void AddInfo(CGInfo ci, int i, int j)
		{
			infos.Add(ci);
			if (matrix != null)
			{
				matrix[i, j] = ci;
				matrix[j, i] = ci;
			}
		}

		public CGInfo GetInfo(int i, int j)
		{
			if (matrix == null)
				UpdateMatrix();
			// Out-of-range indices, including -1 from GetGroupIndex, return null instead of
			// throwing.
			if ((i >= 0) && (i < groups.Count) && (j >= 0) && (j < groups.Count))
				return matrix[i, j];
			else
				return null;
		}

		public void CopyGroupRules(XdeCollisionGroup from, XdeCollisionGroup to)
		{
			List<CGInfo> def = new List<CGInfo>();
			foreach (CGInfo cgi in infos)
			{
				// Entries in contact mode are not copied.
				if (cgi.mode == collision_mode.MODE_CONTACT)
					continue;
				XdeCollisionGroup cgother = null;
				if (cgi.groupA == from)
					cgother = cgi.groupB;
				if (cgi.groupB == from)
					cgother = cgi.groupA;
				if (cgother == null)
					continue;
				CGInfo ncgi = new CGInfo();
				ncgi.groupA = to;
				ncgi.groupB = cgother;
				ncgi.mode = cgi.mode;
				def.Add(ncgi);
				// A from/from entry yields both to/from and to/to, so the new group gets a rule
				// with itself.
				if (cgi.groupA == cgi.groupB)
				{
					CGInfo mycgi = new CGInfo();
					mycgi.mode = cgi.mode;
					mycgi.groupA = to;
					mycgi.groupB = to;
					def.Add(mycgi);
				}
			}
			// Entries are appended only after the loop, because adding to infos while enumerating
			// it would throw.
			infos.AddRange(def);
			UpdateMatrix();
		}

		/// <summary>
		/// Removes invalid contact groups and info (duplicate/null groups) from rule
		/// </summary>
		/// <param name="cleanGroups">Removes null groups from the rule list if true
		/// (if set to false, null contact group are not considered valid for CGInfo anymore)
		/// </param>
		public void CleanUp(bool cleanGroups = false)
		{
			// remove null and duplicate groups
			Dictionary<XdeCollisionGroup, bool> d_set = new Dictionary<XdeCollisionGroup, bool>();
			foreach (XdeCollisionGroup g in groups)
			{
				if (g != null)
					d_set[g] = true;
			}

			if (cleanGroups)
			{
				groups = new List<XdeCollisionGroup>(d_set.Keys);
			}

			// remove duplicate information
			List<CGInfo> finfo = new List<CGInfo>(infos.Count);
			Dictionary<string, CGInfo> cgset = new Dictionary<string, CGInfo>();
			foreach (CGInfo info in infos)
			{
				if (info != null && info.groupA != null && info.groupB != null && d_set.ContainsKey(info.groupA) && d_set.ContainsKey(info.groupB))
				{
					// key consisting of the IDs of the two collision groupss
					string key;
					int hash1 = info.groupA.Id.GetHashCode();
					int hash2 = info.groupB.Id.GetHashCode();
					// Ordering by hash gives A/B and B/A the same key, so only the first entry for
					// each unordered pair is kept.
					if (hash1 <= hash2)
						key = info.groupA.Id + "/" + info.groupB.Id;
					else
						key = info.groupB.Id + "/" + info.groupA.Id;
					if (!cgset.ContainsKey(key))
					{
						finfo.Add(info);
						cgset.Add(key, info);
					}
				}
			}

			infos = finfo;

			UpdateMatrix();
		}

		public void CopyFrom(XdeCollisionRule rule)
		{
			// Groups are shared with the source, but each CGInfo is cloned. The matrix is dropped
			// and rebuilt on the next GetInfo.
			groups = new List<XdeCollisionGroup>(rule.groups);
			infos = new List<CGInfo>(rule.infos.Count);
			foreach (CGInfo info in rule.infos)
				infos.Add(new CGInfo(info));
			ResetMatrix();
		}
	}
}
