using System.Reflection;
using Interact.Ergonomics.Calibration;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P013
{
    // L3: the user's T-pose is measured after the hold time: a level, spread pose gives the stature and arm span, a bad one is refused.
    public class ErgoCalibrationTests : World
    {
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        static ErgoCalibration Calibration(Vector3 head, Vector3 left, Vector3 right)
        {
            var rig = new GameObject("rig");
            var calibration = rig.AddComponent<ErgoCalibration>();
            Set(calibration, "m_head", new GameObject("head") { transform = { position = head } }.transform);
            Set(calibration, "m_leftHand", new GameObject("left") { transform = { position = left } }.transform);
            Set(calibration, "m_rightHand", new GameObject("right") { transform = { position = right } }.transform);
            Set(calibration, "m_holdDuration", 0.1f);
            return calibration;
        }

        static bool Run(ErgoCalibration calibration)
        {
            PlayLoop.EnterPlayMode();
            var task = calibration.StartCalibration();
            for (int i = 0; i < 50 && !task.IsCompleted; i++)
                PlayLoop.Frame();
            Assert.True(task.IsCompleted);
            Assert.False(calibration.enabled);
            return task.Result;
        }

        [Fact]
        public void ALevelSpreadTPoseGivesStatureAndArmSpan()
        {
            var calibration = Calibration(new Vector3(0, 1.6f, 0), new Vector3(-0.85f, 1.4f, 0), new Vector3(0.85f, 1.42f, 0));
            Assert.True(Run(calibration));
            Assert.Equal(1.72, calibration.Stature, 3);
            Assert.Equal(1.7, calibration.ArmSpan, 3);
        }

        [Fact]
        public void HandsNotLevelOrNotSpreadAreRefused()
        {
            var notLevel = Calibration(new Vector3(0, 1.6f, 0), new Vector3(-0.85f, 1.0f, 0), new Vector3(0.85f, 1.4f, 0));
            Assert.False(Run(notLevel));
            Assert.Equal(0, notLevel.Stature);
            PlayLoop.ExitPlayMode();
            var notSpread = Calibration(new Vector3(0, 1.6f, 0), new Vector3(-0.3f, 1.4f, 0), new Vector3(0.3f, 1.4f, 0));
            Assert.False(Run(notSpread));
        }
    }
}
