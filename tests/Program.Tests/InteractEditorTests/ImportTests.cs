// The INTERACT/Import menu (InteractEditor.UI.Menu) and the URDF importer behind its licence check (InteractEditor's UrdfImporter).
using System;
using System.IO;
using System.Linq;
using InteractEditor.IO;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    public class ImportTests : World
    {
        const string Arm = @"<robot name=""arm"">
  <material name=""red""><color rgba=""1 0 0 1""/></material>
  <link name=""base""><visual><geometry><box size=""1 1 0.2""/></geometry><material name=""red""/></visual></link>
  <link name=""upper""><inertial><mass value=""2.5""/><inertia ixx=""0.02"" ixy=""0.001"" ixz=""0.002"" iyy=""0.03"" iyz=""0.003"" izz=""0.004""/></inertial><visual><geometry><cylinder radius=""0.1"" length=""1""/></geometry></visual></link>
  <joint name=""shoulder"" type=""revolute""><parent link=""base""/><child link=""upper""/>
    <origin xyz=""0 0 0.5"" rpy=""0 0 0""/><axis xyz=""0 0 1""/><limit lower=""-1.57"" upper=""1.57"" effort=""10"" velocity=""1""/></joint>
</robot>";

        // A simulation scene as the PhysicsManager prefab makes it: one collision rule with its group.
        static void Simulation()
        {
            var manager = new GameObject("PhysicsManager").AddComponent<Interact.Simulation.InteractPhysicsManager>();
            var collisions = manager.GetComponent<RalmeTor.Core.Collision.XdeCollisionRuleSet>();
            collisions.rules.Add(null);
            collisions.CreateNewRule(0);
            EditorHost.SetSerializedField(manager, "m_xdeCollisionRuleSet", "PhysicsManager");
        }

        [Fact]
        public void UrdfImportBuildsBodiesAndAJointFromTheFile()
        {
            Simulation();
            string file = Path.Combine(Project, "arm.urdf");
            File.WriteAllText(file, Arm);
            new UrdfImporter().ImportUrdfFile(file);

            var robot = GameObject.Find("arm").transform;
            var baseBody = robot.Find("base").GetComponent<XdeRigidBody>();
            var upper = robot.Find("upper");
            Assert.NotNull(baseBody.GetComponent<XdeFixedJoint>());
            Assert.Equal(new Vector3(0, 0.5f, 0), upper.localPosition);
            Assert.Equal(2.5, upper.GetComponent<XdeRigidBody>().mass);
            var hinge = upper.GetComponent<XdeHingeJoint>();
            Assert.Same(baseBody, hinge.parentBody);
            Assert.NotNull(upper.Find("cylinder").GetComponent<XdeMeshCollider>());
            Assert.Equal(Color.red, robot.Find("base/cube").GetComponent<MeshRenderer>().sharedMaterial.color);
        }

        [Fact]
        public void UrdfBoxIsImportedWithAPositiveScale()
        {
            Simulation();
            string file = Path.Combine(Project, "arm.urdf");
            File.WriteAllText(file, Arm);
            new UrdfImporter().ImportUrdfFile(file);
            var box = GameObject.Find("arm").transform.Find("base/cube");
            Assert.Equal(new Vector3(1, 0.2f, 1), box.localScale);
        }

        // The exported link keeps the imported inertia and mass.
        [Fact]
        public void AnImportedUrdfExportedAgainKeepsItsInertiaAndMass()
        {
            Simulation();
            string file = Path.Combine(Project, "arm.urdf"), exported = Path.Combine(Project, "out.urdf");
            File.WriteAllText(file, Arm);
            new UrdfImporter().ImportUrdfFile(file);
            UrdfExporter.ExportUrdfFile(exported, GameObject.Find("arm"));

            var inertial = System.Xml.Linq.XDocument.Load(exported).Root.Elements("link").Single(l => (string)l.Attribute("name") == "upper").Element("inertial");
            Assert.Equal("2.5", (string)inertial.Element("mass").Attribute("value"));
            Assert.Equal(new[] { "0.02", "0.001", "0.002", "0.03", "0.003", "0.004" },
                new[] { "ixx", "ixy", "ixz", "iyy", "iyz", "izz" }.Select(a => (string)inertial.Element("inertia").Attribute(a)));
        }

        [Fact]
        public void AvatarGlbMenuRefusesWithoutALicenceAndCopiesNothing()
        {
            string glb = Path.Combine(Project, "man.glb");
            File.WriteAllBytes(glb, new byte[] { 0x67, 0x6C, 0x54, 0x46 });
            EditorHost.NextFilePath = glb;
            string printed = Output(() => EditorHost.ExecuteMenuItem("INTERACT/Import/Avatar GLB/Man"));
            Assert.Contains("No license found", printed);
            Assert.False(Directory.Exists(Path.Combine(Project, "Assets/INTERACT_DATA/Avatars")));
        }
    }
}
