using Xunit;

namespace Program.Tests.InteractErgonomicsTests
{
    // The user's T-pose calibration, from the host: a Calibrate button on the OpenXR avatar, clicked in the game view,
    // measures the headset and controllers and gives the manikin the user's stature.
    public class CalibrationTests : World
    {
        [Fact]
        public void TheCalibrateButtonMeasuresTheUsersTPoseIntoTheManikinsStature()
        {
            string output = Host("place", "Assets/INTERACT/01_IMMERSION/Prefabs/AVATAR_OPENXR.prefab",
                "menu", "GameObject/Create Empty", "menu", "Component/Scripts/UnityEngine.EventSystems/EventSystem",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Manikin", "select", "Manikin",
                "menu", "Component/XDE/Human/Xde Morphological Parameters", "menu", "Component/XDE/Human/Xde FullBody",
                "set", "Manikin/XdeFullBody.parameters", "Manikin/XdeMorphologicalParameters",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Calibrate", "parent", "Calibrate", "AVATAR_OPENXR", "select", "Calibrate",
                "menu", "Component/Scripts/UnityEngine.UI/Button", "menu", "Component/Scripts/Interact.Ergonomics.Calibration/ErgoCalibration",
                "menu", "Component/Scripts/Interact.Ergonomics.Calibration/CalibrateMenuButton", "set", "Calibrate/CalibrateMenuButton.m_button", "Calibrate/Button",
                "set", "Calibrate/ErgoCalibration.m_head", "Camera", "set", "Calibrate/ErgoCalibration.m_leftHand", "Left Controller",
                "set", "Calibrate/ErgoCalibration.m_rightHand", "Right Controller", "set", "Calibrate/ErgoCalibration.m_body", "Manikin/XdeFullBody",
                "set", "Calibrate/ErgoCalibration.m_holdDuration", "0.1", "set", "Calibrate/ErgoCalibration.m_Enabled", "false",
                "xr", "connect", "Quest", "play", "2",
                "xr", "head", "pose", "0,1.6,0", "0,0,0", "xr", "left", "pose", "-0.8,1.45,0.1", "0,0,0", "xr", "right", "pose", "0.8,1.45,0.1", "0,0,0",
                "play", "2", "click", "Calibrate", "play", "10", "inspect", "Manikin", "XdeMorphologicalParameters");
            Assert.Contains("Stature: 1.72000002861", output); // the head's height and the eyes' distance to the top of the head
        }
    }
}
