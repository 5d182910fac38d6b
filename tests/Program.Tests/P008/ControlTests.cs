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
    // K1: a robot's control efforts are exported to a CSV file in the export folder, a column per body of the model.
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
    }
}
