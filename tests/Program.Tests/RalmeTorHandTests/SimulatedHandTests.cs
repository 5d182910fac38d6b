/*
 * Covers simulated hands against a running physics server. Two helpers add HandInstaller to a new
 * scene and build an XdeParametricHand with fixed palm and finger sizes. One test checks what the
 * server receives on upload. Another drives an XdeArtHandDevice pose through the server, grasps a
 * box and carries it. The last lets XdeHandRecoverer take a palm out of its collision group and
 * back in as the tracked palm moves away and returns.
 */
using System.Linq;
using MessagePack;
using Program.Tests.RalmeTorTests;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Hand;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorHandTests
{
    // A parametric hand and its hand parameters are uploaded in play mode; the hand follows its ART device (the server's
    // stand-in) once smart-attached and carries the body it grasps; the recoverer suspends the palm's collisions while the tracked hand is far.
    public class SimulatedHandTests : World
    {
        /// <summary>
        /// Keeps the scene context's installers and adds HandInstaller last. Every test here calls
        /// it before entering play mode.
        /// </summary>
        internal static void AddHandInstaller(XdeScene scene)
        {
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<HandInstaller>()).ToArray();
        }

        /// <summary>
        /// Builds a palm of radius 0.042 and mass 0.3, and five fingers of four identical bones
        /// (radius 0.008, length 0.03, mass 0.01). The fingers are written by index into the
        /// existing fingers array, and isLeft picks the side.
        /// </summary>
        internal static XdeParametricHand ParametricHand(string name, bool left)
        {
            var go = new GameObject(name);
            var parameters = go.AddComponent<XdeHandParameters>();
            parameters.isLeft = left;
            parameters.internalParams = new XdeHandParameters.UnityHandParameters { palmRadius = 0.042, palmMass = 0.3 };
            for (int f = 0; f < 5; f++)
                parameters.internalParams.fingers[f] = new XdeHandParameters.UnityFingerParameters
                {
                    fingerBones = Enumerable.Range(0, 4).Select(b => new XdeHandParameters.UnityFingerBoneParameters { radius = 0.008, length = 0.03, mass = 0.01 }).ToArray()
                };
            var hand = go.AddComponent<XdeParametricHand>();
            hand.parameters = parameters;
            return hand;
        }

        [Fact]
        public void AParametricHandIsUploadedWithItsHandParameters()
        {
            using var server = PhysicsServer.Server.Start(5966, "xsm");
            var scene = SimulationTests.NewScene(5966);
            AddHandInstaller(scene);
            ParametricHand("left hand", true);

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            // Single requires exactly one component of each type, so a missing or duplicated
            // upload fails here.
            var uploadedHand = server.Scene.Components.Single(c => c.type == "hand/ParametricHand");
            var uploadedParameters = server.Scene.Components.Single(c => c.type == "hand/HandParameters");
            // The hand refers to its parameters by the server id of the parameters component,
            // encoded with MessagePack as a long.
            Assert.Equal(uploadedParameters.id, MessagePackSerializer.Deserialize<long>(uploadedHand.references["hand_parameters"]));
            Assert.True(MessagePackSerializer.Deserialize<bool>(uploadedParameters.values["is_left"]));
            // The nested parameters are checked through their JSON form. 0.042 is the palm radius
            // set in ParametricHand.
            Assert.Contains("0.042", MessagePackSerializer.ConvertToJson(uploadedParameters.values["internal_params"]));
        }

        [Fact]
        public void TheSmartAttachedHandFollowsItsArtDeviceAndCarriesTheBodyItGrasps()
        {
            using var server = PhysicsServer.Server.Start(6041, "xsm");
            var scene = SimulationTests.NewScene(6041);
            AddHandInstaller(scene);
            var hand = ParametricHand("hand", false);
            // Named "Right Palm" to go with the right hand built above, and placed at the hand's
            // origin so any move shows up.
            var palm = SimulationRuleTests.Body("Right Palm", Vector3.zero);
            palm.transform.SetParent(hand.transform, false);
            var device = new GameObject("art").AddComponent<XdeArtHandDevice>();
            var tracker = hand.gameObject.AddComponent<XdeHandTracker>();
            tracker.device = device;
            tracker.targetSkeleton = hand;
            tracker.autoAttach = false;
            tracker.UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType.ART);
            hand.gameObject.AddComponent<HandSmartAttach>().handTracker = tracker;
            // The box lies 0.1 in z beyond the pose the device is held at below (0.4 against 0.3),
            // which fixes the offset the carry check uses.
            var box = SimulationRuleTests.Body("box", new Vector3(0.2f, 1, 0.4f));
            var grasp = hand.gameObject.AddComponent<XdeGraspManipulator>();
            grasp.mainGraspBody = palm;
            grasp.graspBodies.Add(palm);
            grasp.targetBodies.Add(box);
            grasp.defaultTargetBody = box;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            long art = server.Scene.Components.Single(c => c.type == "hand/ARTHandDevice").id;
            var tracked = new Vector3(0.2f, 1, 0.3f);
            // A position, then a rotation in x, y, z, w order, where (0, 0, 0, 1) is the identity.
            server.Scene.HoldDevice(art, new double[] { tracked.x, tracked.y, tracked.z }, new double[] { 0, 0, 0, 1 }, 0);
            SimulationTests.PlayUntil(() => Vector3.Distance(palm.transform.position, tracked) < 1e-3f);
            Assert.True(Vector3.Distance(palm.transform.position, tracked) < 1e-3f);
            Assert.True(Time.time >= 0.5f); // HandSmartAttach attached the tracker after its timer

            // The grasp is attached only after the palm has reached the tracked pose. The task's
            // result reports whether the attach succeeded.
            var attach = grasp.AttachAsync();
            SimulationTests.PlayUntil(() => attach.IsCompleted);
            Assert.True(attach.Result);
            SimulationTests.PlayUntil(() => grasp.coupledGraspBodies.Contains(palm)); // the server's getCoupledGraspBodies
            Assert.Equal(new[] { palm }, grasp.coupledGraspBodies);
            var turn = Quaternion.Euler(0, 90, 0);
            var moved = tracked + new Vector3(0, 0.5f, 0);
            server.Scene.HoldDevice(art, new double[] { moved.x, moved.y, moved.z }, new double[] { turn.x, turn.y, turn.z, turn.w }, 0);
            // The box must keep its offset from the palm, rotated with it. The offset (0, 0, 0.1)
            // turned 90 degrees about y becomes (0.1, 0, 0), and moved is (0.2, 1.5, 0.3), so the
            // box should end at (0.3, 1.5, 0.3).
            var carried = moved + turn * (box.transform.position - tracked);
            SimulationTests.PlayUntil(() => Vector3.Distance(box.transform.position, carried) < 1e-3f);
            Assert.True(Vector3.Distance(box.transform.position, carried) < 1e-3f);
            // The palm must take the device's rotation to within 0.1 degree.
            Assert.True(Quaternion.Angle(palm.transform.rotation, turn) < 0.1f);
        }

        [Fact]
        public void ThePalmLeavesItsGroupsWhenFarFromTheTrackedHandAndRejoinsWhenClose()
        {
            using var server = PhysicsServer.Server.Start(5967, "xsm");
            var scene = SimulationTests.NewScene(5967);
            // The group exists only in memory. The test checks only whether the palm's list holds
            // it.
            var group = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var handRoot = new GameObject("hand");
            var palm = SimulationRuleTests.Body("palm", Vector3.zero);
            palm.transform.SetParent(handRoot.transform, false);
            palm.collisionGroups.Add(group);
            var tracked = new GameObject("tracked palm").transform;
            // The tracked palm starts 1 unit from the physical palm at the origin, and the
            // recoverer removes the group at that distance.
            tracked.position = new Vector3(1, 0, 0);
            var recoverer = handRoot.AddComponent<XdeHandRecoverer>();
            recoverer.physicalBodyPart = palm.transform;
            recoverer.trackedBodyPart = tracked;

            PlayLoop.EnterPlayMode();
            // Waits both for an active simulation and for the group's removal.
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE && !palm.collisionGroups.Contains(group));
            Assert.DoesNotContain(group, palm.collisionGroups);

            tracked.position = new Vector3(0.5f, 0, 0); // between the thresholds: still recovering
            // A fixed number of frames is used instead of PlayUntil, because the expected outcome
            // is that nothing changes.
            for (int i = 0; i < 10; i++)
                PlayLoop.Frame();
            Assert.DoesNotContain(group, palm.collisionGroups);

            // Within 0.05 of the palm, which is close enough for the group to be restored.
            tracked.position = new Vector3(0.05f, 0, 0);
            SimulationTests.PlayUntil(() => palm.collisionGroups.Contains(group));
            Assert.Contains(group, palm.collisionGroups);
        }
    }
}
