/*
 * Checks the point-cloud menus, loader and box tool in two ways. Some tests call EditorHost,
 * Selection and the components directly in this process. Others pass Host a list of command and
 * argument pairs and then search the console text it returns: "file" gives the path for the next
 * file dialog, and "select", "menu", "mouse", "click" and "window" act on the editor. Database
 * writes a 21-point ASCII file into Project, and Cloud wraps that file in an OctopclTreeServer
 * that is already loaded. Each test that opens Edit PointCloud turns the tool off with
 * PointCloudTools.Deactivate before it ends.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Interact.PointCloud;
using Interact.PointCloud.URP;
using InteractEditor.PointCloud;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using xde.unity;
using Xunit;

namespace Program.Tests.InteractEditorPointCloudTests
{
    // InteractEditor.PointCloud's point-cloud menus (PointCloudMenu), loader, box tool and EDL set-up, on the Octopcl stand-in.
    public class PointCloudTests : World
    {
        // A database of 21 points along x, every 0.1 from 0 to 2 (the stand-in's ASCII "x y z r g b").
        string Database(string name)
        {
            var file = Path.Combine(Project, name);
            // InvariantCulture keeps the decimal point a dot under any locale. i * 0.1f runs from
            // 0 (i = 0) to 2 (i = 20), so the points span x 0..2, and y and z stay 0.
            File.WriteAllLines(file, Enumerable.Range(0, 21).Select(i => string.Format(CultureInfo.InvariantCulture, "{0} 0 0 255 255 255", i * 0.1f)));
            return file;
        }

        OctopclTreeServer Cloud(string name)
        {
            var tree = new GameObject(name).AddComponent<OctopclTreeServer>();
            // filePath has to be set before LoadFile, because LoadFile reads from that path.
            tree.filePath = Database(name + ".db");
            tree.LoadFile();
            return tree;
        }

        [Fact]
        public void ImportPointCloudCopiesTheDatabaseInAndMakesTheCloudObject()
        {
            // The "file" pair comes before the menu, so its path answers the import's file dialog.
            var output = Host("file", Database("scan.db"), "menu", "INTERACT/Import/Point Cloud");

            // The copy keeps the source name with a leading dot and goes under
            // Assets/3DPointClouds.
            var copy = Path.Combine(Project, "Assets", "3DPointClouds", ".scan.db");
            Assert.True(File.Exists(copy), output);
            var go = GameObject.Find("scan");
            var server = go.GetComponent<OctopclTreeServer>();
            Assert.Equal(copy, server.filePath);
            // All 21 lines written by Database are counted as points.
            Assert.Equal(21ul, server.pointCount);
            Assert.Equal(Appearance.adaptive_points, go.GetComponent<OctopclAppearance>().appearance);
            Assert.NotNull(go.GetComponent<OctopclTreeCollider>());
            Assert.NotNull(go.GetComponent<PointCloudManager>());
        }

        [Fact]
        public void ImportPointCloudRejectsAnAccentedFileName()
        {
            var output = Host("file", Database("scène.db"), "menu", "INTERACT/Import/Point Cloud");

            Assert.Contains("contains unsupported characters", output);
            Assert.Null(GameObject.Find("scène"));
            // No folder is created, so the name is rejected before anything is copied.
            Assert.False(Directory.Exists(Path.Combine(Project, "Assets", "3DPointClouds")));
        }

        [Fact]
        public void ImportPointCloudEncodesAPtsFileAndFailsOnABinaryE57()
        {
            var pts = Path.Combine(Project, "site.pts");
            // A .pts file: its first line is the point count (2), then each line is "x y z
            // intensity r g b".
            File.WriteAllLines(pts, new[] { "2", "0 0 0 0.5 255 0 0", "1 2 3 0.5 0 255 0" });
            var e57 = Path.Combine(Project, "scan.e57");
            File.WriteAllText(e57, "binary");

            var output = Host("file", pts, "menu", "INTERACT/Import/Point Cloud", "file", e57, "menu", "INTERACT/Import/Point Cloud");

            var site = GameObject.Find("site").GetComponent<OctopclTreeServer>(); // the package's encoder wrote its database
            Assert.Equal(Path.Combine(Project, "Assets", "3DPointClouds", ".site.db"), site.filePath);
            // pc_top is (1, 2, 3), which is the largest coordinate of the two points on every
            // axis.
            Assert.Equal(new Vector3(1, 2, 3), site.pc_top);
            // Both imports run in one host session; the second, on the non-E57 text file, must
            // fail without a cloud or a database.
            Assert.Contains("Pointcloud import has failed with error code - 1", output);
            Assert.Null(GameObject.Find("scan"));
            Assert.False(File.Exists(Path.Combine(Project, "Assets", "3DPointClouds", ".scan.db")));
        }

        [Fact]
        public void ImportExistingDatabaseRefusesWithoutALicence()
        {
            var output = Host("file", Database("scan.db"), "menu", "GameObject/INTERACT/Point Cloud/Import existing database");

            Assert.Contains("No license found", output);
            Assert.Null(GameObject.Find("scan"));
        }

        [Fact]
        public void PhysicalizeBuildsConvexesAndCheckIntersectionRefusesWithoutALicence()
        {
            var cloud = Cloud("scan");
            var mesh = GameObject.CreatePrimitive(PrimitiveType.Cube);
            mesh.name = "part";
            cloud.gameObject.AddComponent<OctopclRaycastScene>();

            // The whole cloud is selected for Physicalize, and only the cube is selected for Check
            // intersection.
            var output = Host("select", "scan", "menu", "INTERACT/Physics/Physicalize Point Cloud",
                              "select", "part", "menu", "GameObject/INTERACT/Point Cloud/Check intersection");

            var convexes = cloud.transform.Find(ConvexDecomposition.ConvexesName);
            Assert.NotNull(convexes);
            // The convex decomposition of the 21-point line is expected to give four box colliders
            // under the convexes child.
            Assert.Equal(4, convexes.GetComponentsInChildren<BoxCollider>().Length);
            Assert.Contains("No license found", output);
            Assert.Null(cloud.GetComponent<OctopclCollisionScene>());
            Assert.Null(mesh.GetComponent<OctopclMeshCollider>());
        }

        [Fact]
        public void EditPointCloudBoxesTheWholeCloudAndItsCutButtonRemovesThePoints()
        {
            var cloud = Cloud("scan");
            Selection.activeGameObject = cloud.gameObject;
            EditorHost.OpenWindow(typeof(SceneView));

            EditorHost.ExecuteMenuItem("INTERACT/Graphics/Edit PointCloud");
            var remove = cloud.GetComponent<OctopclBoxRemove>();
            // The box fits the points: x 0..2 gives centre 1 and size 2, and y and z have zero
            // extent.
            Assert.Equal(new Vector3(1, 0, 0), remove.center);
            Assert.Equal(new Vector3(2, 0, 0), remove.size);
            Assert.Equal(Tool.None, Tools.current);

            EditorHost.PressButton("CutIcon"); // the toolbar's Cut button, named by its icon
            // pointCount is read only after the scene view has been opened again following the Cut
            // press.
            EditorHost.OpenWindow(typeof(SceneView));
            Assert.Equal(0ul, cloud.pointCount);
            Assert.Equal(21, File.ReadAllLines(cloud.filePath).Length); // the database keeps them until vacuumed
            PointCloudTools.Deactivate();
        }

        // From the host: the box of Edit PointCloud (in the scene view open from the start) spans x 0..2; its right cone lies
        // from x 2.075 to 2.225. Dragged in, it shrinks the box, and the toolbar's first button (Cut, named by its
        // icon) removes the points inside.
        [Fact]
        public void DraggingTheBoxsRightConeInShrinksItSoCutLeavesThePointsBeyond()
        {
            var output = Host("file", Database("scan.db"), "menu", "INTERACT/Import/Point Cloud", "select", "scan", "menu", "INTERACT/Graphics/Edit PointCloud",
                "mouse", "down", "2.15,0", "mouse", "drag", "1.6,0.3", "mouse", "up", "1.6,0.3", "click", "CutIcon", "window", "SceneView");

            Assert.Contains("  | 1.45m x 0m x 0m", output);
            // The drag moves x from 2.15 to 1.6, which is -0.55, so the right face moves from 2 to
            // 1.45. Cut removes the 15 points from 0 to 1.4, and the 6 from 1.5 to 2 remain.
            Assert.Equal(6ul, GameObject.Find("scan").GetComponent<OctopclTreeServer>().pointCount); // 1.5 to 2 are left
            PointCloudTools.Deactivate();
        }

        [Fact]
        public void EditPointCloudRefusesAnObjectThatIsNotAServerCloud()
        {
            var other = new GameObject("cube");
            Selection.activeGameObject = other;

            var output = Host("menu", "INTERACT/Graphics/Edit PointCloud");

            Assert.Contains("The selected object is not a point cloud.", output);
            Assert.Null(other.GetComponent<OctopclBoxRemove>());
        }

        [Fact]
        public void EditPointCloudKeepsEachCloudsBoxAcrossSelectionChanges()
        {
            var first = Cloud("scan");
            var second = Cloud("other");
            second.transform.position = new Vector3(0, 5, 0);
            Selection.activeGameObject = first.gameObject;
            var view = (SceneView)EditorHost.OpenWindow(typeof(SceneView));
            EditorHost.ExecuteMenuItem("INTERACT/Graphics/Edit PointCloud");
            EditorHost.PressButton(""); // Cut: the first cloud is left empty, its box stays where it was
            EditorHost.OpenWindow(typeof(SceneView));

            Selection.activeGameObject = second.gameObject;
            // The second cloud is moved to y 5, so its new box centres at (1, 5, 0) and the view
            // pivots there.
            Assert.Equal(new Vector3(1, 5, 0), view.pivot);
            Selection.activeGameObject = null; // clicking empty space keeps the edited cloud selected
            Assert.Equal(second.gameObject, Selection.activeGameObject);
            Selection.activeGameObject = first.gameObject;
            Assert.Equal(new Vector3(1, 0, 0), view.pivot); // the kept box, not a new one around the emptied cloud
            PointCloudTools.Deactivate();
        }

        [Fact]
        public void ImportPointCloudAgainOverwritesThePreviousDatabase()
        {
            var source = Database("scan.db");
            Host("file", source, "menu", "INTERACT/Import/Point Cloud");
            // The source is rewritten with 2 points, so a line count of 2 in the copy shows it was
            // overwritten, not kept at 21.
            File.WriteAllLines(source, new[] { "0 0 0 255 255 255", "1 0 0 255 255 255" });

            var output = Host("file", source, "menu", "INTERACT/Import/Point Cloud");

            Assert.Contains("File has previously been imported", output);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(Project, "Assets", "3DPointClouds", ".scan.db")).Length);
        }

        /// <summary>
        /// ScriptableRendererData is abstract in URP, so this empty subclass is what lets
        /// CreateInstance build a renderer data asset.
        /// </summary>
        class RendererData : ScriptableRendererData { }

        // A URP pipeline asset made the project's default, with one renderer data asset (no EDL feature).
        static RendererData UrpRenderer()
        {
            var data = ScriptableObject.CreateInstance<RendererData>();
            data.name = "Forward";
            AssetDatabase.CreateAsset(data, "Assets/Forward.asset");
            var pipeline = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            var so = new SerializedObject(pipeline);
            // The pipeline's renderer list is reached through its serialized field.
            // ApplyModifiedProperties writes the change back to the asset.
            so.FindProperty("m_RendererDataList").GetArrayElementAtIndex(0).objectReferenceValue = data;
            so.ApplyModifiedProperties();
            GraphicsSettings.defaultRenderPipeline = pipeline;
            return data;
        }

        [Fact]
        public void ImportPointCloudUnderAUrpRendererLackingEdlAsksAndAddsIt()
        {
            var data = UrpRenderer();
            try
            {
                var output = Host("file", Database("scan.db"), "menu", "INTERACT/Import/Point Cloud");

                Assert.Contains("The URP renderer (Forward) has no EDL Renderer Feature", output);
                // The feature must now be on the same renderer data asset that was made default.
                Assert.True(data.TryGetRendererFeature<EdlRendererFeature>(out _));
            }
            finally
            {
                // GraphicsSettings is global, so the default pipeline is cleared even when an
                // assertion fails, and later tests do not run under URP.
                GraphicsSettings.defaultRenderPipeline = null;
            }
        }

        [Fact]
        public void TheCollisionSceneInspectorStoresTheResolutionAndMinimumPointsEntered()
        {
            var scene = new GameObject("scan").AddComponent<OctopclCollisionScene>();
            // Values are given by field name before the inspector draws. The assertions after
            // DrawInspector expect that drawing stores them in the component.
            EditorHost.EnterValue("resolution", "0.01");
            EditorHost.EnterValue("min_point_intersected", "20");
            EditorHost.DrawInspector(scene);
            Assert.Equal(0.01f, scene.resolution);
            Assert.Equal(20, scene.min_point_intersected);
        }
    }
}
