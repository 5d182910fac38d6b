using RalmeTor.Core;
using RalmeTor.Core.UI;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P027
{
    // K7: a key bound in an XdeKeyMatcher calls a scene method with its argument (here: turn the ART origin Y-up).
    public class KeyBindingTests : World
    {
        // The host's keys: a frame's OnGUI gets their KeyDown events.
        static void Press(params KeyCode[] keys)
        {
            foreach (KeyCode key in keys) InputState.SetKey(key, true);
            PlayLoop.Frame();
            foreach (KeyCode key in keys) InputState.SetKey(key, false);
        }

        [Fact]
        public void AKeyWithItsExactModifiersCallsTheBoundMethod()
        {
            var origin = new GameObject("ART origin").AddComponent<XdeArtOrigin>();
            var caller = new MethodCaller();
            caller.Fill(origin.gameObject, origin, typeof(XdeArtOrigin).GetProperty("YUp").SetMethod);
            caller.SetCallParameter(true);
            var matcher = new GameObject("keys").AddComponent<XdeKeyMatcher>();
            matcher.callbacks = new[] { new KeyCallback { keyCode = KeyCode.Y, hotkey = KeyCallback.HOTKEY.NONE, caller = caller } };
            PlayLoop.EnterPlayMode();

            Press(KeyCode.LeftControl, KeyCode.Y);
            Assert.False(origin.YUp);
            Press(KeyCode.Y);
            Assert.True(origin.YUp);
            Assert.True(Quaternion.Angle(Quaternion.Euler(-90, 0, 0), origin.transform.localRotation) < 0.01f);
        }
    }
}
