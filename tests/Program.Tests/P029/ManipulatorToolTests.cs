using Interact.Simulation;
using InteractEditor.CustomTools;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using static Program.Tests.P027.SimulationTests;

namespace Program.Tests.P029
{
    // G3: in play mode the Manipulator tool attaches the selected body to the scene manipulator at its joint centre, and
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

        // A slide on a stand along x, centred half-way between them, under the [InteractManager] and its "Manipulator",
        // running on the in-process server; the slide selected and the tool picked.
        static XdePositionBasedManipulator Slide(int port, out XdeRigidBody stand, out XdeRigidBody slide)
        {
            var scene = P006.DesktopDragTests.Manager(port);
            var grip = new GameObject("Manipulator");
            grip.transform.SetParent(scene.transform);
            var manipulator = grip.AddComponent<XdePositionBasedManipulator>();
            manipulator.device = grip.AddComponent<XdeTransform>();
            manipulator.baseFrame = grip.transform; // the device's pose is not sent: the manipulator is where its base frame is
            stand = Body("stand", new Vector3(2, 0, 0));
            stand.gameObject.AddComponent<XdeFixedJoint>();
            slide = Body("slide", new Vector3(2, 1, 0));
            var joint = slide.gameObject.AddComponent<XdePrismaticJoint>();
            joint.parentBody = stand;
            joint.childBody = slide;
            joint.center = new Vector3(0, 0.5f, 0); // in the stand's frame
            joint.axis = Vector3.right;
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.RUNNING);

            Selection.activeGameObject = slide.gameObject;
            ToolManager.SetActiveTool<ManipulatorToolEditor>();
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

            SceneViewInput.Send(new Event { type = EventType.MouseDrag, mousePosition = new Vector2(5, 3) });

            Assert.True(Vector3.Distance(new Vector3(5, 0.5f, 0), manipulator.transform.position) < 1e-4f, manipulator.transform.position.ToString("F4"));
            // the slide follows along its joint's axis, and only along it
            PlayUntil(() => Vector3.Distance(new Vector3(5, 1, 0), slide.transform.position) < 1e-3f);
            Assert.True(Vector3.Distance(new Vector3(5, 1, 0), slide.transform.position) < 1e-3f, slide.transform.position.ToString("F4"));
            manipulator.transform.position = new Vector3(6, 3, 0);
            PlayUntil(() => Vector3.Distance(new Vector3(6, 1, 0), slide.transform.position) < 1e-3f);
            Assert.True(Vector3.Distance(new Vector3(6, 1, 0), slide.transform.position) < 1e-3f, slide.transform.position.ToString("F4"));
            ToolManager.RestorePreviousTool();
        }
    }
}
