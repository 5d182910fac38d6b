// InteractEditor's UrdfExporter (the INTERACT/Export menu's Export Robot kinematics as URDF, behind the licence check): its exports, one after another.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    public class UrdfExporterTests : World
    {
        // A robot: a fixed base link and the arm hinged on it, both physicalized as the editor's Physicalize does.
        static GameObject Robot(GameObject arm, out RalmeTor.Core.XdeHingeJoint hinge)
        {
            var robot = new GameObject("Robot");
            var baseLink = GameObject.CreatePrimitive(PrimitiveType.Cube);
            baseLink.name = "base";
            baseLink.transform.SetParent(robot.transform);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(baseLink, Interact.JointTypes.FIXED);
            arm.name = "arm";
            arm.transform.SetParent(robot.transform);
            hinge = (RalmeTor.Core.XdeHingeJoint)InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(arm, Interact.JointTypes.HINGE);
            hinge.parentBody = baseLink.GetComponent<RalmeTor.Core.XdeRigidBody>();
            return robot;
        }

        // Exporting twice to the same file leaves the second export's mesh pending (its STL was on disk): a later export
        // of the robot with another mesh, to another file, writes the mesh the arm has now.
        [Fact]
        public void UrdfExportWritesTheMeshTheLinkHasNowAfterAnExportOverAnEarlierFile()
        {
            var arm = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var filter = arm.GetComponent<MeshFilter>();
            filter.sharedMesh = UnityEngine.Object.Instantiate(filter.sharedMesh);
            filter.sharedMesh.name = "Arm";
            var robot = Robot(arm, out _);
            string first = Path.Combine(Project, "first.urdf"), second = Path.Combine(Project, "second.urdf");
            InteractEditor.IO.UrdfExporter.ExportUrdfFile(first, robot);
            InteractEditor.IO.UrdfExporter.ExportUrdfFile(first, robot);

            var longer = UnityEngine.Object.Instantiate(GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<MeshFilter>().sharedMesh);
            longer.name = "Arm";
            filter.sharedMesh = longer;
            InteractEditor.IO.UrdfExporter.ExportUrdfFile(second, robot);

            Assert.Equal(84 + 50 * longer.triangles.Length / 3, new FileInfo(Path.Combine(second + "_sources", "arm_arm.stl")).Length);
        }

        // A mapped joint driven by a hinge takes the hinge's limits, which the hinge holds in degrees: URDF wants radians.
        [Fact]
        public void UrdfExportWritesAMappedJointsLimitsFromItsHingeInRadians()
        {
            var arm = new GameObject("arm");
            var robot = Robot(arm, out var hinge);
            hinge.useMin = hinge.useMax = true;
            hinge.minValue = -90;
            hinge.maxValue = 45;
            var finger = new GameObject("finger", typeof(RalmeTor.Core.XdeRigidBody));
            finger.transform.SetParent(robot.transform);
            var mapped = finger.AddComponent<RalmeTor.Core.XdeMappedJoint>();
            mapped.parentBody = arm.GetComponent<RalmeTor.Core.XdeRigidBody>();
            mapped.controllingJoint = hinge;
            mapped.mappedType = xde_types.core.mapped_joint_type.mj_rotational;

            string path = Path.Combine(Project, "robot.urdf");
            InteractEditor.IO.UrdfExporter.ExportUrdfFile(path, robot);

            var limit = System.Xml.Linq.XDocument.Load(path).Root.Elements("joint").Single(j => (string)j.Attribute("name") == "finger").Element("limit");
            Assert.Equal(-90 * Mathf.Deg2Rad, (float)limit.Attribute("lower"), 5);
            Assert.Equal(45 * Mathf.Deg2Rad, (float)limit.Attribute("upper"), 5);
        }
    }
}
