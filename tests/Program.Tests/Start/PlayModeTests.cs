using Xunit;

namespace Program.Tests.Start
{
    public class PlayModeTests : World
    {
        // Play mode stays between commands: keys pressed between frames reach the player's OnGUI (a key matcher moving
        // the cube on Shift+T), and `stop` puts the scene back as it was before play.
        [Fact]
        public void KeysPressedWhilePlayingReachTheSceneAndStopPutsItBack()
        {
            const string key = "GameObject/XdeKeyMatcher.callbacks.Array.data[0].";
            var output = Host("--project", Project, "menu", "GameObject/3D Object/Cube", "menu", "GameObject/Create Empty", "select", "GameObject",
                "menu", "Component/XDE/UI/Xde Key Matcher", "set", "GameObject/XdeKeyMatcher.callbacks.Array.size", "1", "set", key + "keyCode", "T",
                "set", key + "hotkey", "SHIFT", "set", key + "caller.targetComponent", "Cube", "set", key + "caller.targetMethod", "Translate",
                "set", key + "caller.arg_type", "UnityEngine.Vector3, UnityEngine", "set", key + "caller.a_Vector3", "0,1,0",
                "play", "1", "press", "T", "play", "1", "release", "T", "press", "LeftShift", "press", "T", "play", "1", "tree", "stop", "tree");
            int stop = output.IndexOf("> stop");
            Assert.Contains("Cube (0, 1, 0)", output.Substring(0, stop));
            Assert.Contains("Cube (0, 0, 0)", output.Substring(stop));
        }
    }
}
