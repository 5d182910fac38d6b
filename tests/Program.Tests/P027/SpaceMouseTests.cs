using System.Runtime.InteropServices;
using RalmeTor.Core;
using RalmeTor.Core.UI;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // K (devices): a 3D mouse's axes and buttons come from its driver; its matcher calls the method bound to a button's press.
    public class SpaceMouseTests : World
    {
        // the driver stand-in's side of the host: the 3D mouse plugged, moved and pressed
        [DllImport("spacemouse")]
        static extern void SetSpacemouse(string model, float[] axes, int buttons);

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
            matcher.callbacks = new[] { new XdeSpaceMouseMatcher.XdeSpaceMouseCallback { buttonCode = 1, eventCode = XdeDevice.ButtonState.PRESSED,
                caller = new MethodCaller { targetObject = counter.gameObject, targetComponent = counter, targetMethod = "Hit", arg_type = "void" } } };
            try
            {
                SetSpacemouse("SpaceNavigator", new float[] { 0.5f, 0, 0, 0, 0, 0.25f }, 0);
                PlayLoop.EnterPlayMode();
                PlayLoop.Frame();
                SetSpacemouse("SpaceNavigator", new float[] { 0.5f, 0, 0, 0, 0, 0.25f }, 1 << 1);
                PlayLoop.Frame();
                PlayLoop.Frame();
                PlayLoop.Frame();

                Assert.Equal(1, counter.calls);
                Assert.Equal(new Vector3(0.5f, 0, 0), mouse.translation);
                Assert.Equal(new Vector3(0, 0, 0.25f), mouse.rotation);
                Assert.Equal("SpaceNavigator", mouse.GetSpacemouseTypeAsync().Result);
            }
            finally
            {
                SetSpacemouse("", null, 0);
            }
        }
    }
}
