/*
 * Saves swept volume meshes as a mesh asset plus a prefab, and places those prefabs in the scene
 * once the editor is back in edit mode. On load, SaveSweptVolume is subscribed to
 * SweptVolumeRecorderAPI.AskSweptVolumeSave. Each save writes a timestamped mesh, converts its
 * vertices into the parent's local space, saves a prefab, and queues the prefab path together with
 * the parent's hierarchy path. The static constructor hooks play mode changes so that, on entering
 * edit mode, queued prefabs are instantiated under the parents found by path and the queue is
 * emptied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Interact;
using Interact.Utilities;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;
using RalmeTor.Core;
using Object = UnityEngine.Object;

namespace InteractEditor
{
	public static class SweptVolumeSaver
	{ 
		private const string EXPORT_PATH = "Assets/INTERACT_DATA/SweptVolumes";
		private const string MATERIAL_PATH = "Assets/INTERACT/00_CORE/Content/SweptVolume/SweptVolumeMaterial.mat";

		/// <summary>
		/// Raised with the prefab's asset path after each save.
		/// </summary>
		public static event Action<string> PrefabSaved; 
		
		/// <summary>
		/// Filled by CreatePrefab, then drained and cleared by OnPlayModeStateChanged.
		/// </summary>
		private static readonly List<PrefabData> s_prefabsToLoad = new(); 
		
		/// <summary>
		/// Removing the handler before adding it keeps at most one subscription.
		/// </summary>
		static SweptVolumeSaver()
		{
			EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
			EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
		}

		[InitializeOnLoadMethod] 
		private static void Initialize()
		{
			SweptVolumeRecorderAPI.AskSweptVolumeSave -= SaveSweptVolume;
			SweptVolumeRecorderAPI.AskSweptVolumeSave += SaveSweptVolume;
		}
		
		
		private static void SaveSweptVolume(XdeSweptVolume p_xdeSweptVolume, Transform p_parent = null)
		{
			if (!Directory.Exists(EXPORT_PATH))
				Directory.CreateDirectory(EXPORT_PATH);

			p_xdeSweptVolume.sweptVolumeMeshRenderer.sharedMaterial = FetchSweptMaterial();
			
			// Invalid file and path characters are removed from the target's name, e.g. "Arm/Left"
			// becomes "ArmLeft".
			p_xdeSweptVolume.meshName = p_xdeSweptVolume.target.name;
			string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
			foreach (var item in invalidChars)
				p_xdeSweptVolume.meshName = p_xdeSweptVolume.meshName.Replace(item.ToString(), "");
			
			// The timestamp has one-second resolution, so two saves of the same target within one
			// second yield the same name.
			string meshName = DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss_") + p_xdeSweptVolume.meshName;
				
			Mesh m = new Mesh { name = meshName };
			// 32-bit indices keep triangles valid for meshes with more than 65535 vertices.
			m.indexFormat = IndexFormat.UInt32;
			// The data is copied into a new Mesh so the saved asset is separate from the
			// renderer's mesh.
			m.vertices = p_xdeSweptVolume.sweptVolumeMeshFilter.mesh.vertices;
			m.triangles = p_xdeSweptVolume.sweptVolumeMeshFilter.mesh.triangles;
			m.normals = p_xdeSweptVolume.sweptVolumeMeshFilter.mesh.normals;
			string exportPath = Path.Combine(EXPORT_PATH, meshName + ".asset");
			string prefabExportPath = Path.Combine(EXPORT_PATH, meshName + ".prefab");
			AssetDatabase.CreateAsset(m, exportPath);
			AssetDatabase.SaveAssets();

			// Without an explicit parent, the swept volume's own transform is used both for the
			// vertex conversion and for later placement.
			CreatePrefab(p_parent == null ? p_xdeSweptVolume.transform : p_parent, m, prefabExportPath);
			PrefabSaved?.Invoke(prefabExportPath);
		}

		private static Material FetchSweptMaterial()
		{
			Material mat = AssetDatabase.LoadAssetAtPath<Material>(MATERIAL_PATH);
			if (mat == null)
			{
				mat = RenderPipelineUtility.CreateTransparentUnlitMaterial(new Color(0, 0, 1, 0.5f));
				AssetDatabase.CreateAsset(mat, MATERIAL_PATH);
				AssetDatabase.SaveAssets();
			}

			return mat;
		}
		
		private static void CreatePrefab(Transform p_parent, Mesh p_mesh, string p_path)
		{
			// Create a new temporary GameObject
			GameObject tempObject = new GameObject(Path.GetFileNameWithoutExtension(p_path));
			MeshFilter tempMeshFilter = Undo.AddComponent<MeshFilter>(tempObject);
			
			Vector3[] currentVertices = p_mesh.vertices;
			Vector3[] newVertices = new Vector3[currentVertices.Length]; 
			
			// The temporary object sits at the world origin with an identity transform, so
			// TransformPoint leaves each vertex unchanged and the result is the vertex in the
			// parent's local space.
			for (int i = 0; i < currentVertices.Length; i++)
			{
				Vector3 worldVertex = tempMeshFilter.transform.TransformPoint(currentVertices[i]);
				newVertices[i] = p_parent.InverseTransformPoint(worldVertex);
			}

			// The mesh asset changes after its creation, so it is marked dirty and saved again.
			p_mesh.vertices = newVertices;
			p_mesh.RecalculateBounds();
			EditorUtility.SetDirty(p_mesh);
			AssetDatabase.SaveAssets();

			tempMeshFilter.mesh = p_mesh;
			MeshRenderer renderer = Undo.AddComponent<MeshRenderer>(tempObject);
			renderer.sharedMaterial = FetchSweptMaterial();
			
			// Save new prefab
			PrefabUtility.SaveAsPrefabAsset(tempObject, p_path);
			s_prefabsToLoad.Add(new PrefabData { parent = PathOf(p_parent), prefab = p_path });
			
			// The temporary object only exists to author the prefab.
			Undo.DestroyObjectImmediate(tempObject);
			Debug.Log("[SweptVolumeHandler] Mesh loaded");
		}

		private static void OnPlayModeStateChanged(PlayModeStateChange p_state)
		{
			if (p_state != PlayModeStateChange.EnteredEditMode) 
				return;

			// If GameObject.Find finds no object at the stored path, the parent is null and the
			// instance is placed at the scene root.
			foreach (var prefabData in s_prefabsToLoad)
				PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath<GameObject>(prefabData.prefab), GameObject.Find(prefabData.parent)?.transform);
			
			PrefabStageEditorUtility.MarkCurrentSceneDirty();
			s_prefabsToLoad.Clear(); 
		}

		// The parent's path in the hierarchy: leaving play mode puts the scene back, so the play-mode parent is gone by then.
		private static string PathOf(Transform p_transform) => (p_transform.parent == null ? "" : PathOf(p_transform.parent)) + "/" + p_transform.name;

		/// <summary>
		/// PathOf gives, for example, "/Robot/Arm" for a child Arm under a root Robot. The leading
		/// slash makes GameObject.Find look the path up from the root.
		/// </summary>
		private struct PrefabData
		{
			public string parent;
			public string prefab;
		}
	}
}
