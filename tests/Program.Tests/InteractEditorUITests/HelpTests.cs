/*
 * Drives the editor's Help/INTERACT and INTERACT menu items through the test host and checks what
 * they log, write to disk or change in stored preferences. Each test inherits World: its Output
 * helper captures the log produced while an action runs, and its Host helper replays a list of
 * host commands such as menu, click or wait and returns their log. Relative paths such as Deps/
 * and Assets/ resolve inside the project, as the OpenXR message built from Project shows. A
 * window's button press is set up before the window is drawn, so the press takes effect during
 * that draw.
 */
using System;
using System.IO;
using InteractEditor;
using InteractEditor.Dependencies;
using UnityEditor;
using UnityEditor.Host;
using Xunit;

namespace Program.Tests.InteractEditorUITests
{
    // Dependencies, help utilities, documentation/About, settings and preferences pages.
    public class HelpTests : World
    {
        [Fact]
        public void InstallDependenciesReportsAMissingFolderAndEachPackageThePackageManagerRefuses()
        {
            // With no Deps folder yet, the menu item must still run (ExecuteMenuItem returns true)
            // and only log that the folder is missing.
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("Help/INTERACT/Install Dependencies")));
            Assert.Contains("Dependencies folder not found", output);

            // The folder then holds an unpacked package (a directory with package.json), a tarball
            // and an unrelated text file; the assertions show that folders and .tgz files are
            // tried as packages and other files are skipped without a message.
            Directory.CreateDirectory("Deps/com.example.tools");
            File.WriteAllText("Deps/com.example.tools/package.json", "{}");
            File.WriteAllText("Deps/a.tgz", "");
            File.WriteAllText("Deps/notes.txt", "");
            // Calling InstallDependencies directly lets the test inspect its task: it must
            // complete successfully even though every install is refused, so each refusal is
            // logged per package rather than faulting the task.
            output = Output(() => Assert.True(InteractDependencies.InstallDependencies("Deps").IsCompletedSuccessfully));
            Assert.Contains("Could not install a.tgz", output);
            Assert.Contains("Could not install com.example.tools", output);
            Assert.DoesNotContain("notes.txt", output);
        }

        [Fact]
        public void ResetPreferencesRestoresTheDefaults()
        {
            // Both preferences are set opposite to the values the reset should restore, so each
            // assertion can only pass if the reset wrote that value.
            Preferences.LogLicenseInfo = true;
            Preferences.CustomHierarchyEnabled = false;
            Assert.True(EditorHost.ExecuteMenuItem("Help/INTERACT/Reset preferences"));
            Assert.False(Preferences.LogLicenseInfo);
            Assert.True(Preferences.CustomHierarchyEnabled);
        }

        [Fact]
        public void ShowXdeVersionShowsTheFileVersionOfThePackagesClientSdk()
        {
            string output = Host("menu", "Help/INTERACT/Show XDE version"); // on the physics package's folders, which the host gives the project
            Assert.Contains("Using XDE Version: 2.0.0", output); // xsm_sdk_cs.dll's file version
        }

        [Fact]
        public void UpdateProjectReferencesRewritesOldScriptGuidsInPrefabsOnly()
        {
            Directory.CreateDirectory("Assets/INTERACT/00_CORE/Editor/Tools");
            // The history lists the current script guid bbbb with its earlier guid aaaa, both
            // under file id 11500000.
            File.WriteAllText("Assets/INTERACT/00_CORE/Editor/Tools/InteractScriptsHistory.json",
                "{\"histories\":[{\"current\":{\"guid\":\"bbbb\",\"fileId\":11500000,\"name\":\"Grip\"}," +
                "\"previous\":[{\"guid\":\"aaaa\",\"fileId\":11500000,\"name\":\"OldGrip\"}]}]}");
            // The same aaaa reference appears as an m_Script line and as an m_Mesh line; only the
            // first is a script reference.
            string line = "  m_Script: {fileID: 11500000, guid: aaaa, type: 3}\n";
            string asset = "  m_Mesh: {fileID: 11500000, guid: aaaa, type: 2}\n"; // not a script reference
            File.WriteAllText("Assets/Robot.prefab", line + asset);
            // A non-prefab file holding the same script line checks that the rewrite is limited to
            // prefabs.
            File.WriteAllText("Assets/Robot.txt", line);

            Assert.True(EditorHost.ExecuteMenuItem("Help/INTERACT/Update project references"));

            // Only the m_Script guid changes from aaaa to bbbb; the m_Mesh line keeps its guid
            // although it has the same guid and file id, and Robot.txt is left as it was.
            Assert.Equal("  m_Script: {fileID: 11500000, guid: bbbb, type: 3}\n" + asset, File.ReadAllText("Assets/Robot.prefab"));
            Assert.Equal(line, File.ReadAllText("Assets/Robot.txt"));
        }

        [Fact]
        public void UpdateProjectReferencesWithoutTheHistoryFileAborts()
        {
            // Without InteractScriptsHistory.json the menu still returns true and logs the missing
            // file instead of editing anything.
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("Help/INTERACT/Update project references")));
            Assert.Contains("Couldn't find interact scripts history file", output);
        }

        [Fact]
        public void DocumentationOpensTheDocsAndAboutShowsTheVersionAndChangelogLink()
        {
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Documentation")));
            Assert.Contains("OpenURL: https://docs.vendor.example/interact/", output);

            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/About"));
            // The Changelog link press is set up here and takes effect when the About window is
            // drawn by the OpenWindow call below.
            EditorHost.PressButton("<a>Changelog</a>");
            // AboutMenu is looked up by name through reflection in the assembly that holds
            // InteractMenu.
            output = Output(() => EditorHost.OpenWindow(typeof(InteractEditor.UI.Menu.InteractMenu).Assembly.GetType("InteractEditor.UI.Menu.AboutMenu")));
            // EditorHost.Drawn holds the text the windows drew, which must include the version
            // label.
            Assert.Contains(EditorHost.Drawn, d => d.Contains("INTERACT version:"));
            Assert.Contains("changelog", output);
        }

        [Fact]
        public void PreferencesPageEditsTheStoredPreference()
        {
            EditorHost.PressButton("Log license info");
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Preferences"));
            Assert.True(Preferences.LogLicenseInfo);
        }

        [Fact]
        public void SettingsPageCreatesTheSettingsAssetOnFirstOpenAndItsOutfitColourIsSavedInTheShippedAvatarMaterials()
        {
            // The colour click (RGBA 0,0,1,1) is set up before the settings page opens, so one
            // page draw both creates the settings asset and applies the outfit colour.
            string output = Host("click", "Default avatars outfit color=0,0,1,1", "menu", "INTERACT/Settings");
            Assert.True(File.Exists("Assets/INTERACT_DATA/Settings/InteractEditorSettings.asset"));
            Assert.Contains(EditorHost.Drawn, d => d.Contains("Default avatars outfit color"));
            Assert.DoesNotContain("Exception", output);
            UnityEngine.Host.PlayLoop.ResetWorld(); // the editor's next run reads the saved material back
            EditorHost.Reset();
            // After the reset the material is loaded again from disk; its _MaskColor equals
            // Color.blue, the RGBA 0,0,1,1 chosen above, so the colour was saved into the avatar
            // material asset.
            var bottom = AssetDatabase.LoadAssetAtPath<UnityEngine.Material>("Assets/INTERACT/01_IMMERSION/Materials/Avatar/XRTwin_AvatarBottom.mat");
            Assert.Equal(UnityEngine.Color.blue, bottom.GetColor("_MaskColor"));
        }

        [Fact]
        public void InstallOpenXrSettingsWithoutTheSettingsPackageSaysWhereItLooked()
        {
            File.Delete("Assets/INTERACT/00_CORE/Drivers/OpenXR/OpenXR_Settings.unitypackage"); // the shipped package's link
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("Help/INTERACT/Install OpenXR Settings")));
            // The expected message joins Project with the relative path, so the installer reports
            // the absolute location it looked in.
            Assert.Contains("Could not find OpenXR settings package at " + Project + "/Assets/INTERACT/00_CORE/Drivers/OpenXR/OpenXR_Settings.unitypackage", output);
        }

        // The XR Plug-in Management page makes the XR settings, the installer adds the OpenXR loader and imports the shipped package.
        [Fact]
        public void InstallOpenXrSettingsLeavesTheXrSettingsWithTheOpenXrLoaderNotStartedWithThePlayer()
        {
            // The wait command keeps the host running after the menu call before the log is
            // returned.
            string output = Host("menu", "Help/INTERACT/Install OpenXR Settings", "wait", "1");

            Assert.Contains("[INTERACT] OpenXR Settings installed", output);
            var settings = UnityEngine.XR.Management.XRGeneralSettings.Instance;
            // The instance must be the very asset saved at Assets/XR/XRGeneralSettings.asset.
            Assert.Same(settings, AssetDatabase.LoadAssetAtPath<UnityEngine.XR.Management.XRGeneralSettings>("Assets/XR/XRGeneralSettings.asset"));
            // InitManagerOnStart false means XR is not initialised when the player starts; the
            // single active loader must be the OpenXR one.
            Assert.False(settings.InitManagerOnStart);
            Assert.IsType<UnityEngine.XR.OpenXR.OpenXRLoader>(Assert.Single(settings.Manager.activeLoaders));
        }
    }
}
