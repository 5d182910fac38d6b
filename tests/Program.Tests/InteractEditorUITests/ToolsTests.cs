/*
 * Drives the editor-side INTERACT tools the way a user would and checks what they leave behind.
 * Some steps go through the scripted host, which returns the text it shows; others call editor
 * APIs directly and then tick the editor. The tools covered are the scene-view overlays, the tools
 * menu items, the scene conformity check, inspector and hierarchy drawers, and the hooks that run
 * when scripts load. Each test builds its own scene objects through the shared World base.
 * Overlays are read by building their panel content and collecting the labels directly under it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Interact.Simulation;
using InteractEditor.UI.Menu;
using InteractEditor.UI.Overlays;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEditor;
using UnityEditor.Host;
using UnityEditor.Overlays;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Program.Tests.InteractEditorUITests
{
    // Scene-view overlays, tools menu (distance monitor, swept volume recorder), scene conformity, inspector and
    // hierarchy helpers and load hooks.
    public class ToolsTests : World
    {
        /// <summary>
        /// Opening the scene view first makes sure there is a view to search; the overlay must
        /// exist there, otherwise the calling test fails at this point.
        /// </summary>
        static Overlay SceneOverlay(string id)
        {
            Assert.True(EditorWindow.GetWindow<SceneView>().TryGetOverlay(id, out Overlay overlay));
            return overlay;
        }

        /// <summary>
        /// Reads only the direct Label children of the root, in order, and ignores nested elements.
        /// </summary>
        static List<string> Labels(VisualElement root) => root.Children().OfType<Label>().Select(l => l.text).ToList();

        [Fact]
        public void MeasureToolbarTurnsOffTheOtherMeasureToolsAndTheTransformToolWhenOneIsOn()
        {
            // Every open scene view shows its toolbar, as the editor builds a displayed overlay's content.
            EditorWindow.GetWindow<SceneView>();
            // Only the last scene view's panel is kept, but every view has to show the toolbar for
            // the loop to pass.
            VisualElement panel = null;
            foreach (SceneView view in SceneView.sceneViews)
            {
                Assert.True(view.TryGetOverlay("INTERACT/Toolbar", out Overlay overlay));
                panel = overlay.CreatePanelContent();
            }
            var buttons = panel.Children().OfType<MeasureToolbar.MeasureToolButton>().ToList();
            // The buttons' order is part of the check, so buttons[0] is the ruler and buttons[1]
            // the protractor.
            Assert.Equal(new[] { "Ruler", "Protractor", "Caliper" }, buttons.Select(b => b.text));
            Tools.current = Tool.Move;

            // Turning on a measure tool drops the Move tool, so Tools.current goes from Move to
            // None.
            buttons[0].value = true;
            Assert.Equal(Tool.None, Tools.current);
            buttons[1].value = true;

            // Turning on the protractor switches the ruler back off, so exactly one measure tool
            // stays on.
            Assert.Equal(new[] { false, true, false }, buttons.Select(b => b.value));
        }

        [Fact]
        public void SceneStatsOverlayCountsMeshesAndTrianglesOfTheSceneAndTheSelection()
        {
            // Two cubes at 12 triangles each give 24 polygons in the scene; selecting one cube
            // counts one mesh and 12 polygons.
            string shown = Host("menu", "GameObject/3D Object/Cube", "menu", "GameObject/3D Object/Cube", "select", "Cube", "overlay", "Scene Stats", "on");

            Assert.Contains("  | Total meshes:   2", shown);
            Assert.Contains("  | Total polygons:   24", shown);
            Assert.Contains("  | Meshes in selection:   1", shown);
            Assert.Contains("  | Polygons in selection:   12", shown);
        }

        [Fact]
        public void SceneStatsOverlayShowsAMillionPolygonsAndMoreInMillions()
        {
            var overlay = SceneOverlay("INTERACT/SceneStats");
            // Hiding the overlay and showing it again makes it start from a displayed state.
            overlay.displayed = false;
            overlay.displayed = true;
            var big = new GameObject("Big");
            // An index buffer of 4,500,000 entries is 1,500,000 triangles, which the overlay shows
            // as 1.5M.
            big.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[3], triangles = new int[4500000] };
            Undo.RegisterCreatedObjectUndo(big, "Big");
            // The registered creation is picked up on the next editor tick, before the labels are
            // read.
            EditorHost.Tick();

            Assert.Contains("Total polygons:   1.5M", Labels(overlay.CreatePanelContent()));
        }

        [Fact]
        public void SceneStatsOverlayShowsNoPolygonCountInPlayMode()
        {
            var overlay = SceneOverlay("INTERACT/SceneStats");
            overlay.displayed = false;
            overlay.displayed = true;
            UnityEngine.Host.PlayLoop.EnterPlayMode();
            Assert.True(EditorHost.ExecuteMenuItem("GameObject/3D Object/Cube"));

            var labels = Labels(overlay.CreatePanelContent());
            Assert.Contains("Total meshes:   1", labels);
            // In play mode the mesh count is still shown, but the polygon total is replaced by
            // dashes.
            Assert.Contains("Total polygons:   --", labels);
        }

        [Fact]
        public void DistanceMonitoringAddsAMonitorWithItsLineAndLabel()
        {
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Tools/Distance Monitoring"));
            // Selected by the menu; a load hook (XdeHierarchyChecker) may select the server settings asset it creates next.
            var monitor = GameObject.Find("DistanceMonitor");
            Assert.NotNull(monitor.GetComponent<DistanceRenderer>());
            Assert.NotNull(monitor.GetComponent<LineRenderer>());
            Assert.NotNull(monitor.GetComponent<TextMesh>());
            // The menu records its work as a named undo step, so it can be undone in one go.
            Assert.Contains("Add distance monitor", EditorHost.UndoSteps);
        }

        [Fact]
        public void SceneConformityMenuRefusesWithoutALicenceAndTheCheckBehindItReportsAnInvalidSolverTolerance()
        {
            var scene = new GameObject("Sim").AddComponent<XdeScene>();
            // A negative tolerance is the invalid value that the check must report.
            scene.gaussSeidelAngularPositionTolerance = -1;
            string output = Host("menu", "INTERACT/Tools/Check Scene Conformity"); // on the physics package's folders, which the host gives the project
            Assert.Contains("No license found", output);
            // Without a licence the menu stops before the check's own step ever appears in the
            // output.
            Assert.DoesNotContain("Check scene conformity", output);

            // What the menu runs once the licence is valid: the checkers found in Library/ScriptAssemblies/Assembly-CSharp.dll.
            var check = new CheckScene();
            var options = new List<CheckScene.Option>();
            // ResearchModules fills the option list that Check then runs on.
            check.ResearchModules(ref options);
            check.Check(options, true, out List<Issue> issues, out List<Component> changed);
            var issue = Assert.Single(issues, i => i.message.Contains("angle position GS tolerance invalid"));
            Assert.Equal(Issue.LEVEL.ERROR, issue.level);
            // The check reports the bad tolerance as an error but leaves the field at -1.
            Assert.Equal(-1, scene.gaussSeidelAngularPositionTolerance);
        }

        // The Invert Axis item of a joint axis field's context menu; the body's icon in the Hierarchy window.
        [Fact]
        public void InvertAxisInTheVector3ContextMenuNegatesTheFieldAndTheHierarchyShowsTheBodysIcon()
        {
            string shown = Host("menu", "GameObject/3D Object/Cube", "select", "Cube", "menu", "Component/XDE/Joints/Xde Hinge Joint", "menu", "Component/XDE/Bodies/Xde Rigid Body",
                "set", "Cube/XdeHingeJoint.axis", "0,1,0", "context", "Cube/XdeHingeJoint.axis", "Invert Axis", "window", "SceneHierarchyWindow");

            // Inverting (0,1,0) gives (0,-1,0), which is Vector3.down.
            Assert.Equal(Vector3.down, GameObject.Find("Cube").GetComponent<XdeHingeJoint>().axis);
            Assert.Contains("  | Cube: icon rigid_body16", shown);
        }

        [Fact]
        public void ANewObjectsCollisionGroupsAreAddedToTheSimulationsCollisionRuleOnce()
        {
            Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab");
            var rule = ScriptableObject.CreateInstance<XdeCollisionRule>();
            // The rule is added to the placed manager's rule set, so the hook finds it when the
            // new objects arrive.
            GameObject.Find("PhysicsManager").GetComponent<XdeCollisionRuleSet>().rules.Add(rule);
            var group = ScriptableObject.CreateInstance<XdeCollisionGroup>();

            var parent = new GameObject("Parts");
            foreach (string name in new[] { "A", "B" })
            {
                var child = new GameObject(name);
                child.transform.SetParent(parent.transform);
                // Both children carry the same group, so the hook must avoid adding it twice.
                child.AddComponent<XdeRigidBody>().collisionGroups.Add(group);
            }
            Undo.RegisterCreatedObjectUndo(parent, "Create parts");
            EditorHost.Tick();

            // After one tick the rule holds the shared group exactly once.
            Assert.Equal(new[] { group }, rule.groups);
        }

        [Fact]
        public void ThePointCloudLoadHookSelectsTheWindows64Target()
        {
            // (its text serialisation, and XsmBuilder's, is also the stand-in's default: no test can see it)
            RuntimeHelpers.RunClassConstructor(typeof(InteractMenu).Assembly.GetType("xde.unity.editor.OctopclBuilder").TypeHandle);
            // Running the builder type's static constructor by reflection triggers its load-time
            // setup without a script reload.
            Assert.Equal(BuildTarget.StandaloneWindows64, EditorUserBuildSettings.selectedStandaloneTarget);
        }

        [Fact]
        public void RecordSweptVolumeOpensTheRecorderOnTheSelectedBody()
        {
            Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/SweptVolumeRecorder.prefab");
            var recorder = GameObject.Find("SweptVolumeRecorder").GetComponent<XdeSweptVolume>();
            var arm = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<XdeRigidBody>();
            // The tick lets the newly added body be registered before it is selected.
            EditorHost.Tick();
            Selection.activeGameObject = arm.gameObject;

            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Tools/Record Swept Volume..."));

            // The menu points the placed recorder at the selected body and switches trajectory
            // interpolation on.
            Assert.Same(arm, recorder.target);
            Assert.True(recorder.interpolateTrajectory);
            var window = (InteractEditor.SweptVolumeRecorderWindow)EditorHost.OpenWindow(typeof(InteractEditor.SweptVolumeRecorderWindow));
            Assert.Same(arm, window.rootVisualElement.Q<UnityEditor.UIElements.ObjectField>("TargetField").value);
        }

        [Fact]
        public void SweptVolumeInspectorFixReplacesASetUpWithoutTrajectoryByACompleteRecorder()
        {
            var incomplete = new GameObject("Volume").AddComponent<XdeSweptVolume>();
            // The button press is queued first, so the Fix button is pressed when the inspector is
            // drawn next.
            EditorHost.PressButton("Fix");
            EditorHost.DrawInspector(incomplete);

            // Unity's equality reports a destroyed object as null, so this passes once Fix has
            // removed the incomplete object.
            Assert.True(incomplete == null);
            var recorder = UnityEngine.Object.FindObjectOfType<Interact.SweptVolumeTrajectory>().gameObject; // selected, unless the hierarchy hook selects new settings
            EditorHost.DrawInspector(recorder); // the trajectory's inspector shows nothing; the volume's, only its window button
            Assert.Contains("[Open Swept Volume Recorder Window]", EditorHost.Drawn);
            // The recorder's settings fields, such as the time step, are not drawn.
            Assert.DoesNotContain(EditorHost.Drawn, d => d.StartsWith("Time Step"));
        }

        [Fact]
        public void ClickingTheHierarchyIconOfASelectedObjectTogglesItsActiveState()
        {
            EditorHost.RunInitializeOnLoad(typeof(InteractMenu).Assembly); // its drawer joins the hierarchy window as the scripts load
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Selection.activeGameObject = part;

            // the hierarchy window draws the object's row and the click falls on its icon
            Event.current = new Event { type = EventType.MouseDown, mousePosition = new Vector2(5, 5) };
            // The mouse-down at (5,5) lies inside the left end of the 200 by 16 row, where the
            // icon is drawn.
            EditorApplication.hierarchyWindowItemOnGUI(part.GetInstanceID(), new Rect(0, 0, 200, 16));
            // Clearing the event keeps later GUI code from seeing the fake click.
            Event.current = null;

            Assert.False(part.activeSelf);
            Assert.Contains("Toggle Active State", EditorHost.UndoSteps);
        }

        // Once a swept volume is computed in play mode, saving it writes the mesh and a prefab under
        // Assets/INTERACT_DATA/SweptVolumes (InteractEditor's SweptVolumeSaver), which is placed back in the scene after play.
        [Fact]
        public void ASavedSweptVolumeBecomesAMeshAssetAndAPrefabPlacedBackAfterPlay()
        {
            var recorder = new GameObject("SweptVolumeRecorder", typeof(XdeSweptVolume), typeof(Interact.SweptVolumeTrajectory), typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<XdeSweptVolume>();
            // The recorder's mesh filter and renderer are wired to components on its own object,
            // and a cube mesh stands in for a computed volume.
            recorder.sweptVolumeMeshFilter = recorder.GetComponent<MeshFilter>();
            recorder.sweptVolumeMeshRenderer = recorder.GetComponent<MeshRenderer>();
            recorder.sweptVolumeMeshFilter.sharedMesh = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
            // The slash in the target's name does not reach the file name, which ends in _Arm1.
            recorder.target = new GameObject("Arm/1").AddComponent<XdeRigidBody>();
            EditorHost.RunInitializeOnLoad(typeof(InteractMenu).Assembly); // its saver joins play mode's changes as the scripts load
            string saved = null;
            // The handler is subscribed before play so it records the path of the saved prefab.
            InteractEditor.SweptVolumeSaver.PrefabSaved += path => saved = path;

            EditorApplication.EnterPlaymode();
            Interact.SweptVolumeRecorderAPI.Init(recorder, true);
            Interact.SweptVolumeRecorderAPI.SaveSweptVolumeMeshAsPrefab();
            EditorApplication.ExitPlaymode();

            Assert.EndsWith("_Arm1.prefab", saved);
            Assert.True(File.Exists(saved));
            Assert.True(File.Exists(Path.ChangeExtension(saved, ".asset")));
            // The object is looked up again after play, and its first child carries the prefab
            // file's name.
            Assert.Equal(Path.GetFileNameWithoutExtension(saved), GameObject.Find("SweptVolumeRecorder").transform.GetChild(0).name); // in the scene put back after play
        }
    }
}
