using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

namespace RalmeTor.Core
{
	/// <summary>
	/// Assigns ids to registered behaviours and keeps a two-way map between ids and live
	/// behaviours, so a copied object whose id collides with a live one gets a fresh id.
	/// </summary>
	public static class XsmUIDManager
	{
		static bool trace = false;

		// unity Inspector requires Monobehaviours in its components (hence, a method GetComponent)
		// we want to freely decide the hierarchy, without being bound to a class heritage hierarchy
		// So to prevent hidden Monobehaviors to manage their UIDs, they have to register themselves to the manager first
		// This manager is static, not a Monobehaviour, so it does not appear in Unity's Inspector
		// to prevent the operation of copy/pasting objects, to break the object IDs, each registered object has its ID checked beforehand.


		public static int GenerateUIDRandom ()
		{
			// A new unseeded Random per call; the loop below only rejects 0, so a result is
			// positive but may collide with ids already in use.
			System.Random rand = new System.Random ();
			int rep;
			do {
				// cannot return 0 because some computations rely on the fact that, if an object has an id different from 0, it means the application thinks this object was referenced in the scene
				rep = rand.Next ();
			} while (rep == 0);
			return rep;
		}
		
		static int uidNext = 1;
		/// <summary>
		/// Sequential ids; the counter increments with no overflow check, so past int.MaxValue it
		/// wraps to negative values.
		/// </summary>
		public static int GenerateUID() {
			return uidNext++;
		}
		
		/// <summary>
		/// Skips every counter value already mapped to a behaviour, so the result is never an id
		/// currently present in m_IDtoObj.
		/// </summary>
		public static int GetSafeUID() {
			int possibility;
			do {
				possibility = GenerateUID();
			} while (m_IDtoObj.ContainsKey(possibility));
			return possibility;
		}

		/// <summary>
		/// True if at least one registered suspect is not null, so a list holding only destroyed
		/// entries counts as having no new items.
		/// </summary>
		public static bool NewItems {
			get {
				for (int i = 0; i < suspects.Count; i++) {
					if (suspects [i] != null) {
						return true;
					}
				}
				return false;
			}
		}

		// only searches in loaded objects
		public static XsmUniqueBehaviour GetBehaviourFromId (int id)
		{
			XsmUniqueBehaviour tmpresult;
			if (m_IDtoObj.TryGetValue (id, out tmpresult)) {
				if (tmpresult != null) {
					return tmpresult;
				} else {
					// the referenced behaviour has been destroyed
					return null;
				}
			}
			else {
				// referenced object not found yet
				// it may be because it was not loaded yet, or because it no longer exists
				return null;
			}
		}
		
		static Dictionary<XsmUniqueBehaviour, int> m_ObjToID = new Dictionary<XsmUniqueBehaviour, int> ();
		static Dictionary<int, XsmUniqueBehaviour> m_IDtoObj = new Dictionary<int, XsmUniqueBehaviour> ();
		
		public static void Clear ()
		{
			m_ObjToID.Clear ();
			m_IDtoObj.Clear ();
			ResetIDNext ();
		}

		static void ResetIDNext ()
		{
			// After a reset the counter starts at 1, as at startup; BumpId raises it above any id
			// already seen.
			uidNext = 1;
		}
		
		static void AttributeID (XsmUniqueBehaviour aID)
		{
			// Kept only for the trace message.
			int previousID = aID.Id;
			aID.Id = GetSafeUID ();
			// Add throws if the id is already mapped, which GetSafeUID rules out.
			m_IDtoObj.Add (aID.Id, aID);
			if (m_ObjToID.ContainsKey (aID)) {
				m_ObjToID.Remove (aID);
			}
			m_ObjToID.Add (aID, aID.Id);
			// Collected so that UpdateNewItems can sort the changes into scene items and prefab
			// items.
			modified.Add (aID);
			if (trace) {
				Debug.Log (string.Format ("attributed id {0} instead of {1} to {2}:{3}", aID.Id, previousID, aID.name, aID.GetType ().Name), aID.gameObject);
			}
		}

		static List<XsmUniqueBehaviour> modified; // intermediate variable to return values to UpdateNewItems

