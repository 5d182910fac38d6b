using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Interact;
using Interact.Simulation;
using Interact.XdeExtension;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using XdeNetwork;
using Xunit;
using Program.Tests.RalmeTorTests;

namespace Program.Tests.InteractTests
{
    // Keyboard teleoperation, bend-radius colouring of a cable, the swept-volume recorder API.
    public class SimulationHelpersTests : World
    {
        [Fact]
        public void ArrowKeysDriveTheBodyVelocityAndDeleteSwitchesToRotation()
        {
            Host("menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Body", "select", "Body",
                "menu", "Component/Scripts/Interact.XdeExtension/XdeCustomKeyboard", "set", "Body/XdeCustomKeyboard.m_linearSpeed", "2");
            var keyboard = UnityEngine.Object.FindAnyObjectByType<XdeCustomKeyboard>(); // its Reset takes the velocity provider
            PlayLoop.EnterPlayMode();

            InputState.SetKey(KeyCode.RightArrow, true);
            InputState.SetKey(KeyCode.PageUp, true);
            PlayLoop.Frame();
            Assert.Equal(new Vector3(2, 0, 2), keyboard.m_velocityProvider.velocity.linearVelocity);
            Assert.Equal(Vector3.zero, keyboard.m_velocityProvider.velocity.angularVelocity);

            InputState.SetKey(KeyCode.Delete, true);
            PlayLoop.Frame();
            PlayLoop.Frame();
            Assert.Equal(new Vector3(Mathf.PI, 0, Mathf.PI), keyboard.m_velocityProvider.velocity.angularVelocity);
            Assert.Equal(Vector3.zero, keyboard.m_velocityProvider.velocity.linearVelocity);
        }

        // The keyboard's velocity reaches the server through its velocity provider, and the velocity-based
        // manipulator given it carries the body (the server stand-in moves it by that velocity each step).
        [Fact]
        public void AnArrowKeyMovesTheBodyThroughTheVelocityManipulator()
        {
            using var server = PhysicsServer.Server.Start(6161, "xsm");
            var scene = SimulationTests.NewScene(6161);
            Host("menu", "GameObject/3D Object/Cube", "set", "Cube/GameObject.m_Name", "Body", "select", "Body", "menu", "Component/XDE/Bodies/Xde Rigid Body",
                "menu", "Component/XDE/Bodies/Xde Mesh Collider", "menu", "Component/XDE/Joints/Xde Free Joint",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Keyboard", "select", "Keyboard",
                "menu", "Component/XDE/Manipulation/Xde Velocity Based Manipulator", "menu", "Component/Scripts/Interact.XdeExtension/XdeCustomKeyboard",
                "set", "Keyboard/XdeVelocityBasedManipulator.device", "Keyboard/XdeVelocityProvider", "set", "Keyboard/XdeVelocityBasedManipulator.targetRigidBody", "Body");
            var body = GameObject.Find("Body").transform;
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            InputState.SetKey(KeyCode.UpArrow, true);
            SimulationTests.PlayUntil(() => body.position.y > 0.1f);
            Assert.True(body.position.y > 0.1f);
            Assert.Equal(0f, body.position.x, 3);
        }

        [Fact]
        public void TheKeyboardOfAnotherClientIsIgnored()
        {
            var scene = SimulationTests.NewScene(5999);
            scene.autoConnect = false;
            var desc = ClientSettings.getClientSettings().desc;
            var id = desc.id;
            desc.id = "player_1";
            Host("menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Body", "select", "Body",
                "menu", "Component/Scripts/Interact.XdeExtension/XdeCustomKeyboard", "set", "Body/XdeCustomKeyboard.m_clientId", "player_2");
            var keyboard = UnityEngine.Object.FindAnyObjectByType<XdeCustomKeyboard>();
            PlayLoop.EnterPlayMode();
            InputState.SetKey(KeyCode.UpArrow, true);
            PlayLoop.Frame();
            Assert.Equal(Vector3.zero, keyboard.m_velocityProvider.velocity.linearVelocity);

            keyboard.m_clientId = "player_1";
            PlayLoop.Frame();
            desc.id = id;
            Assert.Equal(Vector3.up, keyboard.m_velocityProvider.velocity.linearVelocity);
        }

