/*
 * Exercises the skeleton collision monitor and exporter in three scenes. A helper builds a
 * skeleton of cube bones, each with a mesh collider and rigid body, plus a monitor that points at
 * it. The first test drives the monitor's inspector button and checks that bodies, their collider
 * lists and the generated contact monitors line up by index. The second builds the whole scene
 * with host commands against a running physics server and reads the CSV the exporter writes. The
 * third records five frames by hand, wipes the pose and the contacts, then replays the file and
 * checks that both come back.
 */
using System.IO;
using System.Linq;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core;
using RalmeTor.Ergo;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorErgoTests
{
    // The collision monitor lists the skeleton's bones by name in a fixed order; the exporter records bone poses and contacts and replays them.
    public class SkeletonCollisionTests : World
    {
        /// <summary>
        /// Builds one cube per name and parents it under a fresh "skeleton" object with its local
        /// coordinates kept, so every bone sits at the skeleton's origin unless moved. The monitor
        /// is given only its skeleton.
        /// </summary>
        static XdeSkeletonCollisionMonitor Monitor(params string[] bones)
        {
            var skeleton = new GameObject("skeleton");
            foreach (string bone in bones)
            {
                var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
                body.name = bone;
                body.AddComponent<XdeMeshCollider>();
                // The rigid body's transform is the cube's own, so this parents the whole bone.
                body.AddComponent<XdeRigidBody>().transform.SetParent(skeleton.transform, false);
            }
            var monitor = new GameObject("monitor").AddComponent<XdeSkeletonCollisionMonitor>();
            monitor.skeleton = skeleton.transform;
            return monitor;
        }

        [Fact]
        public void CreateContactMonitorsListsTheBonesInTheirFixedOrderAndSkipsMissingOnes()
        {
            // The names are given out of order and "unknown" is no bone the monitor knows, so the
            // expected list checks both the sorting and the skipping.
            var monitor = Monitor("head", "left_toes", "waist", "unknown");
            // The press is registered before the inspector is drawn. The assertions rely on the
            // draw having run the button's action.
            EditorHost.PressButton("Create Contact Monitors");
            EditorHost.DrawInspector(monitor);
            Assert.Equal(new[] { "waist", "head", "left_toes" }, monitor.bodies.Select(b => b.name));
            // Each body's collider entry and contact monitor must sit at the same index as the
            // body itself, so index i means the same bone in all three lists.
            Assert.Equal(monitor.bodies, monitor.BodyColliders.Select(c => c.body));
            Assert.Equal(monitor.bodies, monitor.GetComponents<XdeContactsMonitor>().Select(m => m.bodyA));
        }

        /// <summary>
        /// Host commands for one scaled cube. They create it, rename it from the default "Cube",
        /// and select it so the two component menus act on it. They then set its local position
        /// from a comma string and its scale to 0.3. A Unity cube is one unit wide, so each side
        /// ends 0.15 from the centre.
        /// </summary>
        static string[] Cube(string name, string position) => new[] { "menu", "GameObject/3D Object/Cube", "set", "Cube/GameObject.m_Name", name, "select", name,
            "menu", "Component/XDE/Bodies/Xde Rigid Body", "menu", "Component/XDE/Bodies/Xde Mesh Collider",
            "set", name + "/Transform.m_LocalPosition", position, "set", name + "/Transform.m_LocalScale", "0.3,0.3,0.3" };

        // A host-made scene: the monitor's inspector generates the bones' contact monitors, the exporter's inspector records
        // in play mode the contacts the server reports (the head's bounds overlap the wall's).
        [Fact]
        public void TheExporterInspectorRecordsTheBonesContactsThatTheServerReports()
        {
            // The server listens on 6173, and the first host command points the client settings at
            // the same port, so the two must change together.
            using var server = PhysicsServer.Server.Start(6173, "xsm");
            string csv = Path.Combine(Project, "records", "collisions.csv");
            // With 0.3 cubes, the head at z 0 spans -0.15 to 0.15 and the wall at z 0.25 spans 0.1
            // to 0.4, so they overlap between 0.1 and 0.15 at the same height. The waist at y 1
            // spans 0.85 to 1.15 and never reaches the wall's 1.55 to 1.85.
            Host(new[] { "set", "Assets/Resources/XsmClientSettings.asset/ClientSettings.desc.connection.serverPort", "6173",
                    "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Scene", "select", "Scene", "menu", "Component/XDE/Xde Scene",
                    "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                    "menu", "Component/XDE/Collision/Xde Collision Groups Monitor",
                    "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                    "set", "SceneContext/SceneContext._monoInstallers.Array.size", "1", "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext",
                    "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "skeleton" }
                .Concat(Cube("head", "0,1.7,0")).Concat(Cube("waist", "0,1,0")).Concat(Cube("wall", "0,1.7,0.25")).Concat(new[] {
                    "parent", "head", "skeleton", "parent", "waist", "skeleton",
                    "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "monitor", "select", "monitor",
                    "menu", "Component/Scripts/RalmeTor.Ergo/XdeSkeletonCollisionMonitor", "set", "monitor/XdeSkeletonCollisionMonitor.skeleton", "skeleton",
                    "set", "monitor/XdeSkeletonCollisionMonitor.groupMonitor", "Scene/XdeCollisionGroupsMonitor",
                    "click", "Create Contact Monitors", "inspect", "monitor", "XdeSkeletonCollisionMonitor",
                    "menu", "Component/Scripts/RalmeTor.Ergo/XdeSkeletonCollisionExporter",
                    "file", csv, "click", "Select File", "inspect", "monitor", "XdeSkeletonCollisionExporter",
                    "play", "5", "wait", "3", "click", "Begin Export", "inspect", "monitor", "XdeSkeletonCollisionExporter",
                    "play", "10", "click", "End Export", "inspect", "monitor", "XdeSkeletonCollisionExporter" }).ToArray());
            // The first line holds the column titles. Columns are found by title below, so the
            // test does not depend on column order.
            var titles = File.ReadAllLines(csv)[0].Split(';');
            // The last line is the last sample written before End Export.
            var row = File.ReadAllLines(csv).Last().Split(';');
            // Bone indices follow the monitor's fixed order, which puts the waist before the head,
            // as the first test shows.
            Assert.Equal("0", row[System.Array.IndexOf(titles, "Bone 0 Num Collisions")]); // the waist
            // A bone's colliders are written as names, each followed by a slash.
            Assert.Equal("wall/", row[System.Array.IndexOf(titles, "Bone 1 Colliders")]); // the head
        }

        [Fact]
        public void RecordedBonePosesAndContactsAreReplayed()
        {
            // Only two bones, given in the fixed order, so BodyColliders[0] is the waist's entry
            // and BodyColliders[1] the head's.
            var monitor = Monitor("waist", "head");
            var exporter = monitor.gameObject.AddComponent<XdeSkeletonCollisionExporter>();
            exporter.monitor = monitor;
            exporter.recordFile = Path.Combine(Project, "records", "collisions.csv");
            exporter.recordTimeStep = 0.01f;
            var head = monitor.skeleton.Find("head");
            // The head is moved away from the origin so that the replayed pose can be told apart
            // from the reset below.
            head.position = new Vector3(0, 1.7f, 0.2f);
            // The wall has no collider. It only serves as the body named in the head's collider
            // list.
            var wall = new GameObject("wall").AddComponent<XdeRigidBody>();

            PlayLoop.EnterPlayMode();
            // The head's contact list is filled by hand rather than by a server, once play mode
            // has started.
            monitor.BodyColliders[1].colliders.Add(wall);
            exporter.StartRecording();
            for (int i = 0; i < 5; i++)
                PlayLoop.Frame();
            exporter.StopRecording();
            Assert.Contains("wall/", File.ReadAllLines(exporter.recordFile).Last());

            // The pose and the contacts are both reset, so only the replay can restore them.
            head.position = Vector3.zero;
            monitor.BodyColliders[1].colliders.Clear();
            bool ended = false;
            // The handler is subscribed before StartReplaying so that an end reached in the first
            // frame is still seen.
            exporter.ReplayEnded += () => ended = true;
            exporter.StartReplaying();
            // The loop is capped at 100 frames, so a replay that never ends fails the assertion
            // instead of hanging.
            for (int i = 0; i < 100 && !ended; i++)
                PlayLoop.Frame();
            Assert.True(ended);
            Assert.Equal(new Vector3(0, 1.7f, 0.2f), head.position);
            // The replay restores one collider entry for the recorded name, but as a null body,
            // not the wall object.
            Assert.Equal(new XdeBody[] { null }, monitor.BodyColliders[1].colliders);
            Assert.Empty(monitor.BodyColliders[0].colliders);
        }
    }
}
