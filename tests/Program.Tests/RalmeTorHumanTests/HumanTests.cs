/*
 * Tests for the human manager and the human tracker. A helper builds a manager with one user that
 * points at a prefab carrying morphological parameters. The tests then press the manager's
 * inspector buttons, or call its methods directly, to create, configure, replace and remove that
 * user's instance. The tracker tests start a physics server and open a scene on the same port.
 * They check that bones mapped from a skeleton device reach the poses the server holds, or the
 * device's tracker transform, offset by the tracker's base frame. An inspector press takes effect
 * only when the inspector is drawn afterwards, so every press is followed by a draw.
 */
using System.Linq;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Human;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorHumanTests
{
    // The human manager's inspector creates a user from its prefab and configures its morphology from the user's height and mass;
    // a full-body manikin follows the skeleton device (the server's stand-in) its human tracker attaches it to.
    public class HumanTests : World
    {
        /// <summary>
        /// Builds a prefab whose child carries morphological parameters, and a manager with one
        /// user added through its inspector. The prefab's parameters are handed back so a test can
        /// check that configuring leaves the prefab untouched. The user's prefab, height and mass
        /// are set only after the draw, because users[0] exists only once the 'Add User' press has
        /// been processed.
        /// </summary>
        static XdeHumanManager Manager(double height, double mass, out XdeMorphologicalParameters prefabParameters)
        {
            var prefab = new GameObject("manikin");
            prefabParameters = new GameObject("body").AddComponent<XdeMorphologicalParameters>();
            // Passing false keeps the local transform, so the parameters sit on a child at the
            // prefab's origin, where GetComponentInChildren on an instance finds them later.
            prefabParameters.transform.SetParent(prefab.transform, false);
            var manager = new GameObject("humans").AddComponent<XdeHumanManager>();
            // The press is handled by the following DrawInspector, which adds users[0].
            EditorHost.PressButton("Add User");
            EditorHost.DrawInspector(manager);
            manager.users[0].prefab = prefab;
            manager.users[0].height = height;
            manager.users[0].mass = mass;
            return manager;
        }

        [Fact]
        public void CreateAndConfigureUserGiveTheInstanceTheUsersStatureAndMass()
        {
            // Height 1.85 and mass 92 differ from the prefab's stature of 1.7, so the asserts can
            // tell the configured instance apart from the prefab.
            var manager = Manager(1.85, 92, out var prefabParameters);
            EditorHost.PressButton("Create User");
            EditorHost.DrawInspector(manager);
            var instance = manager.users[0].instance;
            Assert.NotNull(instance);
            // The instance is named after the prefab with the user's index appended (here 0) and
            // is parented under the manager.
            Assert.Equal("manikin_0", instance.name);
            Assert.Same(manager.transform, instance.transform.parent);

            EditorHost.PressButton("Configure User");
            EditorHost.DrawInspector(manager);
            // The parameters are read on the instance, not on the prefab; the last assert shows
            // that configuring wrote to the copy and left the prefab at 1.7.
            var parameters = instance.GetComponentInChildren<XdeMorphologicalParameters>();
            Assert.Equal(1.85, parameters.stature);
            Assert.Equal(92, parameters.mass);
            Assert.Equal(1.7, prefabParameters.stature);
        }

        [Fact]
        public void TheManikinsBonesFollowTheTrackedBonesOfItsDevice()
        {
            // Server and scene share port 6042 so that the scene uploads to this server; the using
            // statement disposes the server when the test ends.
            using var server = PhysicsServer.Server.Start(6042, "xsm");
            var scene = SimulationTests.NewScene(6042);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            // Appending keeps the installers the new scene already has and adds HumanInstaller to
            // them, before play mode starts.
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<HumanInstaller>()).ToArray();
            var manikin = new GameObject("manikin");
            var body = manikin.AddComponent<XdeFullBody>();
            body.parameters = manikin.AddComponent<XdeMorphologicalParameters>();
            // Head and Waist start at heights 1.7 and 1 and are parented to the manikin keeping
            // their world positions, so their later positions come from the tracked poses.
            var head = SimulationRuleTests.Body("Head", new Vector3(0, 1.7f, 0));
            var waist = SimulationRuleTests.Body("Waist", new Vector3(0, 1, 0));
            head.transform.SetParent(manikin.transform, true);
            waist.transform.SetParent(manikin.transform, true);
            var device = new GameObject("trackers").AddComponent<XdeTransformSkeletonDevice>();
            var tracker = manikin.AddComponent<XdeHumanTracker>();
            tracker.device = device;
            tracker.targetSkeleton = body;
            tracker.UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType.Unknown); // 0: Head, 5: Waist...
            // The base frame is shifted 2 m along x, so a pose held at x = 0.1 should land at
            // world x = 2.1.
            var baseFrame = new GameObject("room").transform;
            baseFrame.position = new Vector3(2, 0, 0);
            tracker.baseFrame = baseFrame;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            // The device's server-side id is looked up by its uploaded type, which is possible
            // only after the scene is active.
            long trackers = server.Scene.Components.Single(c => c.type == "core/TransformSkeletonDevice").id;
            // Holds tracker 0 (the head) at (0.1, 1.6, 0.2) with an identity rotation; the last
            // argument is the tracker index that the bone mapping uses.
            server.Scene.HoldDevice(trackers, new double[] { 0.1, 1.6, 0.2 }, new double[] { 0, 0, 0, 1 }, 0);
            server.Scene.HoldDevice(trackers, new double[] { 0.1, 0.9, 0.1 }, new double[] { 0, 0, 0, 1 }, 5);
            // the tracked poses are in the tracker's base frame
            var headThere = new Vector3(2.1f, 1.6f, 0.2f);
            var waistThere = new Vector3(2.1f, 0.9f, 0.1f);
            // Plays until both bones are within 1 mm of their targets. The asserts repeat the
            // condition so the test fails if PlayUntil returns without it holding.
            SimulationTests.PlayUntil(() => Vector3.Distance(head.transform.position, headThere) < 1e-3f && Vector3.Distance(waist.transform.position, waistThere) < 1e-3f);
            Assert.True(Vector3.Distance(head.transform.position, headThere) < 1e-3f);
            Assert.True(Vector3.Distance(waist.transform.position, waistThere) < 1e-3f);
        }

        // A transform skeleton device sends its trackers' poses, which the bones its human tracker maps follow (the
        // tracker's "Head" is the skeleton's entity "head").
        [Fact]
        public void TheManikinsBoneFollowsTheTrackerTransformOfItsDevice()
        {
            using var server = PhysicsServer.Server.Start(6425, "xsm");
            var scene = SimulationTests.NewScene(6425);
            // The installers array grows to 2 so that HumanInstaller sits at index 1 beside the
            // existing installer. The 'tracker' object is its own device's only tracker, so its
            // local position (0.5, 1.6, 0.2) is the pose the mapped Head bone should follow.
            Host("select", "Installer", "menu", "Component/XDE/Human/Xde Human Installer", "set", "Installer/SceneContext._monoInstallers.Array.size", "2",
                "set", "Installer/SceneContext._monoInstallers.Array.data[1]", "Installer/HumanInstaller",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "manikin", "select", "manikin", "menu", "Component/XDE/Human/Xde FullBody",
                "menu", "Component/XDE/Human/Xde Morphological Parameters", "set", "manikin/XdeFullBody.parameters", "manikin/XdeMorphologicalParameters",
                "menu", "GameObject/3D Object/Cube", "set", "Cube/GameObject.m_Name", "head", "select", "head", "menu", "Component/XDE/Bodies/Xde Rigid Body",
                "menu", "Component/XDE/Bodies/Xde Mesh Collider", "parent", "head", "manikin",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "tracker", "select", "tracker", "menu", "Component/XDE/Devices/Xde Transform Skeleton Device",
                "set", "tracker/XdeTransformSkeletonDevice.trackers.Array.size", "1", "set", "tracker/XdeTransformSkeletonDevice.trackers.Array.data[0]", "tracker",
                "select", "manikin", "menu", "Component/XDE/Human/Xde Human Tracker", "set", "manikin/XdeHumanTracker.device", "tracker/XdeTransformSkeletonDevice",
                "set", "manikin/XdeHumanTracker.targetSkeleton", "manikin/XdeFullBody", "set", "manikin/XdeHumanTracker.boneMapping.Array.size", "1",
                "set", "manikin/XdeHumanTracker.boneMapping.Array.data[0].name", "Head", "set", "manikin/XdeHumanTracker.boneMapping.Array.data[0].enable", "true",
                "set", "tracker/Transform.m_LocalPosition", "0.5,1.6,0.2");
            var head = GameObject.Find("head").transform;
            // No base frame is set and the tracker has no parent, so its local position is its
            // world position and is the head's target, unlike the 2 m shift in the previous test.
            var there = new Vector3(0.5f, 1.6f, 0.2f);
            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => Vector3.Distance(head.position, there) < 1e-3f);
            Assert.True(Vector3.Distance(head.position, there) < 1e-3f);
        }

        [Fact]
        public void AZeroHeightOrMassKeepsThePrefabsMorphology()
        {
            // Height and mass of zero leave the prefab's defaults in place, stature 1.7 and mass
            // 50. Calling CreateUser and ConfigureUser directly skips the inspector, so no draw is
            // needed.
            var manager = Manager(0, 0, out _);
            manager.CreateUser(0);
            manager.ConfigureUser(0);
            var parameters = manager.users[0].instance.GetComponentInChildren<XdeMorphologicalParameters>();
            Assert.Equal(1.7, parameters.stature);
            Assert.Equal(50, parameters.mass);
        }

        [Fact]
        public void CreatingAgainReplacesTheInstanceAndRemoveUserDeletesIt()
        {
            var manager = Manager(1.8, 80, out _);
            manager.CreateUser(0);
            var first = manager.users[0].instance;
            // Creating user 0 again destroys the first instance. Unity's overloaded == makes a
            // destroyed object compare equal to null, which Assert.Null would not detect.
            manager.CreateUser(0);
            Assert.True(first == null);
            // Only one parameters component remains under the manager, so the old instance is gone
            // from the hierarchy and not merely unreferenced.
            Assert.Single(manager.GetComponentsInChildren<XdeMorphologicalParameters>());
            // RemoveUser takes no index; with one user it empties the list and destroys that
            // user's instance.
            manager.RemoveUser();
            Assert.Empty(manager.users);
            Assert.Empty(manager.GetComponentsInChildren<XdeMorphologicalParameters>());
        }
    }
}
