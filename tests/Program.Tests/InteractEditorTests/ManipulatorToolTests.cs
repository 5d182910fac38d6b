using Interact.Simulation;
using InteractEditor.CustomTools;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using static Program.Tests.RalmeTorTests.SimulationTests;

namespace Program.Tests.InteractEditorTests
{
    // In play mode the Manipulator tool attaches the selected body to the scene manipulator at its joint centre, and
    // the handle it draws for the joint's type moves the manipulator. The scene view looks along +z; a mouse position
    // (x, y) casts its ray at world (x, y).
    public class ManipulatorToolTests : World
    {
        // the hierarchy hook makes the server settings (and selects them) on a new project's first change: made first
        public ManipulatorToolTests() => XdeEditor.Network.ServerSettings.GetServerSettings();

        static XdeRigidBody Body(string name, Vector3 position)
        {
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = name;
            body.transform.position = position;
            body.AddComponent<XdeMeshCollider>();
            return body.AddComponent<XdeRigidBody>();
        }

        // A slide on a stand along x, centred half-way between them, with the shipped PhysicsManager and its "Manipulator",
        // running on the in-process server; the slide selected and the tool picked.
        static XdePositionBasedManipulator Slide(int port, out XdeRigidBody stand, out XdeRigidBody slide) =>
            Joint<XdePrismaticJoint>(port, out stand, out slide, j => (j.center, j.axis) = (new Vector3(0, 0.5f, 0), Vector3.right));

        // The same with a joint of type T (set up further by setUp) between the stand and the body.
        static XdePositionBasedManipulator Joint<T>(int port, out XdeRigidBody stand, out XdeRigidBody slide, System.Action<T> setUp = null) where T : XdeJoint
        {
            var scene = InteractImmersionTests.DesktopDragTests.PhysicsManager(port);
            var manipulator = GameObject.Find("Manipulator").GetComponent<XdePositionBasedManipulator>();
            stand = Body("stand", new Vector3(2, 0, 0));
            stand.gameObject.AddComponent<XdeFixedJoint>();
            slide = Body("slide", new Vector3(2, 1, 0));
            var joint = slide.gameObject.AddComponent<T>();
            joint.parentBody = stand;
            joint.childBody = slide;
            setUp?.Invoke(joint);
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            Selection.activeGameObject = slide.gameObject;
            Assert.Null(SceneViewInput.ChooseTool("Manipulator"));
            var held = slide;
            PlayUntil(() => manipulator.AttachedRigidBody == held);
            return manipulator;
        }

        [Fact]
        public void TheToolAttachesTheSelectedBodyAtItsJointCentreAndAnotherSelectionDetachesIt()
        {
            using var server = PhysicsServer.Server.Start(6030, "xsm");
            var manipulator = Slide(6030, out var stand, out var slide);
            Assert.Same(slide, manipulator.AttachedRigidBody);
            Assert.Equal(new Vector3(2, 0.5f, 0), manipulator.transform.position);

            Selection.activeGameObject = stand.gameObject;
            PlayUntil(() => manipulator.AttachedRigidBody == null);
            Assert.Null(manipulator.AttachedRigidBody);
            Assert.NotEqual(typeof(ManipulatorToolEditor), ToolManager.activeToolType);
        }

        [Fact]
        public void APrismaticJointsHandleMovesTheManipulatorAndTheBodyAlongTheJointAxisOnly()
        {
            using var server = PhysicsServer.Server.Start(6031, "xsm");
            var manipulator = Slide(6031, out _, out var slide);

            SceneViewInput.Mouse(EventType.MouseDown, new Vector2(2.5f, 0.5f)); // on the slider's arrow
            SceneViewInput.Mouse(EventType.MouseDrag, new Vector2(5.5f, 3));

            Assert.True(Vector3.Distance(new Vector3(5, 0.5f, 0), manipulator.transform.position) < 1e-4f, manipulator.transform.position.ToString("F4"));
            // the slide follows along its joint's axis, and only along it
            PlayUntil(() => Vector3.Distance(new Vector3(5, 1, 0), slide.transform.position) < 1e-3f);
            Assert.True(Vector3.Distance(new Vector3(5, 1, 0), slide.transform.position) < 1e-3f, slide.transform.position.ToString("F4"));
            manipulator.transform.position = new Vector3(6, 3, 0);
            PlayUntil(() => Vector3.Distance(new Vector3(6, 1, 0), slide.transform.position) < 1e-3f);
            Assert.True(Vector3.Distance(new Vector3(6, 1, 0), slide.transform.position) < 1e-3f, slide.transform.position.ToString("F4"));
            ToolManager.RestorePreviousTool();
        }

