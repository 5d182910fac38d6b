using UnityEngine;
using UnityEngine.Host;
using XdeStereo;
using Xunit;

namespace Program.Tests.P032
{
    // M2: the stereo output window registers with the native display and hands each camera signal its render texture.
    public class StereoWindowTests : World
    {
        [Fact]
        public void TheWindowRegistersAndGivesItsSignalsTexturesOfItsSize()
        {
            var signal = new GameObject("eye").AddComponent<XdeCameraSignal>();
            var window = new GameObject("window").AddComponent<XdeZMQOpenGlWindow>();
            window.width = 800;
            window.height = 600;
            window.signals = new[] { signal };

            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();

            Assert.Equal(800, signal.myRTT.width);
            Assert.Equal(600, signal.myRTT.height);
        }
    }
}
