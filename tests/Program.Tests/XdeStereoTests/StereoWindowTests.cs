/*
 * Checks the stereo window against the native display library. After play starts, the window's
 * signals render into textures of the window's size. The native side holds those textures under a
 * window index. The frame counter rises by one per played frame.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Host;
using XdeStereo;
using Xunit;

namespace Program.Tests.XdeStereoTests
{
    // The stereo output window registers with the native display, hands each camera signal's texture of its size to
    // it, and has a frame rendered each frame.
    public class StereoWindowTests : World
    {
        /// <summary>
        /// Returns the native texture pointer the display holds for a window index and texture
        /// type.
        /// </summary>
        [DllImport("XdeQuadDisplay")]
        static extern IntPtr GetWindowTexture(int win, int type);

        [Fact]
        public void TheWindowHandsItsSignalsTexturesToTheDisplayAndRendersEachFrame()
        {
            var left = new GameObject("left").AddComponent<XdeCameraSignal>();
            var right = new GameObject("right").AddComponent<XdeCameraSignal>();
            // Type 1 marks the right eye's signal, and left keeps type 0; these are the texture
            // types queried below.
            right.type = 1;
            var window = new GameObject("window").AddComponent<XdeZMQOpenGlWindow>();
            window.width = 800;
            window.height = 600;
            window.signals = new[] { left, right };

            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            // The count after the first frame is the baseline, so only the next two frames are
            // measured.
            int shown = window.nbFrames;
            PlayLoop.Frame();
            PlayLoop.Frame();

            Assert.Equal(shown + 2, window.nbFrames);
            Assert.Equal(800, left.myRTT.width);
            Assert.Equal(600, right.myRTT.height);
            // The native window index is not known, so the first 16 indices are searched for one
            // whose type 0 and type 1 textures are the left and right render textures.
            Assert.Contains(Enumerable.Range(0, 16), w => GetWindowTexture(w, 0) == left.myRTT.GetNativeTexturePtr()
                && GetWindowTexture(w, 1) == right.myRTT.GetNativeTexturePtr());
        }
    }
}
