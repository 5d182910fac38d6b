/*
 * Sets up a calibration rig whose head and hands are placed objects referenced through serialized
 * fields, then runs the calibration in play mode until its task finishes. The hold time is set to
 * 0.1, so a run finishes within a few frames. Each run ends with the component disabled and
 * returns whether the pose was accepted.
 */
using Interact.Ergonomics.Calibration;
using UnityEditor.Host;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.InteractErgonomicsTests
{
    // The user's T-pose is measured after the hold time: a level, spread pose gives the stature and arm span, a bad one is refused.
    public class ErgoCalibrationTests : World
    {
        // the rig's head and hands set in its inspector
        static ErgoCalibration Calibration(string rig, Vector3 head, Vector3 left, Vector3 right)
        {
            var calibration = new GameObject(rig).AddComponent<ErgoCalibration>();
            foreach (var (field, position) in new[] { ("m_head", head), ("m_leftHand", left), ("m_rightHand", right) })
            {
                // Each tracker is a separate object named after the rig and the field, and the
                // field refers to it by that name.
                new GameObject(rig + field) { transform = { position = position } };
                EditorHost.SetSerializedField(calibration, field, rig + field);
            }
            EditorHost.SetSerializedField(calibration, "m_holdDuration", "0.1");
            return calibration;
        }

        static bool Run(ErgoCalibration calibration)
        {
            PlayLoop.EnterPlayMode();
            var task = calibration.StartCalibration();
            // The loop is capped at 50 frames so a task that never finishes fails the test instead
            // of hanging it.
            for (int i = 0; i < 50 && !task.IsCompleted; i++)
                PlayLoop.Frame();
            Assert.True(task.IsCompleted);
            Assert.False(calibration.enabled);
            return task.Result;
        }

        [Fact]
        public void ALevelSpreadTPoseGivesStatureAndArmSpan()
        {
            var calibration = Calibration("rig", new Vector3(0, 1.6f, 0), new Vector3(-0.85f, 1.4f, 0), new Vector3(0.85f, 1.42f, 0));
            Assert.True(Run(calibration));
            Assert.Equal(1.72, calibration.Stature, 3);
            // The hands are 1.7 apart across and only 0.02 apart in height, so the span comes out
            // at 1.7 to three decimals.
            Assert.Equal(1.7, calibration.ArmSpan, 3);
        }

        [Fact]
        public void HandsNotLevelOrNotSpreadAreRefused()
        {
            // The hands here differ in height by 0.4, and a refused pose leaves Stature at zero.
            var notLevel = Calibration("notLevel", new Vector3(0, 1.6f, 0), new Vector3(-0.85f, 1.0f, 0), new Vector3(0.85f, 1.4f, 0));
            Assert.False(Run(notLevel));
            Assert.Equal(0, notLevel.Stature);
            // Play mode is left before the next rig is built, because Run enters it again.
            PlayLoop.ExitPlayMode();
            // Here the hands are only 0.6 apart, so the arms count as not spread.
            var notSpread = Calibration("notSpread", new Vector3(0, 1.6f, 0), new Vector3(-0.3f, 1.4f, 0), new Vector3(0.3f, 1.4f, 0));
            Assert.False(Run(notSpread));
        }
    }
}
