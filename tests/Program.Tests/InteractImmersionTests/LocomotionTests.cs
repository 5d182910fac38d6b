/*
 * Tests rig locomotion. Rig builds a minimal XR origin. Teleporter adds physicalized locomotion
 * and a teleport provider under a holder kept inactive until their references are set.
 * Physics-backed tests start a server, connect Manager to the same port and wait for an ACTIVE
 * simulation before moving. Host tests drive the shipped rig and compare positions in "tree"
 * dumps. The others set host XR controls and step frames, checking the movement per frame.
 */
using Interact.Immersion.Locomotion;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using Unity.XR.CoreUtils;
using UnityEngine.InputSystem;
using Xunit;
using static Program.Tests.InteractImmersionTests.DesktopDragTests;
using static Program.Tests.RalmeTorTests.SimulationTests;

namespace Program.Tests.InteractImmersionTests
{
    // A teleport request moves the XR origin inside a physicalized session; continuous move walks the rig in its horizontal plane.
    public class LocomotionTests : World
    {
        // An XR rig: origin, head camera 1.7 m up, a mediator with its body transformer and an avatar renderer.
        static XROrigin Rig()
        {
            var rig = new GameObject("XR Origin");
            var origin = rig.AddComponent<XROrigin>();
            var head = new GameObject("Head").AddComponent<Camera>();
            head.transform.SetParent(rig.transform, false);
            head.transform.localPosition = new Vector3(0, 1.7f, 0);
            origin.Camera = head;
            // The body transformer is pointed back at this origin. The origin's camera was
            // assigned just above as the 1.7 m head.
            rig.AddComponent<XRBodyTransformer>().xrOrigin = origin;
            rig.AddComponent<LocomotionMediator>();
            return origin;
        }

        static PhysicalizedTeleportationProvider Teleporter(XROrigin origin, out Renderer avatar)
        {
            // The avatar renderer is handed back so tests can check that it is enabled once a
            // teleport finishes.
            avatar = GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<Renderer>();
            avatar.transform.SetParent(origin.transform, false);
            var holder = new GameObject("Locomotion");
            holder.transform.SetParent(origin.transform, false);
            holder.SetActive(false);
            var locomotion = holder.AddComponent<PhysicalizedLocomotion>();
            Set(locomotion, "m_avatar", avatar.transform);
            // m_user is the origin's transform, the object the teleport moves. m_avatar is the
            // sphere under it.
            Set(locomotion, "m_user", origin.transform);
            var provider = holder.AddComponent<PhysicalizedTeleportationProvider>();
            Set(provider, "m_physicalizedLocomotion", locomotion);
            holder.SetActive(true);
            return provider;
        }

        [Fact]
        public void TeleportRequestMovesTheRigAndRefusesASecondWhileItRuns()
        {
            using var server = PhysicsServer.Server.Start(5981, "xsm");
            var scene = Manager(5981);
            var origin = Rig();
            var provider = Teleporter(origin, out var avatar);
            PlayLoop.EnterPlayMode();
            // The teleport is physicalized, so the simulation must be ACTIVE before a request is
            // queued.
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            var request = new TeleportRequest { destinationPosition = new Vector3(3, 0, 4), matchOrientation = MatchOrientation.WorldSpaceUp };
            Assert.True(provider.QueueTeleportRequest(request));
            // The same request queued again at once is refused while the first is still running.
            Assert.False(provider.QueueTeleportRequest(request));
            // Waits for both the origin at the destination and the avatar renderer enabled. The
            // assertions below then check the state after the wait ended.
            PlayUntil(() => origin.transform.position == new Vector3(3, 0, 4) && avatar.enabled);
            Assert.Equal(new Vector3(3, 0, 4), origin.transform.position);
            Assert.True(avatar.enabled);
            // The provider returns to Idle when the teleport completes.
            Assert.Equal(LocomotionState.Idle, provider.locomotionState);
        }