        [Fact]
        public void AHingesDiscTurnsTheManipulatorAboutTheJointAxisAsTheMouseGoesRound()
        {
            using var server = PhysicsServer.Server.Start(6032, "xsm");
            var manipulator = Joint<XdeHingeJoint>(6032, out _, out _, j => (j.center, j.axis) = (new Vector3(0, 0.5f, 0), Vector3.forward));

            SceneViewInput.Mouse(EventType.MouseDown, new Vector2(3, 0.5f)); // on the disc of radius 1 about the centre (2, 0.5)
            SceneViewInput.Mouse(EventType.MouseDrag, new Vector2(2, 1.5f)); // a quarter turn round it
            SceneViewInput.Mouse(EventType.MouseUp, new Vector2(2, 1.5f));

            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, 90), manipulator.transform.rotation) < 0.1f, manipulator.transform.rotation.eulerAngles.ToString("F2"));
            Assert.Equal(new Vector3(2, 0.5f, 0), manipulator.transform.position);
            ToolManager.RestorePreviousTool();
        }

        [Fact]
        public void ACylindricalJointsHandlesSlideAlongAndTurnAboutTheJointAxis()
        {
            using var server = PhysicsServer.Server.Start(6034, "xsm");
            var manipulator = Joint<XdeCylindricalJoint>(6034, out _, out _, j => (j.center, j.axis) = (new Vector3(0, 0.5f, 0), Vector3.right));

            SceneViewInput.Mouse(EventType.MouseDown, new Vector2(2.5f, 0.5f)); // on the slider's arrow along x
            SceneViewInput.Mouse(EventType.MouseDrag, new Vector2(3.5f, 0.9f));
            SceneViewInput.Mouse(EventType.MouseUp, new Vector2(3.5f, 0.9f));
            Assert.True(Vector3.Distance(new Vector3(3, 0.5f, 0), manipulator.transform.position) < 1e-4f, manipulator.transform.position.ToString("F4"));

            // the disc about x, seen edge-on: the segment x = 3, y -0.5..1.5; grabbed half-way up, dragged along it
            SceneViewInput.Mouse(EventType.MouseDown, new Vector2(3, 1));
            SceneViewInput.Mouse(EventType.MouseDrag, new Vector2(3, 1.0866f));
            manipulator.transform.rotation.ToAngleAxis(out float angle, out Vector3 axis);
            Assert.Equal(5.73f, angle, 1);
            Assert.Equal(1f, Mathf.Abs(axis.x), 3);
            Assert.True(Vector3.Distance(new Vector3(3, 0.5f, 0), manipulator.transform.position) < 1e-4f, manipulator.transform.position.ToString("F4"));
            ToolManager.RestorePreviousTool();
        }

        [Fact]
        public void AFreeJointsTransformHandleMovesTheManipulatorAlongTheGrabbedArrowOnly()
        {
            using var server = PhysicsServer.Server.Start(6033, "xsm");
            var manipulator = Joint<XdeFreeJoint>(6033, out _, out _);
            Vector3 start = manipulator.transform.position;

            SceneViewInput.Mouse(EventType.MouseDown, new Vector2(start.x, start.y + 0.5f)); // on the y arrow
            SceneViewInput.Mouse(EventType.MouseDrag, new Vector2(start.x + 2, start.y + 1.5f));

            Assert.True(Vector3.Distance(start + Vector3.up, manipulator.transform.position) < 1e-4f, manipulator.transform.position.ToString("F4"));
            Assert.Equal(Quaternion.identity, manipulator.transform.rotation);
            ToolManager.RestorePreviousTool();
        }
    }
}