        static List<XdeBeamMeshRenderer.BeamPoint> Arc(float radius, int count, float step) =>
            Enumerable.Range(0, count).Select(i => new XdeBeamMeshRenderer.BeamPoint
            {
                pos = radius * new Vector3(Mathf.Cos(i * step), Mathf.Sin(i * step), 0)
            }).ToList();

        [Fact]
        public void ACableBentUnderItsMinimumRadiusTurnsRedOnceAndGreenWhenStraightened()
        {
            var cable = new GameObject("Cable").AddComponent<XdeBeamMeshRenderer>();
            cable.m_minimumBendRadius = 0.2f;
            int lower = 0, greater = 0;
            cable.onLowerThanMinimumBendRadius += _ => lower++;
            cable.onGreaterThanMinimumBendRadius += _ => greater++;
            var bent = Arc(0.1f, 12, Mathf.PI / 24);
            var colors = new Color32[12 * XdeBeamMeshRenderer.NB_EDGES];

            Assert.Equal(0.1f, BendingRadius.CalculateOsculatingCircleRadius(bent, 5, out _), 3);
            cable.ComputeCurvatureAndColors(bent, ref colors);
            cable.ComputeCurvatureAndColors(bent, ref colors);
            Assert.Equal((1, 0), (lower, greater));
            Assert.All(colors, c => Assert.Equal(cable.m_lowerThanMinimumBendRadiusColor, c));

            var wide = Arc(1f, 12, Mathf.PI / 24);
            cable.ComputeCurvatureAndColors(wide, ref colors);
            Assert.Equal((1, 1), (lower, greater));
            Assert.All(colors, c => Assert.Equal(cable.m_greaterThanMinimumBendRadiusColor, c));
        }

