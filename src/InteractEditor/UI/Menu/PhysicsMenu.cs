/*
 * Registers the Physics entries of the INTERACT main menu and the GameObject context menu. Each
 * handler either opens an editor window after awaiting the license check and validating the
 * simulation, or edits the selection directly through Undo. Priorities are offsets from the
 * Physics base, so the groups at 1, 101, 201, 301 and 401 sort together and are separated from
 * each other. Context-menu handlers are invoked once per selected object with MenuCommand.context
 * set, so several of them compare the context with the selection. Main-menu calls arrive with a
 * null context and walk Selection themselves.
 */
using Interact;
using Interact.Simulation;
using InteractEditor.Simulation;
using InteractEditor.UI.Windows;
using UnityEditor;
using UnityEngine;
using XdeEditor.Core;
using RalmeTor.Core;

namespace InteractEditor.UI.Menu
{
    /// <summary>
    /// Physics menu options.
    /// </summary>
    public static class PhysicsMenu
    {
        /// <summary>
        /// Sorting order menu offset.
        /// </summary>
        private const int OFFSET = (int)InteractMenu.Items.Physics;

        /// <summary>
        /// Base path of the main menu options.
        /// </summary>
        private const string MAIN_MENU    = "INTERACT/Physics/";
        
        /// <summary>
        /// Base path of the context menu options.
        /// </summary>
        private const string CONTEXT_MENU = "GameObject/INTERACT/Physics/";

        /// <summary>
        /// Handles the Physicalize call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Physicalize Object... #p",     false, OFFSET + 1)]
        [MenuItem(CONTEXT_MENU + "Physicalize Object...",     false, OFFSET + 1)]
        private static async void Physicalize()
        {
            // The license check is awaited first, and the || short-circuits, so the simulation is
            // validated only once the license passes. On either failure the window is not opened.
            // Being async void, the menu call returns to the editor at the first await.
            if (!await InteractEditorUtility.ValidateLicense() ||
                !InteractEditorUtility.ValidateSimulation())
                return;

            PhysicalizeObjectWindow.Window();
        }

        /// <summary>
        /// Handles the Add Closed Loop call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Create Closed Loop", false, OFFSET + 2)]
        [MenuItem(CONTEXT_MENU + "Create Closed Loop", false, OFFSET + 2)]
        private static void AddClosedLoop(MenuCommand p_menuCommand)
        {
            // Starts a fresh undo group, so every closed loop made in this call, with its joint
            // and parenting, is undone as one step under the name set at the end.
            Undo.IncrementCurrentGroup();

            // A non-null context means the hierarchy context menu, which calls this once per
            // selected object. The main menu passes no context, so the selection is walked here
            // instead.
            if (p_menuCommand.context != null)
            {
                // Objects without an XdeRigidBody yield null, which CreateClosedLoop ignores.
                if (p_menuCommand.context is GameObject l_selection)
                    CreateClosedLoop(l_selection.GetComponent<XdeRigidBody>());
            }
            else
            {
                foreach (GameObject l_go in Selection.gameObjects)
                    CreateClosedLoop(l_go.GetComponent<XdeRigidBody>());
            }

            Undo.SetCurrentGroupName("Create closed loop");
        }

        /// <summary> Create a Closed Loop game object with an hinge on it. </summary>
        internal static void CreateClosedLoop(XdeRigidBody p_rb)
        {
            // Returning early on null lets callers pass GetComponent results from any selected
            // object without checking them first.
            if (p_rb == null)
                return;
            
            // For a body named Arm, the new object is called ClosedLoop_Arm.
            GameObject l_closedLoop = new GameObject($"ClosedLoop_{p_rb.name}");

            Undo.RegisterCreatedObjectUndo(l_closedLoop, "Create closed loop");

            XdeHingeJoint l_joint = Undo.AddComponent(l_closedLoop, typeof(XdeHingeJoint)) as XdeHingeJoint;
            // The selected rigid body becomes the joint's child body; the hinge sits on its own
            // new object rather than on the body.
            l_joint.childBody = p_rb;

            // The new object is parented beside the active selection, under the active transform's
            // parent, and the change is recorded for undo.
            Undo.SetTransformParent(l_closedLoop.transform, Selection.activeTransform.parent, "Set closed loop parent");

            // Selecting the new object shows it in the Inspector; after several creations, only
            // the last one stays selected.
            Selection.activeTransform = l_closedLoop.transform;
        }

        /// <summary>
        /// Handles the Create Cable call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Create Cable...",           false, OFFSET + 101)]
        [MenuItem(CONTEXT_MENU + "Create Cable...",           false, OFFSET + 101)]
        public static async void CreateCable(MenuCommand p_menuCommand)
        {
            if (p_menuCommand.context != null)
            {
                // From the context menu this runs once per selected object, so acting only for the
                // active object opens the window a single time.
                if (p_menuCommand.context == Selection.activeGameObject)
                {
                    if (!await InteractEditorUtility.ValidateLicense() ||
                        !InteractEditorUtility.ValidateSimulation())
                        return;

                    CreateCableWindow.Window();
                }
            }
            else
            {
                // Main-menu path with no context: the same license and simulation checks, then the
                // window.
                if (!await InteractEditorUtility.ValidateLicense() ||
                    !InteractEditorUtility.ValidateSimulation())
                    return;

                CreateCableWindow.Window();
            }
        }

