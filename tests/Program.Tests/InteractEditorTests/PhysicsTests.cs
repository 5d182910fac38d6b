// The INTERACT/Physics menu (InteractEditor.UI.Menu) and the work behind its licence check (InteractEditor's PhysicsEditorUtility and the windows' helpers; InteractEditor.Immersion hook).
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Interact.Immersion.Interaction;
using Interact.Simulation;
using InteractEditor.Immersion;
using InteractEditor.UI.Windows;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Device;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    public class PhysicsTests : World
    {
        // A simulation scene as the PhysicsManager prefab makes it: one collision rule with its group, one contact rule with its material.
        static InteractPhysicsManager Simulation()
        {
            var manager = new GameObject("PhysicsManager").AddComponent<InteractPhysicsManager>();
            var collisions = manager.GetComponent<XdeCollisionRuleSet>();
            collisions.rules.Add(null);
            collisions.CreateNewRule(0);
            var contacts = manager.GetComponent<XdeContactRuleSet>();
            contacts.rules.Add(null);
            contacts.CreateNewRule(0);
            contacts.PrepareInteractionData();
            EditorHost.SetSerializedField(manager, "m_xdeCollisionRuleSet", "PhysicsManager");
            EditorHost.SetSerializedField(manager, "m_shapeDetectionManager", "PhysicsManager");
            return manager;
        }

        [Fact]
        public void PhysicalizeMenuRefusesWithoutALicence()
        {
            Simulation();
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            EditorHost.Tick();
            Selection.activeGameObject = cube;
            string printed = Output(() => EditorHost.ExecuteMenuItem("INTERACT/Physics/Physicalize Object... #p"));
            Assert.Contains("No license found", printed);
            Assert.Null(cube.GetComponent<XdeRigidBody>());
        }

        [Fact]
        public void PhysicalizeWindowAddsBodyJointCollidersAndTheVrInteractable()
        {
            var sim = Simulation();
            RuntimeHelpers.RunClassConstructor(typeof(PhysicalizeObjectHook).TypeHandle);
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            EditorHost.Tick();
            Selection.activeGameObject = cube;
            EditorHost.EnterValue("Joint Type", "Hinge"); // shown without its shortcut (_3)
            EditorHost.PressButton("Physicalize");
            EditorHost.OpenWindow(typeof(PhysicalizeObjectWindow));
            var body = cube.GetComponent<XdeRigidBody>();
            Assert.Equal(1.0, body.mass);
            Assert.False(body.weightEnabledOnStart);
            Assert.Same(sim.CollisionRule.groups[0], body.collisionGroups.Single());
            Assert.NotNull(body.contactMaterial);
            Assert.Same(body, cube.GetComponent<XdeHingeJoint>().childBody);
            Assert.NotNull(cube.GetComponent<XdeMeshCollider>());
            Assert.NotNull(cube.GetComponent<MeshCollider>());
            Assert.True(cube.GetComponent<XdeAsbPart>().Grabbable);
            Assert.True(cube.GetComponent<ManipulatorInteractable>().AllowRayInteraction);
        }

        // Each entry of the window's joint list, picked as its number key picks it, physicalizes as that joint.
        [Fact]
        public void EachJointTypeOfThePhysicalizeWindowsListPhysicalizesAsThatType()
        {
            Simulation();
            var joints = new[] { typeof(XdeWeldableJoint), typeof(XdeFixedJoint), typeof(XdeHingeJoint), typeof(XdePrismaticJoint), typeof(XdeBallJoint),
                typeof(XdeHelicalJoint), typeof(XdeMappedJoint), typeof(XdeCylindricalJoint), typeof(XdePlanarJoint), typeof(XdePointOnLineJoint), typeof(XdeFreeJoint) };
            for (int i = 0; i < joints.Length; i++)
            {
                var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                Selection.activeGameObject = cube;
                var list = EditorHost.OpenWindow(typeof(PhysicalizeObjectWindow)).rootVisualElement.Q<VisualElement>("jointTypeFieldContainer").Q<DropdownField>();
                Assert.Equal(joints.Length, list.choices.Count);
                list.index = i;
                EditorHost.PressButton("Physicalize");
                EditorHost.OpenWindow(typeof(PhysicalizeObjectWindow));
                Assert.IsType(joints[i], cube.GetComponent<XdeJoint>());
            }
        }

        [Fact]
        public void DephysicalizeRemovesThePhysicsComponentsAndTheVrInteractable()
        {
            RuntimeHelpers.RunClassConstructor(typeof(PhysicalizeObjectHook).TypeHandle);
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(cube, Interact.JointTypes.HINGE);
            Assert.NotNull(cube.GetComponent<ManipulatorInteractable>());

            InteractEditor.Simulation.PhysicsEditorUtility.Dephysicalize(cube);
            Assert.Equal(new[] { "Transform", "MeshFilter", "MeshRenderer", "BoxCollider", "MeshCollider" },
                cube.GetComponents<Component>().Select(c => c.GetType().Name));
        }

        [Fact]
        public void RephysicalizingAsFixedReplacesTheJointAndDropsTheVrInteractable()
        {
            RuntimeHelpers.RunClassConstructor(typeof(PhysicalizeObjectHook).TypeHandle);
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(cube, Interact.JointTypes.HINGE);
            Assert.True(cube.GetComponent<XdeAsbPart>().Grabbable);

            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(cube, Interact.JointTypes.FIXED);
            Assert.Null(cube.GetComponent<XdeHingeJoint>());
            Assert.Same(cube.GetComponent<XdeRigidBody>(), cube.GetComponent<XdeFixedJoint>().childBody);
            Assert.False(cube.GetComponent<XdeAsbPart>().Grabbable);
            Assert.Null(cube.GetComponent<ManipulatorInteractable>());
            Assert.Single(cube.GetComponents<XdeMeshCollider>());
        }

        [Fact]
        public void RephysicalizingKeepsTheJointSetUpButAFreshObjectDoesNotInheritIt()
        {
            var stand = GameObject.CreatePrimitive(PrimitiveType.Cube);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(stand, Interact.JointTypes.FIXED);
            var arm = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var hinge = (XdeHingeJoint)InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(arm, Interact.JointTypes.HINGE);
            hinge.parentBody = stand.GetComponent<XdeRigidBody>();
            hinge.useMin = true;

            var again = (XdeHingeJoint)InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(arm, Interact.JointTypes.HINGE);
            Assert.Same(stand.GetComponent<XdeRigidBody>(), again.parentBody);
            Assert.True(again.useMin);

            var other = (XdeHingeJoint)InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(GameObject.CreatePrimitive(PrimitiveType.Sphere), Interact.JointTypes.HINGE);
            Assert.Null(other.parentBody);
            Assert.False(other.useMin);
        }

        [Fact]
        public void ClosedLoopMenuHingesEachSelectedBodyUnderTheActiveParent()
        {
            var robot = new GameObject("Robot");
            var arm = GameObject.CreatePrimitive(PrimitiveType.Cube);
            arm.name = "Arm";
            arm.transform.SetParent(robot.transform);
            var body = arm.AddComponent<XdeRigidBody>();
            EditorHost.Tick();
            Selection.activeGameObject = arm;

            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Physics/Create Closed Loop"));
            var loop = GameObject.Find("ClosedLoop_Arm");
            Assert.Same(robot.transform, loop.transform.parent);
            Assert.Same(body, loop.GetComponent<XdeHingeJoint>().childBody);
        }

        [Fact]
        public void JointSpringWindowTakesTheSelectedHingeButRefusesABallJoint()
        {
            Simulation();
            var hinge = GameObject.CreatePrimitive(PrimitiveType.Cube);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(hinge, Interact.JointTypes.HINGE);
            var ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(ball, Interact.JointTypes.BALL);
            EditorHost.Tick();
            Selection.activeGameObject = hinge;
            var window = EditorHost.OpenWindow(typeof(AddJointSpringWindow));
            Assert.Same(hinge.GetComponent<XdeRigidBody>(), InteractEditor.AddJointSpring.SelectedGo);

            string printed = Output(() => InteractEditor.AddJointSpring.SelectedGo = ball.GetComponent<XdeRigidBody>());
            Assert.Contains("Joint spring can only be applied to hinge or prismatic joints.", printed);
            Assert.Same(hinge.GetComponent<XdeRigidBody>(), InteractEditor.AddJointSpring.SelectedGo);
            window.Close();
            Assert.Null(InteractEditor.AddJointSpring.SelectedGo);
        }

        [Fact]
        public void AddManipulatorMakesATransformDrivenManipulatorOfTheBody()
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = "Arm";
            cube.transform.position = new Vector3(1, 2, 3);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(cube, Interact.JointTypes.WELDABLE);
            var manipulator = InteractEditor.AddManipulator.CreateManipulator(cube, InteractEditor.AddManipulator.DeviceTypes.XYZ_TRANSFORM);
            Assert.Equal("Arm_XYZManipulator", manipulator.name);
            var driver = manipulator.GetComponent<XdePositionBasedManipulator>();
            Assert.True(driver.enableSaturation);
            Assert.Equal(new Vector3(1, 2, 3), manipulator.transform.position);
            Assert.False(cube.GetComponent<XdeRigidBody>().weightEnabledOnStart);
        }

        [Fact]
        public void CreateCableWindowBuildsABeamAlongTheSelectedSpline()
        {
            var hose = new GameObject("Hose");
            var spline = hose.AddComponent<UnityEngine.Splines.SplineContainer>().Spline;
            foreach (var x in new[] { 0f, 1f, 2f })
                spline.Add(new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(x, x == 1f ? 0.5f : 0f, 0)));
            EditorHost.Tick();
            Selection.activeGameObject = hose;
            EditorHost.OpenWindow(typeof(CreateCableWindow));
            EditorHost.EnterValue("Number of nodes", "0");
            EditorHost.PressButton("Create"); // disabled at 0 nodes: nothing is made
            string printed = Output(() => EditorHost.OpenWindow(typeof(CreateCableWindow)));
            Assert.Contains("click: \"Create\" is disabled", printed);
            Assert.Null(hose.GetComponent<CableGenerator>());
            EditorHost.EnterValue("Number of nodes", "10");
            EditorHost.EnterValue("Radius (m)", "0.01");
            EditorHost.PressButton("Create");
            EditorHost.OpenWindow(typeof(CreateCableWindow));

            var beam = hose.GetComponentInChildren<XdeCircularBeam>();
            Assert.NotNull(hose.GetComponent<CableGenerator>());
            Assert.InRange(beam.referencePositions.Length, 20, 25);
            Assert.Equal(new[] { Vector3.zero, new Vector3(2, 0, 0) }, beam.GetComponentsInChildren<XdeCircularBeamAttach>().Select(a => a.transform.position));
        }

        [Fact]
        public void MergeCableAttachPointsJoinsTheAttachesWithinTheTolerance()
        {
            XdeCircularBeamAttach Attach(string name, float x, int node)
            {
                var attach = new GameObject(name).AddComponent<XdeCircularBeamAttach>();
                attach.transform.position = new Vector3(x, 0, 0);
                attach.nodeId = node;
                return attach;
            }
            var first = new GameObject("Cable1").AddComponent<XdeCircularBeam>();
            var second = new GameObject("Cable2").AddComponent<XdeCircularBeam>();
            var a = Attach("A", 0f, 0);
            var near = Attach("Near", 0.00005f, 7);
            var far = Attach("Far", 1f, 9);
            first.attachPoints = new[] { a };
            second.attachPoints = new[] { near, far };
            EditorHost.Tick();
            Selection.objects = new UnityEngine.Object[] { first.gameObject, second.gameObject };

            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Physics/Merge Cables Attach Points"));
            Assert.True(near == null);
            Assert.Same(far, second.attachPoints[0]);
            var moved = second.attachPoints[1];
            Assert.Same(a.gameObject, moved.gameObject);
            Assert.Equal(7, moved.nodeId);
            Assert.Same(a, first.attachPoints.Single());
        }

        [Fact]
        public void JointEffortWindowPutsTheEffortOnTheSelectedHingeWithItsParentBody()
        {
            var stand = GameObject.CreatePrimitive(PrimitiveType.Cube);
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(stand, Interact.JointTypes.FIXED);
            var arm = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var hinge = (XdeHingeJoint)InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(arm, Interact.JointTypes.HINGE);
            hinge.parentBody = stand.GetComponent<XdeRigidBody>();
            EditorHost.Tick();
            Selection.activeGameObject = arm;
            var window = EditorHost.OpenWindow(typeof(AddJointEffortWindow));
            window.rootVisualElement.Q<FloatField>().value = 12f;
            EditorHost.PressButton("Add");
            EditorHost.OpenWindow(typeof(AddJointEffortWindow));

            var effort = arm.GetComponent<XdeJointEffort>();
            Assert.Equal(12.0, effort.effort);
            Assert.Same(stand.GetComponent<XdeRigidBody>(), effort.targetJoint.parentBody);
        }

        [Fact]
        public void ManipulatorWindowEnablesAddForAnArtBodyOnlyOnceItHasAnId()
        {
            var arm = GameObject.CreatePrimitive(PrimitiveType.Cube);
            arm.name = "Arm";
            InteractEditor.Simulation.PhysicsEditorUtility.Physicalize(arm, Interact.JointTypes.WELDABLE);
            EditorHost.Tick();
            Selection.activeGameObject = arm;
            var root = EditorHost.OpenWindow(typeof(AddManipulatorWindow)).rootVisualElement;
            root.Q<EnumField>("deviceType").value = InteractEditor.AddManipulator.DeviceTypes.ART_BODY;
            var add = root.Query<Button>().ToList().Single(b => b.text == "Add");
            Assert.False(add.enabledSelf);

            root.Q<IntegerField>("deviceId").value = 4;
            Assert.True(add.enabledSelf);
            EditorHost.PressButton("Add");
            EditorHost.OpenWindow(typeof(AddManipulatorWindow));
            Assert.Equal(4, GameObject.Find("Arm_ARTTracker").GetComponent<ArtTransform>().bodyId);
            Assert.NotNull(arm.GetComponent<XdeNetwork.XdeIdentity>());
        }

        [Fact]
        public void AddCableAttachPointMenuAddsAnAttachToEachSelectedObject()
        {
            var a = new GameObject("A");
            var b = new GameObject("B");
            EditorHost.Tick();
            Selection.objects = new UnityEngine.Object[] { a, b };
            Assert.True(EditorHost.ExecuteMenuItem("INTERACT/Physics/Add Cable Attach Point"));
            Assert.NotNull(a.GetComponent<XdeCircularBeamAttach>());
            Assert.NotNull(b.GetComponent<XdeCircularBeamAttach>());
        }

        // What Show Collision Matrix runs behind its licence check opens the rule Create New Simulation made, not saved, in the
        // Inspector, which draws its group matrix.
        [Fact]
        public void ShowCollisionMatrixOpensTheSimulationsRuleInTheInspector()
        {
            Output(() => InteractEditor.UI.Menu.InteractMenu.CreateNewSimulation(true));
            Assert.True(EditorApplication.ExecuteMenuItem("Window/General/Inspector"));
            AssetDatabase.OpenAsset(InteractPhysicsManager.Instance.CollisionRule);
            string shown = Host("inspect");
            Assert.Contains("> inspect _CollisionRule_", shown);
            Assert.Contains("  | Interaction matrix", shown);
            Assert.Contains("  | N none", shown); // the Default group's cell
        }
    }
}
