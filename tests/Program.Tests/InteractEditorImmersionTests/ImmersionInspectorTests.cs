// InteractEditor.Immersion's inspectors of the VR interaction components: the hand grab settings and the interactable's ray toggle.
using Interact.Immersion;
using Interact.Immersion.Interaction;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorImmersionTests
{
    /// <summary>
    /// Each test enters its input first and draws the inspector after, expecting the drawing to
    /// apply what was entered.
    /// </summary>
    public class ImmersionInspectorTests : World
    {
        [Fact]
        public void AGrabDistanceEnteredInTheHandGrabInspectorIsStored()
        {
            var events = new GameObject("Hand").AddComponent<HandGrabEvents>();
            EditorHost.EnterValue("Grab Distance Threshold", "0.02");
            EditorHost.DrawInspector(events);
            // The stored value is read from the serialized field m_grabDistanceThreshold through a
            // SerializedObject.
            Assert.Equal(0.02f, new UnityEditor.SerializedObject(events).FindProperty("m_grabDistanceThreshold").floatValue);
        }

        [Fact]
        public void TheInteractableInspectorTogglesRayInteraction()
        {
            var interactable = GameObject.CreatePrimitive(PrimitiveType.Cube).AddComponent<ManipulatorInteractable>();
            // The value before the press is recorded, so the test passes whichever way the toggle
            // starts.
            bool before = interactable.AllowRayInteraction;
            EditorHost.PressButton("Allow Ray Interaction");
            EditorHost.DrawInspector(interactable);
            Assert.NotEqual(before, interactable.AllowRayInteraction);
        }
    }
}