        /// <summary>
        /// Handles the Add Circular Beam Attach call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Add Cable Attach Point",     false, OFFSET + 102)]
        private static void AddCircularBeamAttach()
        {
            // The dialog only informs the user; with nothing selected, the loop below runs zero
            // times.
            if (Selection.transforms.Length == 0)
                EditorUtility.DisplayDialog("Add Circular Beam Attach", "You need to select a GameObject first.", "Ok");

            // Each selected transform gets its own attach component through Undo, so the additions
            // can be undone.
            foreach (Transform l_t in Selection.transforms)
                Undo.AddComponent<XdeCircularBeamAttach>(l_t.gameObject);
        }

        /// <summary>
        /// Handles the Add Circular Beam Attach context call.
        /// </summary>
        [MenuItem(CONTEXT_MENU + "Add Cable Attach Point",     false, OFFSET + 102)]
        private static void AddCircularBeamAttach(MenuCommand p_command)
        {
            if (Selection.objects.Length == 0)
                return;
            // With several objects selected, the context menu fires once per object. Only the call
            // whose context is the first selected object proceeds, and it handles every selected
            // transform, so each transform gets one attach.
            if (Selection.objects.Length > 1 && p_command.context != Selection.objects[0])
                return;
            
            foreach (Transform l_t in Selection.transforms)
                Undo.AddComponent<XdeCircularBeamAttach>(l_t.gameObject);
        }

        /// <summary>
        /// Handles the Merge Attach call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Merge Cables Attach Points", false, OFFSET + 103)]
        public static void MergeAttachsPoints()
        {
            // Selected objects are first grouped, then each group is merged.
            MergeCableAttachPoints.MergeAttachs(MergeCableAttachPoints.MakeGroups(Selection.gameObjects));
        }

        /// <summary>
        /// Handles the Add Joint Effort call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Add Joint Effort...",     false, OFFSET + 201)]
        public static async void AddJointEffort()
        {
            if (!await InteractEditorUtility.ValidateLicense() ||
                !InteractEditorUtility.ValidateSimulation())
                return;

            AddJointEffortWindow.Window();
        }

        /// <summary>
        /// Handles the Add Joint Spring call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Add Joint Spring...",     false, OFFSET + 202)]
        public static async void AddJointSpring()
        {
            if (!await InteractEditorUtility.ValidateLicense() ||
                !InteractEditorUtility.ValidateSimulation())
                return;

            AddJointSpringWindow.Window();
        }

        /// <summary>
        /// Handles the Add Manipulator call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Add Manipulator...",     false, OFFSET + 203)]
        [MenuItem(CONTEXT_MENU + "Add Manipulator...", false, OFFSET + 203)]
        private static async void AddManipulator()
        {
            if (!await InteractEditorUtility.ValidateLicense() ||
                !InteractEditorUtility.ValidateSimulation())
                return;

            AddManipulatorWindow.Window();
        }

        /// <summary>
        /// Handles the Dephysicalize call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Dephysicalize Object", false, OFFSET + 301)]
        [MenuItem(CONTEXT_MENU + "Dephysicalize Object", false, OFFSET + 301)]
        private static async void Dephysicalize()
        {
            // Only the license is checked here, not the simulation, before a selection is
            // required.
            if (!await InteractEditorUtility.ValidateLicense())
                return;

            if (!InteractEditorUtility.ValidateHasSelection())
                return;

            foreach (GameObject l_obj in Selection.gameObjects)
                PhysicsEditorUtility.Dephysicalize(l_obj);
        }

        /// <summary>
        /// Validates that, in order for the callback to be executed, the user
        /// must have at least one active transform selected.
        /// </summary>
        [MenuItem(MAIN_MENU + "Add Cable Attach Point", true)]
        [MenuItem(CONTEXT_MENU + "Add Cable Attach Point", true)]
        [MenuItem(MAIN_MENU + "Merge Cables Attach Points", true)]
        [MenuItem(MAIN_MENU + "Dephysicalize Object", true)]
        [MenuItem(CONTEXT_MENU + "Dephysicalize Object", true)]
        private static bool ValidateNonEmptySelection()
        {
            // Returning false disables every menu item listed above, so those handlers run only
            // with at least one transform selected.
            return Selection.transforms.Length > 0;
        }

        /// <summary>
        /// Handles the Show Contact Layers call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Show Collision Matrix", false, OFFSET + 401)]
        public static async void ShowContactLayers()
        {
            if (!await InteractEditorUtility.ValidateLicense() ||
                !InteractEditorUtility.ValidateSimulation())
                return;

            // Without a collision rule set on the physics manager there is nothing to open, so the
            // user is told where to assign it and the command stops.
            if (InteractPhysicsManager.Instance.CollisionRule == null)
            {
                EditorUtility.DisplayDialog(
                    "Collision Matrix Missing",
                    "No collision matrix found. Please set the collision rule set in the [Physics Manager] component.",
                    "Ok");
                return;
            }

            // Opening the Inspector window first gives the collision rule asset a place to be
            // displayed when it is opened next.
            EditorApplication.ExecuteMenuItem("Window/General/Inspector");
            AssetDatabase.OpenAsset(InteractPhysicsManager.Instance.CollisionRule);
        }

        /// <summary>
        /// Handles the Show Kinematic Graph call.
        /// </summary>
        [MenuItem(MAIN_MENU + "Show Kinematic Graph", false, OFFSET + 402)]
        public static async void ShowKinematicGraph()
        {
            if (!await InteractEditorUtility.ValidateLicense() ||
                !InteractEditorUtility.ValidateSimulation())
                return;

            XdeGraphWindow.ShowGraphWindow();
        }
    }
}