        // From the host, on the shipped rig connected to the physics server: the right stick's click teleports where the
        // right controller's ray meets the floor; the stick pushed right turns the rig 45° clockwise once while held, pushed
        // down turns it around; the left stick walks it along the head's level forward. The right controller, held 0.2 m
        // right of the head, shows each turn.
        [Fact]
        public void TheRigTeleportsSnapTurnsAndMovesFromTheControllersSticks()
        {
            using var server = PhysicsServer.Server.Start(5988, "xsm");
            // The test started the server itself, so StartServers is disabled, while XdeScene
            // connects and starts automatically on the same port. The head is at 1.7 m, and the
            // right controller is at (0.2, 1, 0), pitched 45° down. The commands then run three
            // steps, each followed by a tree dump: a click to teleport, a right push held across 5
            // more seconds, and finally a down push and 25 seconds of left stick. The split puts
            // the three dumps in trees[1] to trees[3].
            string[] trees = Host("--project", Project, "set", "Assets/Resources/XsmClientSettings.asset/ClientSettings.desc.connection.serverPort", "5988",
                "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "set", "PhysicsManager/XdeScene.autoConnect", "true",
                "set", "PhysicsManager/XdeScene.autoStart", "true", "set", "PhysicsManager/StartServers.m_Enabled", "false", "menu", "GameObject/3D Object/Plane",
                "place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab", "xr", "connect", "Quest", "xr", "head", "pose", "0,1.7,0", "0,0,0",
                "xr", "right", "pose", "0.2,1,0", "45,0,0", "play", "1", "wait", "1", "xr", "right", "thumbstickClicked", "1", "play", "1",
                "xr", "right", "thumbstickClicked", "0", "play", "1", "wait", "0.5", "tree",
                "xr", "right", "thumbstick", "1,0", "play", "1", "wait", "0.5", "play", "5", "tree",
                "xr", "right", "thumbstick", "0,0", "play", "1", "xr", "right", "thumbstick", "0,-1", "play", "1", "wait", "0.5", "xr", "right", "thumbstick", "0,0",
                "xr", "left", "thumbstick", "0,1", "play", "25", "xr", "left", "thumbstick", "0,0", "play", "1", "tree").Split("> tree");
            // A ray pitched 45° from 1 m height meets the floor 1 m ahead. The rig lands at the
            // controller's x of 0.2 and z of 1.
            Assert.Contains("\nAVATAR_OPENXR (0.2, 0, 1) ", trees[1]);
            // The turn pivots on the head at (0.2, 1.7, 1). The controller's offset of (0.2, 0, 0)
            // from the head, turned 45° clockwise, becomes (0.141, 0, -0.141), giving (0.341, 1,
            // 0.859). Holding the push for 5 more seconds still gives a single turn.
            Assert.Contains("\n  Right Controller (0.341, 1, 0.859) ", trees[2]);
            Assert.Contains("\n  Right Controller (-0.295, 1, 0.788) ", trees[3]); // turned 225° in all, then walked 0.5 m
            // The origin stays under the head through the turns. Walking 0.5 m along the 225°
            // heading lowers both x and z by about 0.354, from (0.2, 0, 1) to (-0.154, 0, 0.646).
            Assert.Contains("\nAVATAR_OPENXR (-0.154, 0, 0.646) ", trees[3]);
        }

