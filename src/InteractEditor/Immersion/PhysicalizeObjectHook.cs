using Interact.Immersion.Interaction;
using InteractEditor.Simulation;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace InteractEditor.Immersion
{
    /// <summary>
    /// The static constructor runs on every domain reload, which keeps the handlers attached.
    /// </summary>
    [InitializeOnLoad]
    public static class PhysicalizeObjectHook
    {
        /// <summary>
        /// Links the physicalize and dephysicalize steps to adding and removing the
        /// ManipulatorInteractable.
        /// </summary>
        static PhysicalizeObjectHook()
        {
            // Always remove before adding to avoid multiple registrations
            PhysicsEditorUtility.PostObjectPhysicalization -= OnPostObjectPhysicalization;
            PhysicsEditorUtility.PostObjectPhysicalization += OnPostObjectPhysicalization;

            PhysicsEditorUtility.PreObjectDephysicalization -= OnPreObjectDephysicalization;
            PhysicsEditorUtility.PreObjectDephysicalization += OnPreObjectDephysicalization;
            
            AssemblyReloadEvents.beforeAssemblyReload -= Cleanup;
            AssemblyReloadEvents.beforeAssemblyReload += Cleanup;
            
            EditorApplication.quitting -= Cleanup;
            EditorApplication.quitting += Cleanup;
        }

        private static void OnPostObjectPhysicalization(GameObject obj)
        {
            // While being physicalized, this should already be the case
            if (!obj.TryGetComponent<XdeRigidBody>(out var rigidBody))
            {
                Debug.LogWarning("Physicalized object doesn't contain XdeRigidBody");
                return;
            }

            bool hasManipulatorInteractable = rigidBody.TryGetComponent<ManipulatorInteractable>(out ManipulatorInteractable manipulatorInteractable);
            // A fixed joint marks a static body, and those must not keep a manipulator.
            if (obj.TryGetComponent<XdeFixedJoint>(out _))
            {
                // Remove existing on static rigid body since in simulation, static objects are still controllable when clicked
                // If the object was already static, this just type just changed
                if (hasManipulatorInteractable)
                {
                    // A new group keeps this removal separate from the undo step of the
                    // physicalization itself.
                    Undo.IncrementCurrentGroup();
                    int group = Undo.GetCurrentGroup();
                    Undo.SetCurrentGroupName("Remove Manipulator Interactable");
                    Undo.DestroyObjectImmediate(manipulatorInteractable);
                    Undo.CollapseUndoOperations(group);
                }
                return;
            }
            
            // If static rigid body and not already there, do not add
            // If not static and not already there, add
            if (hasManipulatorInteractable)
                return;

            // Add interactable
            Undo.IncrementCurrentGroup();
            int group2 = Undo.GetCurrentGroup();
            Undo.SetCurrentGroupName("Add Manipulator Interactable");
            ManipulatorInteractable comp = Undo.AddComponent<ManipulatorInteractable>(obj);
            // New interactables are ray-grabbable by default.
            comp.AllowRayInteraction = true;
            Undo.CollapseUndoOperations(group2);
        }
        
        /// <summary>
        /// Removed before dephysicalization, while the object still has its physics components.
        /// </summary>
        private static void OnPreObjectDephysicalization(GameObject obj)
        {
            if (!obj.TryGetComponent<ManipulatorInteractable>(out var manipulatorInteractable))
                return;

            Undo.IncrementCurrentGroup();
            int group = Undo.GetCurrentGroup();
            Undo.SetCurrentGroupName("Remove Manipulator Interactable");
            Undo.DestroyObjectImmediate(manipulatorInteractable);
            Undo.CollapseUndoOperations(group);
        }
        
        /// <summary>
        /// Handlers are dropped before a reload or quit, so the next static constructor does not
        /// stack them.
        /// </summary>
        private static void Cleanup()
        {
            PhysicsEditorUtility.PreObjectDephysicalization -= OnPreObjectDephysicalization;
            PhysicsEditorUtility.PostObjectPhysicalization -= OnPostObjectPhysicalization;
        }
    }
}
