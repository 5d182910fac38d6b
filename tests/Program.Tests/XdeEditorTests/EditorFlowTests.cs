/*
 * Tests several editor flows through the host, where pressed buttons and typed values take effect
 * on the next draw of an inspector or window. Output captures what the editor logs during a call.
 * Each test then checks the component, asset path, selection or drawn text that the flow leaves.
 */
using System.IO;
using RalmeTor.Control;
using RalmeTor.Core.Analytic;
using RalmeTor.Core.Collision;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using XdeEditor.Core;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // Analytic shape inspectors rebuild on an edited field, Assets/Create makes the [CreateAssetMenu] assets,
    // the contact rule inspector's two-step material creation, the URDF exporter inspector and the Check Scene window's
    // check run by its Update.
    public class EditorFlowTests : World
    {
        [Fact]
        public void BoxInspectorRebuildsTheMeshOnlyWhenAFieldIsEdited()
        {
            var box = new GameObject("box").AddComponent<Box>();

            // A plain draw with no edit adds no MeshFilter, so nothing is built until a field
            // changes.
            EditorHost.DrawInspector(box);
            Assert.Null(box.GetComponent<MeshFilter>());

            EditorHost.EnterValue("Size", "2,1,3");
            EditorHost.DrawInspector(box);

            Assert.Equal(new Vector3(2, 1, 3), box.size);
            // The rebuilt mesh's bounds match the new size, 2 by 1 by 3.
            Assert.Equal(new Vector3(2, 1, 3), box.GetComponent<MeshFilter>().sharedMesh.bounds.size);
        }

        [Fact]
        public void CreateMenuMakesTheAssetBesideTheSelectedOneUnderAFreeName()
        {
            // Run before anything is selected in this test, the menu creates
            // Assets/CollisionGroup.asset.
            Assert.True(EditorHost.ExecuteMenuItem("Assets/Create/XDE/CollisionGroup"));
            Assert.IsType<XdeCollisionGroup>(AssetDatabase.LoadAssetAtPath<XdeCollisionGroup>("Assets/CollisionGroup.asset"));

            AssetDatabase.CreateFolder("Assets", "Rules");
            AssetDatabase.CreateAsset(ScriptableObject.CreateInstance<XdeContactRule>(), "Assets/Rules/ContactRule.asset");
            Selection.activeObject = AssetDatabase.LoadAssetAtPath<XdeContactRule>("Assets/Rules/ContactRule.asset");
            Assert.True(EditorHost.ExecuteMenuItem("Assets/Create/XDE/ContactRule"));

            // The asset is made in the selected asset's Rules folder. ContactRule is taken there,
            // so " 1" is added, and the new asset becomes the selection.
            Assert.Equal("Assets/Rules/ContactRule 1.asset", AssetDatabase.GetAssetPath(Selection.activeObject));
            Assert.IsType<XdeContactRule>(Selection.activeObject);
        }

        [Fact]
        public void ContactRuleInspectorCreatesALocalMaterialUnderTheNameTypedOnTheSecondDraw()
        {
            var rule = ScriptableObject.CreateInstance<XdeContactRule>();

            EditorHost.PressButton("Create new material");
            EditorHost.DrawInspector(rule);
            // The first press only opens the name field; no material exists yet.
            Assert.Empty(rule.materials);

            EditorHost.EnterValue("New Material Name", "Steel");
            EditorHost.PressButton("Create material");
            EditorHost.DrawInspector(rule);

            Assert.Equal("Steel", Assert.Single(rule.materials).name);
            // A further draw shows the Create new material button again, so the naming step has
            // closed.
            EditorHost.DrawInspector(rule);
            Assert.Contains("[Create new material]", EditorHost.Drawn);
        }

        [Fact]
        public void RemovingAMaterialAboveTheSelectedOneKeepsTheSelectionOnIt()
        {
            var rule = ScriptableObject.CreateInstance<XdeContactRule>();
            foreach (string name in new[] { "Steel", "Rubber" })
            {
                EditorHost.PressButton("Create new material");
                EditorHost.DrawInspector(rule);
                EditorHost.EnterValue("New Material Name", name);
                EditorHost.PressButton("Create material");
                EditorHost.DrawInspector(rule);
            }

            // the rows' Select buttons in turn: the last row, Rubber, ends selected; then the first row's "-"
            EditorHost.PressButton("Select");
            EditorHost.PressButton("Select");
            // Both queued presses are used in this one draw, each row's Select button taking one.
            EditorHost.DrawInspector(rule);
            EditorHost.PressButton("-");
            EditorHost.DrawInspector(rule);

            Assert.Equal("Rubber", Assert.Single(rule.materials).name);
            // Removing Steel moves Rubber from index 1 to 0, and the selection follows it, as the
            // Rename Rubber button shows.
            Assert.Contains("[Rename Rubber]", EditorHost.Drawn);
        }

        [Fact]
        public void UrdfExporterAddedFromTheComponentMenuTakesTheModelAndItsFileFromSelectFile()
        {
            var robot = new GameObject("robot");
            var model = robot.AddComponent<XdeControlModel>();
            Selection.activeGameObject = robot;
            // Added from the Component menu, the exporter's model is filled with the
            // XdeControlModel already on the object.
            Assert.True(EditorHost.ExecuteMenuItem("Component/XDE/Control/Control Urdf Exporter"));
            var exporter = robot.GetComponent<XdeControlUrdfExporter>();
            Assert.Same(model, exporter.model);

            // without a file the export fails, and the command reports it
            EditorHost.PressButton("Export Model");
            // The export runs during this draw with no file set, and Output collects its error
            // log.
            string log = Output(() => EditorHost.DrawInspector(exporter));
            Assert.Contains("URDF export needs a control model and a file", log);
            Assert.Contains("Error: Editor action failed", log);

            EditorHost.NextFilePath = Path.Combine(Project, "robot.urdf");
            // NextFilePath answers the file dialog that Select File opens; the chosen path is
            // stored and drawn.
            EditorHost.PressButton("Select File");
            EditorHost.DrawInspector(exporter);
            Assert.Equal(Path.Combine(Project, "robot.urdf"), exporter.fileName);
            Assert.Contains("robot.urdf", EditorHost.Drawn);
        }

        [Fact]
        public void CheckSceneRunsOnTheWindowsNextUpdateAndOnlyOnceWhenItFails()
        {
            EditorHost.PressButton("Check scene");

            // the plugin folders taken out of the project: the check fails, is logged, and is not run again
            Directory.Delete(Path.Combine(Project, "Packages/com.dalralix.xsm2/bin"), true);
            // Opening the window and one tick run the check that the button queued, and the
            // exception must appear in exactly one log line.
            string log = Output(() => { EditorHost.OpenWindow(typeof(XdeCheckSceneWindow)); EditorHost.Tick(); });
            Assert.Single(log.Split('\n'), l => l.Contains("DirectoryNotFoundException"));
        }
    }
}
