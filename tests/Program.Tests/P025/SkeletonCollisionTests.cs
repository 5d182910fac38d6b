using System.IO;
using System.Linq;
using Program.Tests.P027;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core;
using RalmeTor.Ergo;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P025
{
    // L2: the collision monitor lists the skeleton's bones by name in a fixed order; the exporter records bone poses and contacts and replays them.
    public class SkeletonCollisionTests : World
    {
        static XdeSkeletonCollisionMonitor Monitor(params string[] bones)
        {
            var skeleton = new GameObject("skeleton");
            foreach (string bone in bones)
            {
                var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
                body.name = bone;
                body.AddComponent<XdeMeshCollider>();
                body.AddComponent<XdeRigidBody>().transform.SetParent(skeleton.transform, false);
            }
            var monitor = new GameObject("monitor").AddComponent<XdeSkeletonCollisionMonitor>();
            monitor.skeleton = skeleton.transform;
            return monitor;
        }

        [Fact]
        public void CreateContactMonitorsListsTheBonesInTheirFixedOrderAndSkipsMissingOnes()
        {
            var monitor = Monitor("head", "left_toes", "waist", "unknown");
            EditorHost.PressButton("Create Contact Monitors");
            EditorHost.DrawInspector(monitor);
            Assert.Equal(new[] { "waist", "head", "left_toes" }, monitor.bodies.Select(b => b.name));
            Assert.Equal(monitor.bodies, monitor.BodyColliders.Select(c => c.body));
            Assert.Equal(monitor.bodies, monitor.GetComponents<XdeContactsMonitor>().Select(m => m.bodyA));
        }

        [Fact]
        public void AContactOfABoneReportedByTheServerShowsInTheBonesColliders()
        {
            using var server = PhysicsServer.Server.Start(6173, "xsm");
            var scene = SimulationTests.NewScene(6173);
            scene.gameObject.AddComponent<XdeCollisionGroupsMonitor>();
            var monitor = Monitor("waist", "head");
            monitor.skeleton.Find("head").position = new Vector3(0, 1.7f, 0);
            var wall = SimulationRuleTests.Body("wall", new Vector3(0, 1.7f, 0.5f)); // overlapping the head
            foreach (var body in monitor.skeleton.GetComponentsInChildren<XdeRigidBody>().Append(wall)) // as the Component menu's Reset sets them
                body.GetComponent<XdeMeshCollider>().Reset();
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => monitor.BodyColliders[1].colliders.Count > 0);
            Assert.Equal(new XdeBody[] { wall }, monitor.BodyColliders[1].colliders);
            Assert.Empty(monitor.BodyColliders[0].colliders);
        }

        [Fact]
        public void RecordedBonePosesAndContactsAreReplayed()
        {
            var monitor = Monitor("waist", "head");
            var exporter = monitor.gameObject.AddComponent<XdeSkeletonCollisionExporter>();
            exporter.monitor = monitor;
            exporter.recordFile = Path.Combine(Project, "records", "collisions.csv");
            exporter.recordTimeStep = 0.01f;
            var head = monitor.skeleton.Find("head");
            head.position = new Vector3(0, 1.7f, 0.2f);
            var wall = new GameObject("wall").AddComponent<XdeRigidBody>();

            PlayLoop.EnterPlayMode();
            monitor.BodyColliders[1].colliders.Add(wall);
            exporter.StartRecording();
            for (int i = 0; i < 5; i++)
                PlayLoop.Frame();
            exporter.StopRecording();
            Assert.Contains("wall/", File.ReadAllLines(exporter.recordFile).Last());

            head.position = Vector3.zero;
            monitor.BodyColliders[1].colliders.Clear();
            bool ended = false;
            exporter.ReplayEnded += () => ended = true;
            exporter.StartReplaying();
            for (int i = 0; i < 100 && !ended; i++)
                PlayLoop.Frame();
            Assert.True(ended);
            Assert.Equal(new Vector3(0, 1.7f, 0.2f), head.position);
            Assert.Equal(new XdeBody[] { null }, monitor.BodyColliders[1].colliders);
            Assert.Empty(monitor.BodyColliders[0].colliders);
        }
    }
}
