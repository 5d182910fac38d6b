using System.IO;
using System.Linq;
using Program.Tests.P027;
using RalmeTor.Control;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P008
{
    // K1: a robot's control efforts are exported to a CSV file in the export folder, a column per body of the model;
    // an external load sets its wrench.
    public class ControlTests : World
    {
        [Fact]
        public void EffortsAreExportedToACsvInTheExportFolder()
        {
            using var server = PhysicsServer.Server.Start(5821, "xsm");
            var scene = SimulationTests.NewScene(5821);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<ControlInstaller>()).ToArray();
            var robot = SimulationRuleTests.Body("base", Vector3.zero);
            robot.gameObject.AddComponent<XdeFixedJoint>();
            var arm = SimulationRuleTests.Body("arm", Vector3.up);
            var hinge = arm.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = robot;
            hinge.childBody = arm;
            var model = robot.gameObject.AddComponent<XdeControlModel>();
            model.rootBody = robot;
            var efforts = robot.gameObject.AddComponent<XdeControlEfforts>();
            efforts.model = model;
            var exporter = robot.gameObject.AddComponent<XdeControlEffortsExporter>();
            exporter.efforts = efforts;
            exporter.exportFolder = Path.Combine(Project, "efforts");
            exporter.samplingPeriod = 0.01;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var begin = exporter.BeginExportAsync();
            SimulationTests.PlayUntil(() => begin.IsCompleted);
            Assert.True(exporter.IsExporting);
            for (int i = 0; i < 5; i++)
                PlayLoop.Frame();
            var end = exporter.EndExportAsync();
            SimulationTests.PlayUntil(() => end.IsCompleted);

            var csv = File.ReadAllLines(Directory.GetFiles(exporter.exportFolder, "*.csv").Single());
            Assert.Equal("time;arm_0", csv[0]);
            Assert.True(csv.Length > 1);
        }

        // K1: an external load puts its weight on its wrench, turned into the wrench frame's axes, once the simulation runs.
        [Fact]
        public void AnExternalLoadPutsItsWeightInTheWrenchFrameOnceTheSimulationRuns()
        {
            using var server = PhysicsServer.Server.Start(6164, "xsm");
            var scene = SimulationTests.NewScene(6164);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<ControlInstaller>()).ToArray();
            var robot = SimulationRuleTests.Body("base", Vector3.zero);
            robot.gameObject.AddComponent<XdeFixedJoint>();
            var model = robot.gameObject.AddComponent<XdeControlModel>();
            model.rootBody = robot;
            var efforts = robot.gameObject.AddComponent<XdeControlEfforts>();
            efforts.model = model;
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
    }
}
