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
        static void Press(GameObject go, KeyCode key, EventModifiers modifiers)
        {
            Event.current = new Event { type = EventType.KeyDown, keyCode = key, modifiers = modifiers };
            go.SendMessage("OnGUI");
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

            Press(matcher.gameObject, KeyCode.Y, EventModifiers.Control);
            Assert.False(origin.YUp);
            Press(matcher.gameObject, KeyCode.Y, EventModifiers.None);
            Assert.True(origin.YUp);
            Assert.True(Quaternion.Angle(Quaternion.Euler(-90, 0, 0), origin.transform.localRotation) < 0.01f);
        }
    }
}