        [Fact]
        public void ACableGeneratedFromASplineHasNodesAlongItAndAttachedEnds()
        {
            var hose = new GameObject("Hose");
            var container = hose.AddComponent<UnityEngine.Splines.SplineContainer>();
            container.Spline.Add(new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 0)));
            container.Spline.Add(new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(2, 0, 0)));
            var generator = hose.AddComponent<CableGenerator>();
            generator.NodesPerMeter = 5;
            generator.InitCableGenerator(CableGenerationMode.FROM_SPLINE, new Cable(), ScriptableObject.CreateInstance<BeamMaterial>(), new Material(Shader.Find("Standard")), false);

            Assert.Equal(0, generator.GenerateCableFromSpline(hose, false));

            var beam = generator.Cable.CircularBeam;
            Assert.Equal(10, beam.referencePositions.Length);
            Assert.Equal(2f, Vector3.Distance(beam.referencePositions[0], beam.referencePositions[9]), 3);
            Assert.Equal(new[] { 0, 9 }, beam.attachPoints.Select(a => a.nodeId));
            Assert.Equal(new[] { "CableStartAttach", "CableEndAttach" }, beam.attachPoints.Select(a => a.name));
            Assert.NotNull(beam.GetComponent<XdeBeamMeshRenderer>());
        }

        [Fact]
        public void TheSweptVolumeRecorderRecordsTheTargetOnTheServer()
        {
            using var server = PhysicsServer.Server.Start(5906, "xsm");
            var scene = SimulationTests.NewScene(5906);
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var rigidBody = body.AddComponent<XdeRigidBody>();
            body.AddComponent<XdeMeshCollider>().mesh = body.GetComponent<MeshFilter>().sharedMesh;
            var recorder = SweptVolumeRecorderAPI.LoadSVRWindowPrefab().GetComponent<XdeSweptVolume>();
            recorder.target = rigidBody;
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            Assert.True(SweptVolumeRecorderAPI.Init(recorder));
            var start = SweptVolumeRecorderAPI.StartRecording();
            SimulationTests.PlayUntil(() => start.IsCompleted);
            Assert.True(SweptVolumeRecorderAPI.IsRecording);
            Assert.True(SweptVolumeRecorderAPI.HasRecord);
            long recorded = server.Scene.Frame;
            SimulationTests.PlayUntil(() => server.Scene.Frame > recorded + 2);

            var stop = SweptVolumeRecorderAPI.StopRecording();
            SimulationTests.PlayUntil(() => stop.IsCompleted);
            Assert.False(SweptVolumeRecorderAPI.IsRecording);
            Assert.True(SweptVolumeRecorderAPI.HasRecord);

            // the volume is the target's mesh at each pose recorded
            var compute = SweptVolumeRecorderAPI.ComputeSweptVolume();
            SimulationTests.PlayUntil(() => compute.IsCompleted);
            Assert.True(SweptVolumeRecorderAPI.HasVolumeComputed);
            Assert.NotEmpty(recorder.sweptVolumeMeshFilter.sharedMesh.triangles);
        }

        [Fact]
        public void TheSweptVolumeRecorderRefusesOutsidePlayModeAndASecondInit()
        {
            var recorder = SweptVolumeRecorderAPI.LoadSVRWindowPrefab().GetComponent<XdeSweptVolume>();
            var log = Output(() => SweptVolumeRecorderAPI.StartRecording().Wait());
            Assert.Contains("You can only use SweptVolumeRecorderAPI in Play mode.", log);

            PlayLoop.EnterPlayMode();
            log = Output(() =>
            {
                SweptVolumeRecorderAPI.StartRecording().Wait();
                Assert.False(SweptVolumeRecorderAPI.Init(null));
                Assert.True(SweptVolumeRecorderAPI.Init(recorder));
                Assert.False(SweptVolumeRecorderAPI.Init(recorder));
                Assert.True(SweptVolumeRecorderAPI.Init(recorder, true));
            });
            Assert.Contains("The SweptVolumeAPI is not initialized. Use Init() method first.", log);
            Assert.Contains("SweptVolumeAPI initialization failed: given XdeSweptVolume is null.", log);
            Assert.Contains("SweptVolumeAPI is already initialized.", log);
        }

        // A body with a collision sound loops its clip from its first contact to the end of its last one; the
        // server reports the contacts of the bodies' overlapping colliders as the tool is moved.
        [Fact]
        public void TheCollisionSoundLoopsFromTheFirstContactToTheEndOfTheLast()
        {
            using var server = PhysicsServer.Server.Start(6160, "xsm");
            var scene = SimulationTests.NewScene(6160);
            scene.gameObject.AddComponent<RalmeTor.Core.Collision.Monitoring.XdeCollisionGroupsMonitor>();
            File.WriteAllBytes(Path.Combine(Project, "Assets", "Contact.wav"), new byte[44]);
            Host(SimulationRuleTests.MenuBody("a", 0.4f * Vector3.right).Concat(SimulationRuleTests.MenuBody("b", 0.4f * Vector3.left)) // a and b overlap
                .Concat(SimulationRuleTests.MenuBody("Tool", 5 * Vector3.up)).Concat(new[] { "menu", "Component/XDE/Joints/Xde Free Joint",
                    "menu", "Component/Scripts/Interact.XdeExtension/XDECollisionSound", "set", "Tool/XDECollisionSound.m_collisionSound", "Assets/Contact.wav" }).ToArray());
            var tool = GameObject.Find("Tool");
            var free = tool.GetComponent<XdeFreeJoint>();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var audio = tool.GetComponent<AudioSource>();
            void MoveTool(Vector3 to)
            {
                _ = free.SetPositionAsync(new xde.unity.math.Displacement(to, Quaternion.identity));
                SimulationTests.PlayUntil(() => Vector3.Distance(tool.transform.position, to) < 1e-3f);
                for (int i = 0; i < 5; i++)
                    PlayLoop.Frame();
            }

            MoveTool(5 * Vector3.up + Vector3.right);
            Assert.False(audio.isPlaying);
            MoveTool(Vector3.zero); // onto a and b
            Assert.True(audio.isPlaying && audio.loop);
            MoveTool(1.2f * Vector3.right); // off b, still on a
            Assert.True(audio.isPlaying);
            MoveTool(5 * Vector3.up);
            Assert.False(audio.isPlaying);
        }
    }
}