		/// <summary>
		/// Updates the new items.
		/// </summary>
		/// <param name="modifiedElmts">Modified elmts.</param>
		/// <param name="modifiedPrefabs">Modified prefabs.</param>
		public static void UpdateNewItems (out  List<XsmUniqueBehaviour> modifiedElmts, out List<XsmUniqueBehaviour> modifiedPrefabs)
		{
			// The out lists are always created, even on the early return, so callers never get
			// null.
			modified = new List<XsmUniqueBehaviour> ();		
			modifiedElmts = new List<XsmUniqueBehaviour> ();		
			modifiedPrefabs = new List<XsmUniqueBehaviour> ();		


			if (!NewItems) {
				return;
			}


			List<Scene> loadedScenes = new List<Scene> ();
			for (int i = 0; i < SceneManager.sceneCount; i++) {
				loadedScenes.Add (SceneManager.GetSceneAt (i));
			}

			List <bool> ready = new List<bool> ();
			List<bool> copy = new List<bool> ();
		    List<bool> isInPrefab = new List<bool> ();
			for (int i = 0; i < suspects.Count; i++) {
				if(suspects[i] == null) {
					ready.Add(false);
					copy.Add(false);
					isInPrefab.Add(false);
                }
                else
                {
					// A scene with a name but no path is taken to mean the object is a copy
					// outside any saved scene; such items get no id and are dropped from tracking
					// below.
					bool itisACopy = string.IsNullOrEmpty(suspects[i].gameObject.scene.path) && !string.IsNullOrEmpty(suspects[i].gameObject.scene.name);
					copy.Add(itisACopy);
					if (itisACopy)
					{
						ready.Add(false);
						isInPrefab.Add(false);
					}
					else
					{
                        bool prefabScene = suspects[i].gameObject.scene.isSubScene;
						isInPrefab.Add(prefabScene);
						// Prefab sub-scenes count as ready even though they are not in the
						// loaded-scene list.
						ready.Add(prefabScene || loadedScenes.Contains(suspects[i].gameObject.scene));
					}
				}
			}
			
			// Every ready id is bumped before any check, so ids attributed in the next pass start
			// above all ids held by ready items.
			for (int i = 0; i < suspects.Count; i++) {
				if (ready[i]) {
					// mémorisation des Id utilisés
					BumpId (suspects [i].Id);
				}
			}
			
			// modified is cleared per item so that each item's changes go only to its own prefab
			// or scene list.
			for (int i = 0; i < suspects.Count; i++) {
				if (ready [i]) {					
					modified.Clear ();

					// the item is part of a loaded scene, we reattributed it an id if needed
					CheckBehaviour (suspects [i]);
					if(isInPrefab[i]) {
						modifiedPrefabs.AddRange (modified);
					} else {
						modifiedElmts.AddRange (modified);
					}
				}
			}
			
			// Walks backwards so RemoveAt does not shift indices still to be visited; items that
			// are neither ready nor copies, including nulls, stay for a later call.
			for (int i = suspects.Count - 1; i >= 0; i--) {
				if (ready [i]) {
					// the item is part of a loaded scene and has been checked
					suspects.RemoveAt (i);
				}
				else if(copy[i]) {
					suspects [i].Id = suspects [i].Id;
					// the item is not part of a scene : it is a copy of an existing element, it is no longer tracked
					suspects.RemoveAt (i);
				}
			}
		}


		static void BumpId (int nVal)
		{
			// Example: uidNext 5 and nVal 9 gives uidNext 10; a lower nVal leaves it unchanged.
			if (nVal >= uidNext) {
				uidNext = nVal + 1;				
			}
		}

		static void CheckBehaviour (XsmUniqueBehaviour aID)
		{
			// if the behaviour has an ID 0, it means that it has to be reattributed an ID anyway
			if (aID.Id == 0)
				AttributeID (aID);

			int knownIdForTheBehaviour;
			// When the id is 0, AttributeID has just added the behaviour, so this branch is taken
			// and the new id is kept.
			if (m_ObjToID.TryGetValue (aID, out knownIdForTheBehaviour)) {
				aID.Id = knownIdForTheBehaviour;
				if (!m_IDtoObj.ContainsKey (knownIdForTheBehaviour)) {
					m_IDtoObj.Add (knownIdForTheBehaviour, aID);
				}
				// the behaviour is already known. Nothing else to do
				return;
			}
			else {
				// m_ObjToID has no entry for aID
				XsmUniqueBehaviour ownerOfTheId;
				if (!m_IDtoObj.TryGetValue (aID.Id, out ownerOfTheId)) {
					// the id has no id->behaviour mapping yet
					// the id must be used by the awaken behaviour
					m_IDtoObj.Add (aID.Id, aID);
					m_ObjToID.Add (aID, aID.Id);
					BumpId (aID.Id);
				}
				else {
					if (ownerOfTheId == aID) {
						m_ObjToID.Add (aID, aID.Id);
						// the Id and the behaviour are already correctly paired
						BumpId (aID.Id);
					}
					else {
						// this behaviour wants an id that is already known, and refers to another behaviour
						// if the other behaviour has been destroyed, this behaviour takes over its id
						if (ownerOfTheId == null)
						{
							// A mapping whose behaviour was destroyed is handed to the newcomer,
							// keeping references to that id valid.
							m_IDtoObj[aID.Id] = aID;
							m_ObjToID.Add(aID, aID.Id);
							BumpId(aID.Id);
						}
						// otherwise the object was copy/pasted, so it gets a new id
						else
						{
							AttributeID (aID);
						}
					}
				}
			}
		}

		public static  void RegisterID (XsmUniqueBehaviour aID)
		{
			// Registration only queues the behaviour; ids are checked and assigned later by
			// UpdateNewItems.
			suspects.Add (aID);
		}
		
		static List<XsmUniqueBehaviour> suspects = new List<XsmUniqueBehaviour> ();

		public static void UnregisterID(XsmUniqueBehaviour aID) 
		{
			m_IDtoObj.Remove (aID.Id);
			m_ObjToID.Remove (aID);
			// When the last mapping is removed the counter restarts, so new ids can repeat ones
			// that were used before.
			if (m_IDtoObj.Count == 0) 
			{
				ResetIDNext();
			}
		}

		public static void Update ()
		{
			if (NewItems) {
				List<XsmUniqueBehaviour> modifiedElmts;
				List<XsmUniqueBehaviour> modifiedPrefabs;
				UpdateNewItems (out modifiedElmts, out modifiedPrefabs);
			}
		}
	}
}
