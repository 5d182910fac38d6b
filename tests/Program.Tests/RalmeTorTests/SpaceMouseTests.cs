/*
 * Sets a 3D mouse's model, six axes and button mask through a native host function, then plays
 * frames. Checks the device's translation, rotation and model, and that its matcher calls a bound
 * method once per press. Also checks that a velocity-based manipulator moves its target body on a
 * local physics server.
 */
using System.Runtime.InteropServices;
using RalmeTor.Core;
using RalmeTor.Core.UI;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // K (devices): a 3D mouse's axes and buttons come from its driver; its matcher calls the method bound to a button's press.
    public class SpaceMouseTests : World
    {
        // the driver stand-in's side of the host: the 3D mouse plugged, moved and pressed
        [DllImport("spacemouse")]
        static extern void SetSpacemouse(string model, float[] axes, int buttons);

        /// <summary>
        /// Counts calls so the test can tell one press from repeated calls.
        /// </summary>
        public class Counter : MonoBehaviour
        {
            public int calls;
            public void Hit() => calls++;
        }

        [Fact]
        public void AButtonPressOfTheSpaceMouseCallsTheBoundMethodOnce()
        {
            var mouse = new GameObject("mouse").AddComponent<XdeSpaceMouse>();
            var counter = mouse.gameObject.AddComponent<Counter>();
            var matcher = mouse.gameObject.AddComponent<XdeSpaceMouseMatcher>();
            matcher.device = mouse;
            // Button code 1 on a PRESSED event calls Counter.Hit with no argument.
            matcher.callbacks = new[] { new XdeSpaceMouseMatcher.XdeSpaceMouseCallback { buttonCode = 1, eventCode = XdeDevice.ButtonState.PRESSED,
                caller = new MethodCaller { targetObject = counter.gameObject, targetComponent = counter, targetMethod = "Hit", arg_type = "void" } } };
            try
            {
                // The first frame sees a button mask of 0, so the press that follows is a change
                // from released.
                SetSpacemouse("SpaceNavigator", new float[] { 0.5f, 0, 0, 0, 0, 0.25f }, 0);
                PlayLoop.EnterPlayMode();
                PlayLoop.Frame();
                // Bit 1 of the mask is button code 1.
                SetSpacemouse("SpaceNavigator", new float[] { 0.5f, 0, 0, 0, 0, 0.25f }, 1 << 1);
                PlayLoop.Frame();
                PlayLoop.Frame();
                // The button stays held over three frames, yet the asserts expect a single call.
                PlayLoop.Frame();

                Assert.Equal(1, counter.calls);
                // The first three axes become the translation and the last three the rotation. So
                // 0.5 on axis 0 gives x = 0.5, and 0.25 on axis 5 gives z = 0.25.
                Assert.Equal(new Vector3(0.5f, 0, 0), mouse.translation);
                Assert.Equal(new Vector3(0, 0, 0.25f), mouse.rotation);
                Assert.Equal("SpaceNavigator", mouse.GetSpacemouseTypeAsync().Result);
            }
            finally
            {
                // Resets the device to an empty model with no axes, so later tests see no 3D
                // mouse.
                SetSpacemouse("", null, 0);
            }
        }

        // K (devices): the 3D mouse's axes are its device's velocity, which the velocity-based manipulator given it follows on the server.
        [Fact]
        public void TheSpaceMouseMovesTheBodyOfItsVelocityManipulator()
        {
            using var server = PhysicsServer.Server.Start(6424, "xsm");
            var scene = SimulationTests.NewScene(6424);
            Host("menu", "GameObject/3D Object/Cube", "set", "Cube/GameObject.m_Name", "Body", "select", "Body", "menu", "Component/XDE/Bodies/Xde Rigid Body",
                "menu", "Component/XDE/Bodies/Xde Mesh Collider", "menu", "Component/XDE/Joints/Xde Free Joint",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Mouse", "select", "Mouse",
                "menu", "Component/XDE/Manipulation/Xde Velocity Based Manipulator", "menu", "Component/XDE/Devices/Xde Space Mouse",
                "set", "Mouse/XdeVelocityBasedManipulator.device", "Mouse/XdeSpaceMouse", "set", "Mouse/XdeVelocityBasedManipulator.targetRigidBody", "Body");
            var body = GameObject.Find("Body").transform;
            try
            {
                // The value 0.5 on the second axis drives the body upward, while x stays at 0 to
                // three decimals.
                SetSpacemouse("SpaceNavigator", new float[] { 0, 0.5f, 0, 0, 0, 0 }, 0);
                PlayLoop.EnterPlayMode();
                SimulationTests.PlayUntil(() => body.position.y > 0.1f);
                Assert.True(body.position.y > 0.1f);
                Assert.Equal(0f, body.position.x, 3);
            }
            finally
            {
                SetSpacemouse("", null, 0);
            }
        }
    }
}
