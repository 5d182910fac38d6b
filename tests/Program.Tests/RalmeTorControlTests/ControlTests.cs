using System.IO;
using System.Linq;
using Program.Tests.RalmeTorTests;
using RalmeTor.Control;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorControlTests
{
    // A robot's control efforts (the torque holding its arm against gravity) are exported to a CSV file in the export folder, a column per body of the model;
    // an external load sets its wrench; the frames before the simulation runs write nothing.
    public class ControlTests : World
    {
        // a fixed robot base with its control model and efforts, in a scene with the control installer
        static XdeControlEfforts Robot(XdeScene scene, out XdeRigidBody robot)
        {
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<ControlInstaller>()).ToArray();
            robot = SimulationRuleTests.Body("base", Vector3.zero);
            robot.gameObject.AddComponent<XdeFixedJoint>();
            var model = robot.gameObject.AddComponent<XdeControlModel>();
            model.rootBody = robot;
            var efforts = robot.gameObject.AddComponent<XdeControlEfforts>();
            efforts.model = model;
            return efforts;
        }

        [Fact]
        public void EffortsAreExportedToACsvInTheExportFolder()
        {
            using var server = PhysicsServer.Server.Start(5821, "xsm");
            var scene = SimulationTests.NewScene(5821);
            var efforts = Robot(scene, out var robot);
            var arm = SimulationRuleTests.Body("arm", Vector3.right);
            var hinge = arm.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = robot;
            hinge.childBody = arm;
            hinge.axis = Vector3.forward;
            var exporter = robot.gameObject.AddComponent<XdeControlEffortsExporter>();
            exporter.efforts = efforts;
            exporter.exportFolder = Path.Combine(Project, "efforts");
            exporter.samplingPeriod = 0.01;
            var viewer = robot.gameObject.AddComponent<XdeControlEffortsViewer>();
            viewer.efforts = efforts;
            var monitor = arm.gameObject.AddComponent<XdeControlRobotMonitor>();
            monitor.model = efforts.model;
            monitor.body = arm;

            string log = Output(() =>
            {
                PlayLoop.EnterPlayMode();
                SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            });
            // the efforts write nothing in the frames before their server component exists
            Assert.DoesNotContain("Exception", log);
            var begin = exporter.BeginExportAsync();
            SimulationTests.PlayUntil(() => begin.IsCompleted);
            Assert.True(exporter.IsExporting);
            SimulationTests.PlayUntil(() => efforts.bodyEfforts[arm].Count > 0);
            PlayLoop.Frame();
            var end = exporter.EndExportAsync();
            SimulationTests.PlayUntil(() => end.IsCompleted);

            var csv = File.ReadAllLines(Directory.GetFiles(exporter.exportFolder, "*.csv").Single());
            // the hinge holds the arm's 1 kg at 1 m: 9.80665 N m
            Assert.Equal("time;arm_0", csv[0]);
            Assert.True(csv.Length > 1);
            Assert.Equal(9.80665, double.Parse(csv[^1].Split(';')[1], System.Globalization.CultureInfo.InvariantCulture), 4);
            // the viewer's ratio to its 50 N m; at the arm, a unit lever (manipulability 1, up) and its 1 kg with its 1 kg m² about the axis
            Assert.Equal(9.80665f / 50, viewer.bodyRatios[arm].ratio, 4);
            Assert.Equal(1, Assert.Single(monitor.manipulatibilityEigenValues), 6);
            Assert.Equal(Vector3.up, monitor.manipulatibilityEigenVectors[0] * Mathf.Sign(monitor.manipulatibilityEigenVectors[0].y));
            Assert.Equal(2, Assert.Single(monitor.massEigenValues), 6);
            // the viewer's marker, drawn at the arm's joint and sized by the ratio (0.05 + 0.15 × ratio), as the host's tree shows the frame's draws
            Assert.Contains("instanced Cube, no material: (0, 0, 0) scale 0.079", Host("tree"));
        }

        // An external load puts its weight on its wrench, turned into the wrench frame's axes, once the simulation runs.
        [Fact]
        public void AnExternalLoadPutsItsWeightInTheWrenchFrameOnceTheSimulationRuns()
        {
            using var server = PhysicsServer.Server.Start(6164, "xsm");
            var scene = SimulationTests.NewScene(6164);
            var efforts = Robot(scene, out var robot);
            var frame = new GameObject("tool frame").transform;
            frame.rotation = Quaternion.Euler(0, 0, 90);
            efforts.extWrench.Add(new XdeControlEfforts.XdeControlWrench(robot, default, frame));
            var load = robot.gameObject.AddComponent<XdeControlExternalLoad>();
            load.efforts = efforts;
            load.mass = 10;

            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            Assert.Equal(Vector3.zero, efforts.extWrench[0].wrench.force);
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            PlayLoop.Frame();
            var force = efforts.extWrench[0].wrench.force;
            Assert.Equal(10 * (float)scene.gravity, force.x, 3);
            Assert.Equal(0, force.y, 3);
            Assert.Equal(Vector3.zero, efforts.extWrench[0].wrench.torque);
        }
    

        // A wrench manager puts an arrow (the shipped ControlArrow prefab) on the body and its viewer
        // aims and sizes it by the force set; removing a wrench renumbers the ones after it.
        [Fact]
        public void AWrenchArrowShowsTheForceSetAndRemovalRenumbersTheRest()
        {
            using var server = PhysicsServer.Server.Start(6213, "xsm");
            var scene = SimulationTests.NewScene(6213);
            var efforts = Robot(scene, out var robot);
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var manager = robot.gameObject.AddComponent<XdeControlExternalWrenchManager>();
            manager.efforts = efforts;

            manager.AddExternalWrench(robot, Vector3.up);
            manager.AddExternalWrench(robot, Vector3.right);
            manager.SetEffortForce(1, new Vector3(25, 0, 0));
            PlayLoop.Frame();
            var viewers = robot.GetComponents<XdeControlExternalWrenchViewer>();
            Assert.Equal(new Vector3(-25, 0, 0), efforts.extWrench[1].wrench.force);
            Assert.Equal(Vector3.right, viewers[1].forceDisplay.position);
            Assert.True(Vector3.Distance(Vector3.right, viewers[1].forceDisplay.forward) < 1e-4f);
            Assert.Equal(0.2f, viewers[1].forceDisplay.localScale.x, 4);
            Assert.Equal(new Color(0.5f, 0.5f, 0), viewers[1].forceDisplay.GetComponent<MeshRenderer>().material.color);

            manager.RemoveExternalWrench(0);
            Assert.Equal(1, manager.ExternalWrenchesCount);
            Assert.Equal(0, viewers[1].extWrenchId);
            Assert.Equal(new Vector3(25, 0, 0), manager.GetEffortForce(0));
            Assert.Equal(Vector3.right, manager.GetEffortCenter(0));
        }

        // Outside play mode, in a scene of the XDE layer alone: the export and the dynamic parameters run on the
        // server the client settings name, which writes the model's URDF (its links and joints) and computes the inertia
        // from the colliders.
        [Fact]
        public void OutsidePlayModeTheServerExportsTheModelAndComputesTheInertia()
        {
            using var server = PhysicsServer.Server.Start(6246, "xsm");
            XdeNetwork.ClientSettings.getClientSettings().desc.connection.serverPort = 6246;
            string urdf = Path.Combine(Project, "robot.urdf");
            string log = Host("--project", Project, "menu", "GameObject/3D Object/Cube", "select", "Cube",
                "menu", "Component/XDE/Bodies/Xde Rigid Body", "menu", "Component/XDE/Bodies/Xde Mesh Collider", "menu", "Component/XDE/Joints/Xde Fixed Joint",
                "menu", "Component/XDE/Control/Control Model", "menu", "Component/XDE/Control/Control Urdf Exporter", "set", "Cube/XdeControlModel.rootBody", "Cube",
                "menu", "GameObject/3D Object/Sphere", "select", "Sphere", "menu", "Component/XDE/Bodies/Xde Rigid Body", "menu", "Component/XDE/Bodies/Xde Mesh Collider",
                "menu", "Component/XDE/Joints/Xde Hinge Joint", "set", "Sphere/XdeHingeJoint.parentBody", "Cube", "set", "Sphere/XdeHingeJoint.childBody", "Sphere",
                "set", "Cube/XdeRigidBody.mass", "3", "file", urdf, "inspect", "Cube", "XdeControlUrdfExporter", "click", "Select File",
                "inspect", "Cube", "XdeControlUrdfExporter", "click", "Export Model", "inspect", "Cube", "XdeControlUrdfExporter", "inspect", "Cube", "XdeControlUrdfExporter",
                "inspect", "Cube", "XdeRigidBody", "click", "Compute Dynamic Parameters", "inspect", "Cube", "XdeRigidBody", "inspect", "Cube", "XdeRigidBody");

            string written = File.ReadAllText(urdf);
            Assert.Contains("<link name=\"Cube\">", written);
            Assert.Contains("<child link=\"Sphere\"/>", written);
            Assert.Contains("  | Moments of Inertia: (0.50, 0.50, 0.50)", log);
        }
    }
}
