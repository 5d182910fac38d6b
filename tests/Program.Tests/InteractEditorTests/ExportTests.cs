// The INTERACT/Export menu (InteractEditor.UI.Menu) and the exporters behind it (InteractEditor's StlExporter, UrdfExporter, CAVEExporter).
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    public class ExportTests : World
    {
        [Fact]
        public void ExportToStlWritesTheMeshAsBinaryStlInStlAxes()
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            EditorHost.Tick();
            Selection.activeGameObject = cube;
            string path = Path.Combine(Project, "box.stl");
            // NextFilePath answers the save dialog that the menu opens.
            EditorHost.NextFilePath = path;
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Export/Export to STL"));

            using var reader = new BinaryReader(File.OpenRead(path));
            // A binary STL has an 80-byte header, then a uint32 triangle count, then 50 bytes per
            // triangle: a normal, three vertices and a 2-byte attribute.
            reader.ReadBytes(80);
            var mesh = cube.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal((uint)(mesh.triangles.Length / 3), reader.ReadUInt32());
            Vector3 n = mesh.normals[mesh.triangles[0]];
            // The normal is written as (x, -z, y), moving Unity's y-up axes to STL's z-up. For
            // example, Unity's up (0, 1, 0) is written as (0, 0, 1).
            Assert.Equal(new[] { n.x, -n.z, n.y }, new[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() });
            // For the cube's 12 triangles, the file is 84 + 600 = 684 bytes.
            Assert.Equal(84 + 50 * mesh.triangles.Length / 3, new FileInfo(path).Length);
        }

        [Fact]
        public void MeshPropertyContextMenuOfAMeshFilterExportsItsMeshToStl()
        {
            var filter = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>();
            EditorHost.DrawInspector(filter); // its inspector (MeshExporterCustomEditor) adds the entry while open
            EditorHost.NextFilePath = Path.Combine(Project, "box.stl");
            // The button is named before the context menu opens, and the test expects it to pick
            // the Export to STL entry that the open inspector added.
            EditorHost.PressButton("Export to STL");
            EditorHost.PropertyContextMenu(filter, "m_Mesh");
            Assert.True(File.Exists(Path.Combine(Project, "box.stl")));
        }

        // Export To FBX refuses without a licence; behind the check it runs the FBX Exporter's menu on the selection.
        [Fact]
        public void ExportToFbxWritesTheSelectedHierarchyWithItsMeshes()
        {
            string fbx = Path.Combine(Project, "robot.fbx");
            // The script makes an empty object and a cube, parents the cube under the empty
            // object, selects the empty object, and then tries the licensed export.
            string output = Host("menu", "GameObject/Create Empty", "menu", "GameObject/3D Object/Cube", "parent", "Cube", "GameObject", "select", "GameObject",
                "file", fbx, "menu", "INTERACT/Export/Export To FBX");
            Assert.Contains("No license found", output);
            Assert.False(File.Exists(fbx));

            // This run has no "select" pair, so it relies on the hierarchy and selection left by
            // the first run and calls the FBX Exporter's own menu.
            Host("file", fbx, "menu", "GameObject/Export To FBX...");
            string text = File.ReadAllText(fbx);
            // Each "OO" connection lists a child and then its parent. The empty object hangs from
            // the root (0), and the cube hangs from the empty object, so the parenting is kept.
            Assert.Matches(@"Model: (\d+), ""Model::GameObject"", ""Null""[\s\S]*Model: (\d+), ""Model::Cube"", ""Mesh""[\s\S]*C: ""OO"",\1,0\n\tC: ""OO"",\2,\1\n", text);
            // Unity's cube has 24 vertices (72 floats) and 36 indices (12 triangles).
            Assert.Contains("Vertices: *72 {", text);
            Assert.Contains("PolygonVertexIndex: *36 {", text);
        }

        [Fact]
        public void StlExportRefusesAMeshThatIsNotMadeOfTriangles()
        {
            var mesh = new Mesh { name = "Wire", vertices = new[] { Vector3.zero, Vector3.right } };
            mesh.SetIndices(new[] { 0, 1 }, MeshTopology.Lines, 0);
            // A mesh with Lines topology is rejected before anything is written, so no file named
            // after the mesh appears.
            Assert.Throws<InvalidOperationException>(() => InteractEditor.IO.StlExporter.Export(mesh, null, Project));
            Assert.False(File.Exists(Path.Combine(Project, "Wire.stl")));
        }

        [Fact]
        public void UrdfExportWritesLinksJointsAndStlMeshes()
        {
            var robot = new GameObject("Robot");
            var baseLink = GameObject.CreatePrimitive(PrimitiveType.Cube);
            baseLink.name = "base";
            baseLink.transform.SetParent(robot.transform);
            // A scale of (2, 3, 4) is checked below as box size "2 4 3", with y and z swapped into
            // URDF's z-up axes.
            baseLink.transform.localScale = new Vector3(2, 3, 4);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(baseLink, Interact.JointTypes.FIXED);
            var upper = GameObject.CreatePrimitive(PrimitiveType.Cube);
            upper.name = "upper";
            upper.transform.SetParent(robot.transform);
            upper.transform.localPosition = new Vector3(0, 0.5f, 0);
            // The mesh is copied so that renaming it leaves the shared cube mesh untouched. The
            // STL name asserted below is upper_upper.stl, not UpperArm.
            var armMesh = UnityEngine.Object.Instantiate(upper.GetComponent<MeshFilter>().sharedMesh);
            armMesh.name = "UpperArm";
            upper.GetComponent<MeshFilter>().sharedMesh = armMesh;
            var hinge = (RalmeTor.Core.XdeHingeJoint)InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(upper, Interact.JointTypes.HINGE);
            // Setting parentBody makes base the joint's parent link in the URDF.
            hinge.parentBody = baseLink.GetComponent<RalmeTor.Core.XdeRigidBody>();
            hinge.center = new Vector3(0, -0.5f, 0); // the hinge at the arm's foot: the arm's mesh stands off the link's frame

            string path = Path.Combine(Project, "out", "robot.urdf");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            InteractEditor.IO.UrdfExporter.ExportUrdfFile(path, robot);
            var urdf = System.Xml.Linq.XDocument.Load(path).Root;
            var joint = urdf.Elements("joint").Single(j => (string)j.Attribute("name") == "upper");
            Assert.Equal("revolute", (string)joint.Attribute("type"));
            Assert.Equal("base", (string)joint.Element("parent").Attribute("link"));
            Assert.Equal("upper", (string)joint.Element("child").Attribute("link"));
            var box = urdf.Elements("link").Single(l => (string)l.Attribute("name") == "base").Element("visual").Element("geometry").Element("box");
            Assert.Equal("2 4 3", (string)box.Attribute("size"));
            Assert.Equal("fixed", (string)urdf.Elements("joint").Single(j => (string)j.Attribute("name") == "base").Attribute("type"));
            string stl = (string)urdf.Elements("link").Single(l => (string)l.Attribute("name") == "upper").Element("visual").Element("geometry").Element("mesh").Attribute("filename");
            // Mesh files go into a folder named after the URDF path with "_sources" added.
            Assert.Equal(Path.Combine(path + "_sources", "upper_upper.stl"), stl);
            Assert.Equal(84 + 50 * 12, new FileInfo(stl).Length);
            // The collision, the same mesh, stands where the visual does
            var upperLink = urdf.Elements("link").Single(l => (string)l.Attribute("name") == "upper");
            var origin = upperLink.Element("visual").Element("origin");
            // The hinge centre offset moves the link frame, so the visual origin is not zero.
            Assert.NotEqual("0 -0 0", (string)origin.Attribute("xyz"));
            Assert.Equal(origin.ToString(), upperLink.Element("collision").Element("origin").ToString());
        }

        [Fact]
        public void UrdfExportMenuRefusesWithoutALicence()
        {
            EditorHost.Tick();
            Selection.activeGameObject = new GameObject("Robot");
            EditorHost.NextFilePath = Path.Combine(Project, "robot.urdf");
            // Output captures the console text written while the menu runs.
            string output = Output(() => EditorHost.ExecuteMenuItem("INTERACT/Export/Export Robot kinematics as URDF"));
            Assert.Contains("No license found", output);
            Assert.False(File.Exists(Path.Combine(Project, "robot.urdf")));
        }

        [Fact]
        public void CaveExportWritesTheStereoNodesWithTheHeadAndItsCameras()
        {
            var stereo = new GameObject("Stereo");
            var screens = new GameObject("Screens");
            screens.transform.SetParent(stereo.transform);
            var head = new GameObject("HeadNode");
            head.transform.SetParent(stereo.transform);
            head.transform.localPosition = new Vector3(0, 1.7f, 0);
            var eye = new GameObject("FrontCamera", typeof(Camera));
            // worldPositionStays false gives the camera zero local position under the head.
            eye.transform.SetParent(head.transform, false);

            string path = Path.Combine(Project, "cave.xvm");
            new InteractEditor.Stereo.CAVEExporter { xvmPath = path, stereoRoot = stereo, head = head.transform }.Write();
            var nodes = System.Xml.Linq.XDocument.Load(path).Root.Element("Components").Elements("Node").ToList();
            // Only the stereo root's children become top-level nodes, in child order, and the
            // camera is nested under HeadNode.
            Assert.Equal(new[] { "Screens", "HeadNode" }, nodes.Select(n => (string)n.Attribute("Name")));
            Assert.Equal("True", (string)nodes[1].Attribute("HeadNode"));
            Assert.Equal("0.000000,1.700000,0.000000", (string)nodes[1].Attribute("Position"));
            // 60 is the vertical field of view of a new Camera.
            Assert.Equal("60", (string)nodes[1].Element("Node").Element("Camera").Attribute("VFOV"));
        }

        // The CAVE export is offered only in a simulation whose screens have a stereo root and a head node.
        [Fact]
        public void CaveExportIsOfferedOnlyInASimulationWithScreensUnderARootAndAHeadNode()
        {
            // The physics manager makes the scene count as a simulation, which the menu requires.
            new GameObject("PhysicsManager").AddComponent<Interact.Simulation.InteractPhysicsManager>();
            new GameObject("Screens");
            new GameObject("HeadNode");
            // The menu reports false while Screens has no parent.
            Assert.False(EditorHost.ExecuteMenuItem("INTERACT/Export/CAVE Configuration")); // the screens have no stereo root

            GameObject.Find("Screens").transform.SetParent(new GameObject("Stereo").transform);
            // Once Screens is under Stereo, the menu runs (returns true), and only then does the
            // licence check refuse.
            string output = Output(() => Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Export/CAVE Configuration")));
            Assert.Contains("No license found", output);
        }
    }
}
