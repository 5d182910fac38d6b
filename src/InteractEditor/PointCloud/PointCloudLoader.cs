/*
 * Imports a point cloud file into the project as a prefab, with progress kept in the shared
 * counter `m_progress`. For the GameObject type, `LoadFile` asks for confirmation, then produces a
 * hidden `.<name>.db` file under Assets/3DPointClouds. Non-.db input is converted by an external
 * encoder whose stdout drives the progress bar; a .db input is copied. It then builds a GameObject
 * with the point cloud components, loads the database and saves the object as a prefab. Finally it
 * offers the EDL renderer setup and raises `ImportEnded`.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;
using Interact.LicenseManager;
using Interact.PointCloud;
using Interact.Server;
using xde.unity;

namespace InteractEditor.PointCloud
{
    public static class PointCloudLoader
    {
        public delegate void ImportPtsEnded();
        /// <summary>
        /// Raised only when `LoadFile` reaches its end, including for non-GameObject types; a
        /// declined dialog or an encoder failure returns before it.
        /// </summary>
        public static event ImportPtsEnded ImportEnded;

        /// <summary>
        /// Grows by 0.1 per finished stage and nothing here resets it. From zero, an encoder import
        /// ends at 1.0, a .db copy at 0.7 and a non-GameObject call at 0.2.
        /// </summary>
        public static float m_progress;

        public static void LoadFile(PointCloudSettings p_settings, bool p_askConfirmation = true)
        {
            m_progress += 0.1f;

            switch (p_settings.m_type)
            {
                case PclType.GameObject:
                    {
                        if (!Directory.Exists(Path.Combine(Application.dataPath, "3DPointClouds")))
                        {
                            Directory.CreateDirectory(Path.Combine(Application.dataPath, "3DPointClouds"));
                        }
                        // The target is the hidden `.<name>.db` in Assets/3DPointClouds. With
                        // `p_askConfirmation` false, neither dialog is shown and an existing file
                        // is overwritten.
                        if (File.Exists(Path.Combine(Application.dataPath, "3DPointClouds/." + Path.GetFileNameWithoutExtension(p_settings.m_filePath) + ".db")) & p_askConfirmation)
                        {
                            if (!EditorUtility.DisplayDialog("PCL Importer", "File has previously been imported. Do you want to overwrite it?", "yes", "no"))
                            {
                                return;
                            }
                        }
                        if (p_askConfirmation && !EditorUtility.DisplayDialog("PCL Importer", "This import process might take time. Do you want to proceed ? ", "ok", "cancel"))
                        {
                            return;
                        }

                        m_progress += 0.1f;

                        string extension = Path.GetExtension(p_settings.m_filePath);
                        // The comparison is exact, so ".DB" or ".pts" goes to the encoder, while a
                        // path with no extension falls to the copy branch.
                        if (!string.IsNullOrEmpty(extension) && !extension.Equals(".db"))
                        {
                            string exePath = Path.GetFullPath("Packages/com.dalralix.xsm2/bin/Plugins/x86_64/octopclenc.exe");
                            string temporaryPath = Path.Combine(Directory.GetParent(Application.dataPath).ToString(), "Temp", "PCL_Imports");
                            Directory.CreateDirectory(temporaryPath);
                            // The temp folder is quoted with a trailing separator and all
                            // backslashes turned into forward slashes, e.g.
                            // `C:\proj\Temp\PCL_Imports` becomes `"C:/proj/Temp/PCL_Imports/"`.
                            string temporaryArgument = "\"" + temporaryPath + Path.DirectorySeparatorChar + "\"";
                            temporaryArgument = temporaryArgument.Replace("\\", "/");
                            string arguments = "-i \""+ p_settings.m_filePath +"\" -o \"" + Path.Combine(Application.dataPath, "3DPointClouds/." + Path.GetFileNameWithoutExtension(p_settings.m_filePath) + ".db") + "\" --temp " + temporaryArgument + " --verbose";
                            Process process = new Process();
                            process.StartInfo.FileName = exePath;
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.CreateNoWindow = true;
                            // Stdout is redirected so the loop below can read the encoder's
                            // progress line by line.
                            process.StartInfo.RedirectStandardOutput = true;
                            process.StartInfo.Arguments = arguments;

                            bool isLicenseValid;
                            string totp;

                            // Inside the editor the license manager is queried; otherwise
                            // `LicenseSignature` supplies both the validity and the token. The
                            // `--totp` option is added only when the license is valid and the
                            // token is non-empty; otherwise the encoder runs without it.
                            if (Application.isEditor)
                            {
                                InteractLicenseManager.Instance.Service.CheckLicense();
                                isLicenseValid = InteractLicenseManager.Instance.Service.IsLicenseValid;
                                InteractLicenseManager.Instance.Service.GetTOTP("octo_pcl", out totp);
                            }
                            else
                            {
                                isLicenseValid = LicenseSignature.GetSignature(out totp);
                            }

                            if (isLicenseValid && !string.IsNullOrEmpty(totp)) {
                                process.StartInfo.Arguments += " --totp " + totp;
                            } 

                            m_progress += 0.1f;
                            process.Start();
                            m_progress += 0.1f;
                            string line;
                            var step = "";
                            var percent = 0;
                            // Reads until the encoder closes stdout. "import" is tested before
                            // "database", so a line holding both counts as "Processing file". The
                            // first "N%" in the line sets the bar, e.g. "import 42%" gives 0.42.
                            // Any other line resets the percentage to 0 but keeps the last step
                            // text.
                            while ((line = process.StandardOutput.ReadLine()) != null)
                            {
                                if (line.Contains("import"))
                                {
                                    step = "Processing file";
                                    var match = Regex.Match(line, @"(\d+)%");
                                    if (match.Success)
                                    {
                                        percent = int.Parse(match.Groups[1].Value);
                                    }
                                }
                                else if (line.Contains("database"))
                                {
                                    step = "Creating database";
                                    var match = Regex.Match(line, @"(\d+)%");
                                    if (match.Success)
                                    {
                                        percent = int.Parse(match.Groups[1].Value);
                                    }
                                }
                                else
                                {
                                    percent = 0;
                                }
                                EditorUtility.DisplayProgressBar("Loading Point Cloud", step, percent / 100f);
                            }
                            // Waits for exit only after stdout is drained, so `ExitCode` is then
                            // available.
                            process.WaitForExit();
                            int exitCode = process.ExitCode;
                            if (exitCode != 0)
                            {
                                EditorUtility.ClearProgressBar();
                                // This exit code adds a corruption hint before the generic error.
                                // Both failure paths return without the EDL prompt or
                                // `ImportEnded`.
                                if(exitCode == -1073740791)
                                {
                                    UnityEngine.Debug.LogError("Pointcloud import has failed, make sure your pointcloud file is not corrupted.");
                                }
                                UnityEngine.Debug.LogError("Pointcloud import has failed with error code - " + exitCode);
                                return;
                            }
                            else
                            {
                                m_progress += 0.1f;
                            }
                        }
                        else
                        {
                            // An empty path skips the copy; otherwise any existing database is
                            // replaced.
                            if (!string.IsNullOrEmpty(p_settings.m_filePath))
                            {
                                File.Copy(p_settings.m_filePath, Path.Combine(Application.dataPath, "3DPointClouds/." + Path.GetFileNameWithoutExtension(p_settings.m_filePath) + ".db"), true);
                            }
                        }

                        GameObject go = new GameObject(Path.GetFileNameWithoutExtension(p_settings.m_filePath));
                        OctopclTreeServer server = Undo.AddComponent<OctopclTreeServer>(go);
                        Undo.AddComponent<OctopclTreeCollider>(go);
                        // `OctopclAppearance` is fetched, not added, so it must already be on `go`
                        // after the components above are added.
                        OctopclAppearance appearance = go.GetComponent<OctopclAppearance>();
                        Undo.AddComponent<PointCloudManager>(go);

                        //parameters
                        server.filePath = Path.Combine(Application.dataPath, "3DPointClouds/." + Path.GetFileNameWithoutExtension(p_settings.m_filePath) + ".db");
                        server.pointBudget = p_settings.m_pointBudget;
                        server.pointBudgetMem = p_settings.m_pointBudgetMem;
                        appearance.appearance = Appearance.adaptive_points;

                        m_progress += 0.1f;

                        //Simulate points update with no cam
                        server.Initialize();
                        m_progress += 0.1f;

                        // Initialization comes first, then loading from `filePath`, then the
                        // material update, each stage adding 0.1 to `m_progress`.
                        server.LoadFile();
                        m_progress += 0.1f;

                        appearance.UpdateMaterial();
                        m_progress += 0.1f;

                        // The prefab sits next to the hidden database under the same base name;
                        // the GameObject created above stays in the open scene.
                        PrefabUtility.SaveAsPrefabAsset(go, "Assets/3DPointClouds/" + Path.GetFileNameWithoutExtension(p_settings.m_filePath) + ".prefab");
                    }
                    break;

                default:
                    break;
            }

            m_progress += 0.1f;

            // Also clears the bar for the copy and non-GameObject paths, which never showed one.
            EditorUtility.ClearProgressBar();

            if (p_settings.m_type == PclType.GameObject)
            {
                // Runs only for GameObject imports and after the bar is cleared, so the EDL dialog
                // is the last interaction of the import.
                EdlRendererFeatureSetup.PromptIfMissing();
            }

            if (ImportEnded != null) { 
            PointCloudLoader.ImportEnded.Invoke();
        }
        }
    }
}
