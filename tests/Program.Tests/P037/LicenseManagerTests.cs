using System.Reflection;
using InteractEditor.LicenseManager;
using UnityEditor.Host;
using UnityEngine.UIElements;
using Xunit;

namespace Program.Tests.P037
{
    // A7: the License Manager window takes a product key and asks the licence service to activate it; the licence
    // library here always refuses, so the window shows the refusal and no licence becomes active.
    public class LicenseManagerTests : World
    {
        [Fact]
        public void AWellFormedProductKeyIsSubmittedAndTheRefusalIsShown()
        {
            var window = (LicenseManagerWindow)EditorHost.OpenWindow(typeof(LicenseManagerWindow));
            var root = window.rootVisualElement;
            var submit = root.Q<Button>("Mode0SubmitButton");
            root.Q<TextField>("Mode0ProductKeyField").value = "ABCD";
            Assert.False(submit.enabledSelf);

            root.Q<TextField>("Mode0ProductKeyField").value = "ABCD-EFGH-IJKL-MNOP-QRST-UVWX-YZ12";
            Assert.True(submit.enabledSelf);
            typeof(Clickable).GetMethod("SimulateClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(submit.clickable, null);

            Assert.Contains("always refuses", window.ErrorMessage);
        }
    }
}
