using System.Linq;
using MessagePack;
using Program.Tests.P027;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Hand;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P021
{
    // K5: a parametric hand and its hand parameters are uploaded in play mode; the recoverer suspends the palm's collisions while the tracked hand is far.
    public class SimulatedHandTests : World
    {
        static void AddHandInstaller(XdeScene scene)
        {
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            context.Installers = context.Installers.Append(context.gameObject.AddComponent<HandInstaller>()).ToArray();
        }

        [Fact]
        public void AParametricHandIsUploadedWithItsHandParameters()
        {
            using var server = PhysicsServer.Server.Start(5966, "xsm");
            var scene = SimulationTests.NewScene(5966);
            AddHandInstaller(scene);
            var go = new GameObject("left hand");
            var parameters = go.AddComponent<XdeHandParameters>();
            parameters.isLeft = true;
            parameters.internalParams = new XdeHandParameters.UnityHandParameters { palmRadius = 0.042, palmMass = 0.3 };
            for (int f = 0; f < 5; f++)
                parameters.internalParams.fingers[f] = new XdeHandParameters.UnityFingerParameters
                {
                    fingerBones = Enumerable.Range(0, 4).Select(b => new XdeHandParameters.UnityFingerBoneParameters { radius = 0.008, length = 0.03, mass = 0.01 }).ToArray()
                };
            var hand = go.AddComponent<XdeParametricHand>();
            hand.parameters = parameters;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            var uploadedHand = server.Scene.Components.Single(c => c.type == "hand/ParametricHand");
            var uploadedParameters = server.Scene.Components.Single(c => c.type == "hand/HandParameters");
            Assert.Equal(uploadedParameters.id, MessagePackSerializer.Deserialize<long>(uploadedHand.references["hand_parameters"]));
            Assert.True(MessagePackSerializer.Deserialize<bool>(uploadedParameters.values["is_left"]));
            Assert.Contains("0.042", MessagePackSerializer.ConvertToJson(uploadedParameters.values["internal_params"]));
        }

        [Fact]
        public void ThePalmLeavesItsGroupsWhenFarFromTheTrackedHandAndRejoinsWhenClose()
        {
            using var server = PhysicsServer.Server.Start(5967, "xsm");
            var scene = SimulationTests.NewScene(5967);
            var group = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var handRoot = new GameObject("hand");
            var palm = SimulationRuleTests.Body("palm", Vector3.zero);
            palm.transform.SetParent(handRoot.transform, false);
            palm.collisionGroups.Add(group);
            var tracked = new GameObject("tracked palm").transform;
            tracked.position = new Vector3(1, 0, 0);
            var recoverer = handRoot.AddComponent<XdeHandRecoverer>();
            recoverer.physicalBodyPart = palm.transform;
            recoverer.trackedBodyPart = tracked;

            PlayLoop.EnterPlayMode();
            SimulationTests.PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE && !palm.collisionGroups.Contains(group));
            Assert.DoesNotContain(group, palm.collisionGroups);

            tracked.position = new Vector3(0.5f, 0, 0); // between the thresholds: still recovering
            for (int i = 0; i < 10; i++)
                PlayLoop.Frame();
            Assert.DoesNotContain(group, palm.collisionGroups);

            tracked.position = new Vector3(0.05f, 0, 0);
            SimulationTests.PlayUntil(() => palm.collisionGroups.Contains(group));
            Assert.Contains(group, palm.collisionGroups);
        }
    }
}
