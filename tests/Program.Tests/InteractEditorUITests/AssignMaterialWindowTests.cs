// InteractEditor.UI.Windows' AssignMaterialWindow closed from its title bar (the window destroyed, neither Assign nor Cancel pressed).
using System.Linq;
using InteractEditor.UI.Windows;
using UnityEditor;
using UnityEditor.Host;
using Xunit;

namespace Program.Tests.InteractEditorUITests
{
    public class AssignMaterialWindowTests : World
    {
        [Fact]
        public void AWindowClosedFromItsTitleBarNoLongerHearsTheSelection()
        {
            var window = EditorHost.OpenWindow(typeof(AssignMaterialWindow));

            window.Close();

            Assert.DoesNotContain(Selection.selectionChanged?.GetInvocationList() ?? new System.Delegate[0], d => d.Target == (object)window);
        }
    }
}
