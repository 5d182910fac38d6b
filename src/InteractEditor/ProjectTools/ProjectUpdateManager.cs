/*
 * Rewrites serialized script references in project assets so that they point at a script's current
 * guid and fileID pair instead of earlier ones. A JSON history file is loaded into ProjectHistory,
 * where each ScriptHistory pairs the current ScriptRecord of a script with its earlier records.
 * UpdateAllRefs asks for confirmation and checks that the file exists. UpdateProject then scans
 * every prefab, scene, asset and preset under Assets and replaces, as text, each reference that
 * matches an earlier record with the current one. The asset database is refreshed at the end so
 * Unity picks up the edited files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEditor.PackageManager;
using UnityEditor.PackageManager.Requests;
using UnityEngine;
using Object = System.Object;

namespace InteractEditor.ProjectTools
{
	/// <summary>
	/// One identity of a script. guid and fileId form the pair that asset files reference, while
	/// assembly, namespaceName and name describe the class. Public fields let JsonUtility fill
	/// them.
	/// </summary>
	[Serializable]
	class ScriptRecord
	{
		public string guid;
		public long fileId;

		public string assembly;
		public string namespaceName;
		public string name;
		
		/// <summary>
		/// Strict comparison of all five fields. Unlike == below, a null namespace and an empty one
		/// count as different here.
		/// </summary>
		public override bool Equals(Object obj)
		{
			ScriptRecord other = obj as ScriptRecord;
			return other is not null &&
			       guid == other.guid &&
			       fileId == other.fileId &&
			       assembly == other.assembly && 
			       namespaceName == other.namespaceName && 
			       name == other.name;
		}
		
		public override int GetHashCode() => HashCode.Combine(guid, fileId, assembly, namespaceName, name);

		/// <summary>
		/// Two nulls are equal and a single null is not. The namespace test treats null and ""
		/// alike, so records whose namespaces are null and "" are equal by == but not by Equals.
		/// </summary>
		public static bool operator ==(ScriptRecord p_a, ScriptRecord p_b) 
		{
			if ((p_a is null && p_b is not null) || (p_a is not null && p_b is null))
				return false;
			
			if (p_a is null)
				return true; 
			
			return p_a.guid == p_b.guid && 
			       p_a.fileId == p_b.fileId && 
			       p_a.assembly == p_b.assembly && 
			       (p_a.namespaceName == p_b.namespaceName || (string.IsNullOrEmpty(p_a.namespaceName) && string.IsNullOrEmpty(p_b.namespaceName))) && 
			       p_a.name == p_b.name;
		}
		
		public static bool operator !=(ScriptRecord p_a, ScriptRecord p_b) => !(p_a == p_b);  
	}

	[Serializable]
	class ScriptHistory
	{
		public ScriptRecord current = null;
		public ScriptRecord[] previous = null;
	}

	[Serializable]
	class ProjectHistory
	{
		/// <summary>
		/// Filled by JsonUtility from the history file.
		/// </summary>
		public ScriptHistory[] histories = null;

		/// <summary>
		/// Returns true when no history matches the script, or when the matched history's current
		/// record differs from it by ==.
		/// </summary>
		public bool HasScriptChanged(ScriptRecord p_script)
		{
			ScriptRecord current = GetRelatedScriptHistory(p_script)?.current;
			if (current == null)
				return true;

			return current != p_script;
		}
		
		/// <summary>
		/// A history matches if its current record or any earlier one has the same name, or the
		/// same guid and fileId pair. The first match in array order wins.
		/// </summary>
		public ScriptHistory GetRelatedScriptHistory(ScriptRecord p_script)
		{
			foreach (var current in histories)
			{
				List<ScriptRecord> scriptRecords = new List<ScriptRecord>();
				scriptRecords.Add(current.current);
				scriptRecords.AddRange(current.previous);
				
				foreach (var previous in scriptRecords)
				{
					if (previous.name == p_script.name || (previous.guid == p_script.guid && previous.fileId == p_script.fileId))
					{
						return current;
					}
				}
			}

			// The fallback compares only current names, which the loop above has already tested.
			return histories.FirstOrDefault(p_hist => p_hist.current.name == p_script.name);
		} 
	}

	static class ProjectUpdater
	{
		/// <summary>
		/// Relative path, resolved against the project root, which is the editor's working
		/// directory.
		/// </summary>
		static readonly string ProjectHistoryPath = "Assets/INTERACT/00_CORE/Editor/Tools/InteractScriptsHistory.json";
		static readonly List<string> FileExt = new List<string>() { ".prefab", ".unity", ".asset", ".preset" };
		/// <summary>
		/// Asset paths must start with one of these roots, so anything under Packages is skipped.
		/// </summary>
		static readonly List<string> RootFolders = new List<string>()
		{
			"Assets",
		};
		
		#region Public API
		
		[MenuItem("Help/INTERACT/Update project references")]
		public static void UpdateAllRefs()
		{
			// Nothing is touched unless the user picks "Yes".
			if (EditorUtility.DisplayDialog("Update Project References", 
				    "Are you sure you want to update all project " +
				    "references?\nThis process may break your project. Please make sure to back up your project before doing this operation.", 
				    "Yes", "No"))
			{
				if (!File.Exists(ProjectHistoryPath))
				{
					Debug.Log("Couldn't find interact scripts history file. Aborting.");
					return;
				}
				
				EditorUtility.DisplayProgressBar("Update project references", "Starting update...", 0.0f);
				string historyContent = File.ReadAllText(ProjectHistoryPath);
				UpdateProject(JsonUtility.FromJson<ProjectHistory>(historyContent));
			}
		}
		
		#endregion

		static void UpdateProject(ProjectHistory p_projectHistory)
		{
			EditorUtility.DisplayProgressBar("Update project references", "Parsing files", 0.0f);
			
			// For example, "Assets/Scenes/Main.unity" passes, "Packages/x/a.prefab" fails on the
			// root test and "Assets/tex.png" fails on the extension test.
			string[] filesToUpdate = AssetDatabase.GetAllAssetPaths().Where((p_path) => RootFolders.Any(p_path.StartsWith) && FileExt.Any(p_path.EndsWith)).ToArray();
			int totalFiles = filesToUpdate.Length;
			int currentFileIndex = 0; 
			
			foreach (var file in filesToUpdate)
			{ 
				// The label shows the index before it is incremented and the fraction uses it
				// after, so the first of 10 files reads 0/10 with the bar at 0.1.
				EditorUtility.DisplayProgressBar("Update project references", $"Updating file {Path.GetFileName(file)} ({currentFileIndex++}/{totalFiles})", (float) currentFileIndex / totalFiles);

				// Replacements accumulate in fileContent, so each later record is matched against
				// text that already holds the earlier rewrites.
				string fileContent = File.ReadAllText(file, Encoding.UTF8);
				

				foreach (ScriptHistory scriptHistory in p_projectHistory.histories)
				{
					// A history without a current record has no target to point to and is skipped.
					if(scriptHistory.current == null)
						continue;
					
					foreach (ScriptRecord previousRecord in scriptHistory.previous)
					{
						Regex r = GetReferenceRegex(previousRecord.guid, previousRecord.fileId);
						Match match = r.Match(fileContent);

						if (match.Success )
						{
							String newRef = GetReferenceFormat(scriptHistory.current.guid, scriptHistory.current.fileId); 
							
							fileContent = r.Replace(fileContent, newRef);
							// The file is written after each matching record, so a file that
							// matches several records is written several times.
							File.WriteAllText(file, fileContent);
						}
					}
				}
			}
			
			EditorUtility.DisplayProgressBar("Update project references", "Refresh Unity", 0.99f);
			EditorUtility.ClearProgressBar();
			AssetDatabase.Refresh();
		}

		static Regex GetReferenceRegex(string p_guid, long p_fileId)
		{
			// The pattern matches an inline object reference and allows any whitespace after
			// "fileID:" and after each comma. For example, fileId 42 and guid abc give
			// {fileID:\s+42,\s+guid: abc,\s+type: 3}.
			return new Regex(@"{fileID:\s+"+ p_fileId.ToString() + @",\s+guid: " + p_guid + @",\s+type: 3}" , RegexOptions.Multiline | RegexOptions.Compiled);
		}
		
		public static string GetReferenceFormat(string p_guid, long p_fileId)
		{
			// Emits the single-space form, e.g. "{fileID: 42, guid: abc, type: 3}". The doubled
			// braces produce literal braces.
			return $"{{fileID: {p_fileId}, guid: {p_guid}, type: 3}}"; 
		}
	}
}
