// The industrial library's button callbacks, laid out by their drawer.
using Interact.Library;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorLibraryTests
{
    public class LibraryInspectorTests : World
    {
        [Fact]
        public void AButtonCallbackIsDrawnAsItsEventCodeAndItsMatchCallback()
        {
            var button = new GameObject("Button").AddComponent<ButtonController>();
            EditorHost.PressButton("+");
            EditorHost.DrawInspector(button);
            EditorHost.DrawInspector(button);
            Assert.Contains("PRESSED", EditorHost.Drawn); // the event code, on the first line without a label
            Assert.Contains("Target: None", EditorHost.Drawn); // the match callback below it
            Assert.DoesNotContain(EditorHost.Drawn, d => d.StartsWith("Event Code"));
        }

        [Fact]
        public void ConveyorInspectorRegeneratesTheElementsWhenTheLengthChanges()
        {
            var conveyor = new GameObject("Belt").AddComponent<Conveyor>();
            conveyor.BaseElement = new GameObject("Roller");
            EditorHost.DrawInspector(conveyor);
            Assert.Equal(0, conveyor.transform.childCount); // nothing changed: no generation

            EditorHost.EnterValue("Conveyor Length", "4");
            EditorHost.DrawInspector(conveyor);
            Assert.Equal(4, conveyor.transform.childCount); // one roller every gap of 1
        }
    }
}