        [Fact]
        public void TheRayGivesARequestOnAFloorOrAGentleSlopeAndNoneOnAWallOrWhileTeleportIsOff()
        {
            using var server = PhysicsServer.Server.Start(5985, "xsm");
            Manager(5985);
            var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The 1 m thick floor is centred at y = -0.5, so its top lies at y = 0. The wall fills
            // z 6 to 7 and y 0 to 2, across the ray's path.
            floor.transform.position = new Vector3(0, -0.5f, 0);
            floor.transform.localScale = new Vector3(20, 1, 20);
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.transform.position = new Vector3(0, 1, 6.5f);
            wall.transform.localScale = new Vector3(20, 2, 1);
            var hand = new GameObject("Hand");
            hand.transform.position = new Vector3(0, 1, 0);
            hand.SetActive(false);
            var source = hand.AddComponent<TeleportationRaycastSource>();
            Set(source, "m_xrRayInteractor", hand.AddComponent<UnityEngine.XR.Interaction.Toolkit.Interactors.XRRayInteractor>());
            hand.SetActive(true);
            PlayLoop.EnterPlayMode();

            // From y = 1, pitching 45° down puts the ray on the floor at z = 1.
            hand.transform.rotation = Quaternion.Euler(45, 0, 0);
            PlayLoop.Frame();
            // The ray hits the floor, but teleportation is still off, so no request is given.
            Assert.False(source.GetTeleportRequest(out _));
            source.TeleportationEnabled = true;
            PlayLoop.Frame();
            Assert.True(source.GetTeleportRequest(out var request));
            Assert.True(Vector3.Distance(new Vector3(0, 0, 1), request.destinationPosition) < 1e-4f);
            // Besides the point (0, 0, 1), the request's rotation faces world forward.
            Assert.True(Vector3.Angle(Vector3.forward, request.destinationRotation * Vector3.forward) < 0.01f);

            // With no rotation, the ray runs level at y = 1 and reaches the wall at z = 6. The
            // state is INVALID and no request is given.
            hand.transform.rotation = Quaternion.identity;
            PlayLoop.Frame();
            Assert.Equal(TeleportationRaycastSource.TargetState.INVALID, source.targetState);
            Assert.False(source.GetTeleportRequest(out _));
            // The floor is tilted 30° and the ray pitched 60°. The hit on the slope reads as
            // COLLIDER rather than INVALID.
            floor.transform.rotation = Quaternion.Euler(30, 0, 0);
            hand.transform.rotation = Quaternion.Euler(60, 0, 0);
            PlayLoop.Frame();
            Assert.Equal(TeleportationRaycastSource.TargetState.COLLIDER, source.targetState);
        }

        [Fact]
        public void MoveStaysLevelAndSpeedsUpAfterTheSlowPace()
        {
            var origin = Rig();
            // The head looks 45° down. The check on y below shows that the move ignores that
            // pitch.
            origin.Camera.transform.localRotation = Quaternion.Euler(45, 0, 0);
            const string actions = "Assets/INTERACT/00_CORE/Content/Input/XRControllers.inputactions";
            // Adds an InputActionManager loading the controller actions asset. It also adds a
            // MoveProvider that takes its forward from the head, with its move input bound to the
            // left thumbstick.
            Host("select", "XR Origin", "menu", "Component/Scripts/UnityEngine.XR.Interaction.Toolkit.Inputs/InputActionManager",
                "set", "XR Origin/InputActionManager.m_ActionAssets.Array.size", "1", "set", "XR Origin/InputActionManager.m_ActionAssets.Array.data[0]", actions,
                "menu", "Component/Scripts/Interact.Immersion.Locomotion/MoveProvider", "set", "XR Origin/MoveProvider.m_forwardSource", "XR Origin/Head",
                "set", "XR Origin/MoveProvider.m_moveInput.m_InputActionReference", actions + "/Left/Thumbstick"); // as on the rig
            var move = origin.GetComponent<MoveProvider>();
            HostXr.Connect("Headset");
            PlayLoop.EnterPlayMode();
            HostXr.SetControl("left", "thumbstick", "0,1"); // the host's `xr left thumbstick 0,1`

            // Five frames let the move start before a single frame is measured.
            for (int i = 0; i < 5; i++)
                PlayLoop.Frame();
            float before = origin.transform.position.z;
            PlayLoop.Frame();
            // A gain of 0.02 m in one frame at 1 m/s matches a 20 ms frame step.
            Assert.Equal(0.02f, origin.transform.position.z - before, 4); // 1 m/s
            Assert.Equal(0f, origin.transform.position.y);
            for (int i = 0; i < 30; i++)
                PlayLoop.Frame();
            before = origin.transform.position.z;
            PlayLoop.Frame();
            Assert.Equal(0.06f, origin.transform.position.z - before, 4); // three times faster after 0.5 s

            // Releasing the stick ends the locomotion within the next frame.
            HostXr.SetControl("left", "thumbstick", "0,0");
            PlayLoop.Frame();
            Assert.Equal(LocomotionState.Ended, move.locomotionState);
        }
    

