using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;

namespace InteractEditor
{
    public static class PersistenceBuildUtility
    {
        /// <summary>
        /// Collects all persistence filenames referenced by scenes in the build settings.
        /// Must be called BEFORE scenes are switched/unloaded for the build.
        /// </summary>
        /// <returns>Dictionary where key is the subfolder name (scene index) and value is the set of required persistence file names.</returns>
        public static Dictionary<string, HashSet<string>> GetPersistenceFilesForBuildScenes()
        {
            // Key is the custom subfolder name or the build index as text; value is the set of
            // persistence file names.
            Dictionary<string, HashSet<string>> result = new Dictionary<string, HashSet<string>>();
            
            // Get all scenes in build settings that are enabled
            List<string> buildScenePaths = EditorBuildSettings.scenes
                .Where(s => s.enabled)
                .Select(s => s.path)
                .ToList();
            
            // Store currently open scenes to restore later
            List<string> originallyOpenScenes = new List<string>();
            // Only loaded scenes count as open, so unloaded scenes in the hierarchy are closed
            // again after inspection.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.isLoaded)
                {
                    originallyOpenScenes.Add(scene.path);
                }
            }
            
            try
            {
                foreach (string scenePath in buildScenePaths)
                {
                    // Build entries with an empty path are skipped.
                    if (string.IsNullOrEmpty(scenePath)) continue;
                    
                    // Open the scene without making it active (preserves editor state)
                    Scene scene = EditorSceneManager.OpenScene(scenePath, OpenSceneMode.Additive);
                    
                    // Find all XdeScene components (can be multiple per scene)
                    XdeScene[] xdeScenes = UnityEngine.Object.FindObjectsByType<XdeScene>(FindObjectsSortMode.None)
                        .Where(xs => xs.gameObject.scene == scene)
                        .ToArray();
                    
                    // Find all XdeRigidBody components in this scene that use mesh colliders (trimesh or decomposition)
                    XdeRigidBody[] rigidBodies = UnityEngine.Object.FindObjectsByType<XdeRigidBody>(FindObjectsSortMode.None)
                        .Where(rb => rb.gameObject.scene == scene && rb.useMeshColliderPersistence)
                        .ToArray();
                    
                    // Scenes without bodies using mesh collider persistence add no key at all.
                    if (rigidBodies.Length > 0)
                    {
                        // Determine the target subfolder name (from XdeScene or scene index)
                        string targetSubFolder;
                        // Only the first XdeScene's custom subfolder is used when several exist.
                        if (xdeScenes.Length > 0 && !string.IsNullOrEmpty(xdeScenes[0].persistenceSceneCustomSubFolder))
                        {
                            targetSubFolder = XdeRigidBody.RemoveDiacritics(xdeScenes[0].persistenceSceneCustomSubFolder);
                        }
                        else
                        {
                            // Fallback: Determine scene index in build settings
                            targetSubFolder = buildScenePaths.IndexOf(scenePath).ToString();
                        }
                        
                        // Add to the dictionary
                        if (!result.ContainsKey(targetSubFolder))
                        {
                            // Scenes that share a subfolder name merge into one set, so duplicate
                            // file names collapse.
                            result[targetSubFolder] = new HashSet<string>();
                        }
                        
                        foreach (XdeRigidBody rb in rigidBodies)
                        {
                            result[targetSubFolder].Add(rb.PersistenceFilename);
                        }
                    }
                    
                    // Close scene if it wasn't originally open
                    if (!originallyOpenScenes.Contains(scenePath))
                    {
                        EditorSceneManager.CloseScene(scene, true);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops collecting at that scene and returns a partial result; the
                // scene being read may stay open.
                Debug.LogError($"Error collecting persistence files: {e.Message}");
            }
            
            return result;
        }
        
        /// <summary>
        /// Copies persistence files for scenes in the build to the output folder.
        /// Copies the .xcd file and any referenced .lmd++ or .cddif files.
        /// </summary>
        /// <param name="p_sourceDir">The absolute path to the source Persistences directory (usually in StreamingAssets)</param>
        /// <param name="p_destinationDir">The absolute path to the destination Persistences directory (usually in build output)</param>
        /// <param name="p_neededFiles">Dictionary where key is the subfolder and value is the set of needed files</param>
        /// <returns>Tuple with copy statistics: (xcdCopied, meshFilesCopied, filesNotFound)</returns>
        public static (int xcdCopied, int meshFilesCopied, int xcdNotFound) CopyPersistenceFiles(
            string p_sourceDir, 
            string p_destinationDir, 
            Dictionary<string, HashSet<string>> p_neededFiles)
        {
            // Null or empty input copies nothing and returns zero counts.
            if (p_neededFiles == null || p_neededFiles.Count == 0)
            {
                Debug.Log("No persistence files needed for this build.");
                return (0, 0, 0);
            }
            
            int xcdCopied = 0;
            int meshFilesCopied = 0;
            int xcdNotFound = 0;
            
            foreach (var kvp in p_neededFiles)
            {
                string subFolder = kvp.Key;
                HashSet<string> fileNames = kvp.Value;
                
                string sourceSubDir = Path.Combine(p_sourceDir, subFolder);
                string destSubDir = Path.Combine(p_destinationDir, subFolder);
                
                // A missing source subfolder is only a warning; none of its files count as not
                // found.
                if (!Directory.Exists(sourceSubDir))
                {
                    Debug.LogWarning($"Persistence subfolder not found: {sourceSubDir}");
                    continue;
                }
                
                // Create destination subdirectory
                Directory.CreateDirectory(destSubDir);
                
                foreach (string fileName in fileNames)
                {
                    string sourceFile = Path.Combine(sourceSubDir, fileName);
                    string destFile = Path.Combine(destSubDir, fileName);
                    
                    if (File.Exists(sourceFile))
                    {
                        // Copy the .xcd file
                        File.Copy(sourceFile, destFile, true);
                        xcdCopied++;
                        
                        // Parse the .xcd file to find referenced mesh files
                        List<string> referencedFiles = ParseXcdFileReferences(sourceFile);
                        
                        foreach (string refFile in referencedFiles)
                        {
                            // Referenced files are looked up relative to the same subfolder as the
                            // .xcd file.
                            string sourceMeshFile = Path.Combine(sourceSubDir, refFile);
                            string destMeshFile = Path.Combine(destSubDir, refFile);
                            
                            if (File.Exists(sourceMeshFile))
                            {
                                File.Copy(sourceMeshFile, destMeshFile, true);
                                meshFilesCopied++;
                            }
                            else
                            {
                                Debug.LogWarning($"Referenced mesh file not found: {sourceMeshFile}");
                            }
                        }
                    }
                    else
                    {
                        // Missing .xcd files are counted but not treated as errors.
                        xcdNotFound++;
                        // Not a warning - the file will be computed at runtime
                    }
                }
            }
            
            Debug.Log($"Persistence files: {xcdCopied} .xcd copied, {meshFilesCopied} mesh files copied, {xcdNotFound} .xcd not found (may need computation).");
            return (xcdCopied, meshFilesCopied, xcdNotFound);
        }
        
        /// <summary>
        /// Parses an .xcd file to extract referenced .lmd++ and .cddif file paths.
        /// </summary>
        /// <param name="p_xcdFilePath">Path to the .xcd file</param>
        /// <returns>List of referenced file names (relative paths)</returns>
        public static List<string> ParseXcdFileReferences(string p_xcdFilePath)
        {
            string jsonContent = File.ReadAllText(p_xcdFilePath);
            return ParseXcdJsonContent(jsonContent);
        }

        public static List<string> ParseXcdJsonContent(string p_jsonContent)
        {
            List<string> referencedFiles = new List<string>();
            if (string.IsNullOrEmpty(p_jsonContent))
                return referencedFiles;
            
            // Find LMD++ file references: "file": "filename.lmd++"
            var lmdMatches = Regex.Matches(p_jsonContent, @"""file""\s*:\s*""([^""]+\.lmd\+\+)""");
            foreach (Match match in lmdMatches)
            {
                if (match.Success && match.Groups.Count > 1)
                {
                    referencedFiles.Add(match.Groups[1].Value);
                }
            }
            
            // Find CDDIF file references: "file": "filename.cddif"
            var cddifMatches = Regex.Matches(p_jsonContent, @"""file""\s*:\s*""([^""]+\.cddif)""");
            foreach (Match match in cddifMatches)
            {
                if (match.Success && match.Groups.Count > 1)
                {
                    referencedFiles.Add(match.Groups[1].Value);
                }
            }
            
            return referencedFiles;
        }
    }
}
