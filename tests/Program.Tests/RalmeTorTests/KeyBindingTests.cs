/*
 * Uses host commands to build an ART origin and a key matcher. The matcher's one callback binds Y,
 * with no modifier, to the origin's set_YUp with true. The test then presses keys in play mode and
 * checks that only the exact combination fires.
 */
using RalmeTor.Core;
using RalmeTor.Core.UI;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A key bound in an XdeKeyMatcher (set up from the host) calls a scene method with its argument (here: turn the ART origin Y-up).
    public class KeyBindingTests : World
    {
        // The host's keys: a frame's OnGUI gets their KeyDown events.
        static void Press(params KeyCode[] keys)
        {
            // Keys are held for exactly one frame and released after it. Each Press is then one
            // KeyDown, and the next Press starts with no keys held.
            foreach (KeyCode key in keys) InputState.SetKey(key, true);
            PlayLoop.Frame();
            foreach (KeyCode key in keys) InputState.SetKey(key, false);
        }

        [Fact]
        public void AKeyWithItsExactModifiersCallsTheBoundMethod()
        {
            const string callback = "keys/XdeKeyMatcher.callbacks.Array.data[0].";
            Host("menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "ART origin", "select", "ART origin", "menu", "Component/XDE/ART/Xde ART Origin",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "keys", "select", "keys", "menu", "Component/XDE/UI/Xde Key Matcher",
                "set", "keys/XdeKeyMatcher.callbacks.Array.size", "1", "set", callback + "keyCode", "Y", "set", callback + "hotkey", "NONE",
                "set", callback + "caller.targetObject", "ART origin", "set", callback + "caller.targetComponent", "ART origin/XdeArtOrigin",
                "set", callback + "caller.targetMethod", "set_YUp", "set", callback + "caller.arg_type", "System.Boolean",
                "set", callback + "caller.argumentName", "a_Boolean", "set", callback + "caller.a_Boolean", "true");
            var origin = Object.FindAnyObjectByType<XdeArtOrigin>();
            PlayLoop.EnterPlayMode();

            // Ctrl+Y must not match a callback whose hotkey is NONE, so YUp stays false.
            Press(KeyCode.LeftControl, KeyCode.Y);
            Assert.False(origin.YUp);
            Press(KeyCode.Y);
            Assert.True(origin.YUp);
            // A Y-up origin turns its local rotation by -90 degrees about X; the angle check
            // allows 0.01 degrees.
            Assert.True(Quaternion.Angle(Quaternion.Euler(-90, 0, 0), origin.transform.localRotation) < 0.01f);
        }
    }
}
