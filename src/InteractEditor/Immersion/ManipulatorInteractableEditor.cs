/*
 * Replaces ManipulatorInteractable's default inspector with a UI Toolkit inspector that shows only
 * its Allow Ray Interaction field.
 */
using Interact.Immersion.Interaction;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace InteractEditor.Immersion
{
    [CustomEditor(typeof(ManipulatorInteractable))]
    [CanEditMultipleObjects]
    internal class ManipulatorInteractableEditor : UnityEditor.Editor
    {
        /// <summary>
        /// Any other serialized field of the component is hidden. The PropertyField binds to
        /// serializedObject when the inspector attaches it.
        /// </summary>
        public override VisualElement CreateInspectorGUI()
        {
            VisualElement visualElement = new VisualElement();
            
            // Add the regular Allow Ray Interaction toggle first
            PropertyField allowRayInteraction = new PropertyField(serializedObject.FindProperty("m_allowRayInteraction")) { label = "Allow Ray Interaction", tooltip = "Whether ray interactors can interact with this object." };
            visualElement.Add(allowRayInteraction);

            return visualElement;
        }
    }
}