        // Older navigation: once the simulation stops, only the first strategy's map (Walk) listens, so the stick walks
        // the rig level along the controller; cycling enables Fly alone, which moves it along the controller's full aim.
        [Fact]
        public void CyclingFromWalkToFlyHandsTheStickToTheFlyStrategy()
        {
            using var server = PhysicsServer.Server.Start(6200, "xsm");
            var scene = Manager(6200);
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            // Finds or creates a map named after the strategy and adds a new right-thumbstick
            // action to it. The action's name uses the map's action count, so each strategy's four
            // inputs get the distinct names "Move 0" to "Move 3".
            InputActionReference Stick(string strategy)
            {
                var map = asset.FindActionMap(strategy) ?? asset.AddActionMap(strategy);
                var reference = ScriptableObject.CreateInstance<InputActionReference>();
                reference.Set(map.AddAction("Move " + map.actions.Count, binding: "<XRController>{RightHand}/thumbstick"));
                return reference;
            }
            var rig = new GameObject("Player");
            rig.SetActive(false);
            rig.AddComponent<XdeNetwork.XdeIdentity>();
            var navigation = rig.AddComponent<Interact.Immersion.Navigation.NavigationController>();
            Set(navigation, "m_navigationInputs", asset);
            // The order gives Walk first and Fly second, and cycling steps through this list.
            Set(navigation, "m_navigationStrategies", new[] { "Walk", "Fly" });
            var hand = new GameObject("Controller").transform;
            hand.SetParent(rig.transform, false);
            // The controller is pitched 30° up. Its forward is then about (0, 0.5, 0.866).
            hand.localRotation = Quaternion.Euler(-30, 0, 0);
            // Adds one strategy controller. The rig is the user, and the pitched controller serves
            // as both head and active controller. Each of the four inputs gets its own action from
            // the strategy's map.
            Interact.Immersion.Navigation.MoveController Strategy<T>(string name) where T : Interact.Immersion.Navigation.MoveController
            {
                var move = rig.AddComponent<T>();
                Set(move, "m_user", rig.transform);
                Set(move, "m_head", hand);
                Set(move, "m_activeController", hand);
                foreach (var input in new[] { "m_moveLeftInput", "m_moveRightInput", "m_flyWinMRLeftInput", "m_flyWinMRRightInput" })
                    Set(move, input, Stick(name));
                return move;
            }
            var walk = Strategy<Interact.Immersion.Navigation.WalkController>("Walk");
            Set(walk, "m_followGroundLevel", false);
            var fly = Strategy<Interact.Immersion.Navigation.FlyController>("Fly");
            rig.SetActive(true);
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            scene.SetSimulationState(SIMULATION_STATE.INACTIVE);

            HostXr.Connect("Headset"); // the host's right stick (`xr right thumbstick 0,1`), bound in both maps
            HostXr.SetControl("right", "thumbstick", "0,1");
            for (int i = 0; i < 50; i++)
                PlayLoop.Frame();
            HostXr.SetControl("right", "thumbstick", "0,0");
            // The stick is held for 50 frames, 1 m of travel at 1 m/s with 20 ms frames. Along the
            // controller's forward with height dropped, that gives (0, 0, cos 30°), about (0, 0,
            // 0.866).
            Assert.True(Vector3.Distance(new Vector3(0, 0, Mathf.Cos(30 * Mathf.Deg2Rad)), rig.transform.position) < 1e-3f, rig.transform.position.ToString());

            // Cycling moves on to the next strategy in the list, and the active strategy is read
            // back by name.
            navigation.CycleNavigation();
            Assert.Equal("Fly", navigation.ActiveNavigationStrategy);
            // The rig is reset to the origin so the fly displacement can be compared directly with
            // a unit vector.
            rig.transform.position = Vector3.zero;
            HostXr.SetControl("right", "thumbstick", "0,1");
            for (int i = 0; i < 50; i++)
                PlayLoop.Frame();
            // Fly keeps the pitch, so 1 m of travel ends at the controller's full forward, about
            // (0, 0.5, 0.866).
            Assert.True(Vector3.Distance(hand.forward, rig.transform.position) < 1e-3f, rig.transform.position.ToString());
        }
    }
}
