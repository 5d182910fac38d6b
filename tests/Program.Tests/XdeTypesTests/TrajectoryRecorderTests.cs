using System.IO;
using System.Linq;
using MessagePack;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using UnityEngine;
using UnityEngine.Host;
using xde.client.robots;
using XdeNetwork;
using Xunit;
using Zenject;

namespace Program.Tests.XdeTypesTests
{
    // README's caller script: records the joints of the robot below its object every 10 ms; R starts recording, S stops it and saves it to file.
    public class ArmRecorder : XdeBehaviour
    {
        public string file = "arm.traj";

        class Recorder : UnityComponent<TrajectoryRecorder, ArmRecorder>
        {
            public override void Create()
            {
                base.Create(); // the recorder, through the client
                m_icc.robots.Add((Robot)m_manager.Client.CreateComponent(Robot.Type)); // the robot: the joints on this object and below
            }

            public override void Configure()
            {
                m_icc.robots[0].FillComponentData(m_behaviour.GetComponentData());
                m_icc.p_period = 0.01;
            }
        }

        readonly Recorder m_recorder = new Recorder();
        public override IUnityComponent UnityComponent => m_recorder;

        [Inject]
        void Register(DiContainer container)
        {
            container.Inject(m_recorder);
            m_recorder.RegisterBehaviour(this);
        }

        async void Update()
        {
            TrajectoryRecorder recorder = m_recorder.ClientComponent;
            if (recorder != null && Input.GetKeyDown(KeyCode.R))
                await recorder.call_start_recordingAsync();
            if (recorder != null && Input.GetKeyDown(KeyCode.S))
            {
                await recorder.call_stop_recordingAsync();
                await recorder.call_save_recordingAsync(Path.GetFullPath(file));
            }
        }
    }

    // A caller's recorder, linked to the robot of its object, samples the robot's joint positions on the server at its period
    // while recording and writes them to its file.
    public class TrajectoryRecorderTests : World
    {
        [Fact]
        public void TheRecorderWritesTheRobotsJointPositionsAtItsPeriod()
        {
            using var server = PhysicsServer.Server.Start(5968, "xsm");
            ClientSettings.getClientSettings().desc.connection.serverPort = 5968;
            PhysicsServer.Scene.Component recorder = null; // the server's recorder, kept: the player leaving play clears the scene
            using var watch = new System.Threading.Timer(_ => { try { recorder ??= server.Scene.Components.SingleOrDefault(c => c.type == TrajectoryRecorder.Type); } catch (System.InvalidOperationException) { } }, null, 0, 5); // the list may change meanwhile
            Host(new[] { "--project", Project,
                    "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Scene", "select", "Scene", "menu", "Component/XDE/Xde Scene",
                    "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                    "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.size", "1", "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext",
                    "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Arm", "select", "Arm", "menu", "Component/Scripts/Program.Tests.XdeTypesTests/ArmRecorder" }
                .Concat(SimulationRuleTests.MenuBody("Link", Vector3.zero))
                .Concat(new[] { "parent", "Link", "Arm", "menu", "Component/XDE/Joints/Xde Hinge Joint", "set", "Link/XdeHingeJoint.initialAngle", "30",
                    "set", "Link/XdeHingeJoint.axis", "0,0,1", "play", "50", "wait", "1", "press", "R", "play", "1", "release", "R", "wait", "0.5",
                    "press", "S", "play", "1", "release", "S", "wait", "1" }).ToArray());

            string[] lines = File.ReadAllLines(Path.Combine(Project, "arm.traj"));
            Assert.Equal("# time Arm.Link", lines[0]);
            var samples = lines.Skip(1).Select(l => l.Split(" ").Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).ToArray();
            Assert.True(samples.Length > 20);
            Assert.All(samples.Select((s, i) => s[0] - 0.01 * i), d => Assert.Equal(0, d, 6));
            Assert.All(samples, s => Assert.Equal(System.Math.PI / 6, s[1], 5)); // the hinge's 30°
            Assert.Equal(samples[^1][0], MessagePackSerializer.Deserialize<double>(recorder.values["duration"]), 6);
        }
    }
}
