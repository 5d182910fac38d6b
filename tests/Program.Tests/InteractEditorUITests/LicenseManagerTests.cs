using InteractEditor.LicenseManager;
using UnityEditor.Host;
using Xunit;

namespace Program.Tests.InteractEditorUITests
{
    // The License Manager window takes a product key and asks the licence service to activate it; the licence
    // library here always refuses, so the window shows the refusal and no licence becomes active.
    public class LicenseManagerTests : World
    {
        [Fact]
        public void AWellFormedProductKeyIsSubmittedAndTheRefusalIsShown()
        {
            EditorHost.EnterValue("Mode0ProductKeyField", "ABCD");
            EditorHost.PressButton("Mode0SubmitButton"); // disabled: the key is not well formed
            var window = (LicenseManagerWindow)EditorHost.OpenWindow(typeof(LicenseManagerWindow));
            Assert.True(string.IsNullOrEmpty(window.ErrorMessage));

            EditorHost.EnterValue("Mode0ProductKeyField", "ABCD-EFGH-IJKL-MNOP-QRST-UVWX-YZ12");
            EditorHost.PressButton("Mode0SubmitButton");
            EditorHost.OpenWindow(typeof(LicenseManagerWindow));

            Assert.Contains("always refuses", window.ErrorMessage);
        }
    }
}
