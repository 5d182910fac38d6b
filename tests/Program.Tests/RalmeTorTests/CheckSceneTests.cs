/*
 * Exercises the scene-check window through the editor host: each test opens it, presses its
 * buttons and reads the lines it draws. The tests cover the option list gathered from the
 * checkers, errors with and without a proposed solution, corrections applied to the scene, and an
 * option the user turns off. Scene objects are built directly with GameObject calls, and the
 * window's checks see them on each press.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalmeTor.Core;
using UnityEditor.Host;
using UnityEngine;
using XdeEditor.Core;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // Window side: XDE/Check Scene finds the checkers in the project's Library/ScriptAssemblies/Assembly-CSharp.dll,
    // lists their options, checks the scene on its button and corrects what has a proposed solution.
    public class CheckSceneTests : World
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the window is opened from the menu before
        /// each one.
        /// </summary>
        public CheckSceneTests()
        {
            Host("menu", "XDE/Check Scene"); // on the physics package's folders, which the host gives the project
        }

        // Presses the window's button, lets the editor update run what it asked for, and draws the window again.
        static List<string> Press(string button)
        {
            EditorHost.PressButton(button);
            EditorHost.OpenWindow(typeof(XdeCheckSceneWindow));
            EditorHost.OpenWindow(typeof(XdeCheckSceneWindow));
            // This returns the lines of the last draw, which the tests search for option names and
            // report text.
            return EditorHost.Drawn;
        }

        [Fact]
        public void TheWindowListsTheCheckersOptionsWhenItFirstOpens()
        {
            EditorHost.OpenWindow(typeof(XdeCheckSceneWindow));
            Assert.Contains("CHECK_MULTIPLE_MESH_COLLIDERS", EditorHost.Drawn); // before any Refresh
        }

        [Fact]
        public void CheckSceneListsTheOptionsOfEveryCheckerAndReportsTwoXdeScenesAsErrors()
        {
            new GameObject("Sim A").AddComponent<XdeScene>();
            new GameObject("Sim B").AddComponent<XdeScene>();

            // Refresh gathers options from the checkers, so one option name from each of three
            // checkers shows the list spans all three.
            var options = Press("Refresh checked items list");
            Assert.Contains("CHECK_MULTIPLE_MESH_COLLIDERS", options); // CoreChecker
            Assert.Contains("CHECK_HUMAN_AUTO_START", options); // HumanChecker
            Assert.Contains("CHECK_WIRES", options); // EFlexibleChecker

            var drawn = Press("Check scene");
            // Both scenes count as errors, and the message names 'Sim B', the second one. Neither
            // error carries a fix, so no correction button is drawn.
            Assert.Contains("Found 0 deprecations, 2 errors, 0 warnings, 0 infos", drawn);
            Assert.Contains(drawn, l => l.Contains("'Sim B' There can be only one XdeScene in the scene!"));
            Assert.DoesNotContain("[Correct solvable issues]", drawn);
        }

        [Fact]
        public void CorrectSolvableIssuesSetsAnInvalidSolverToleranceToItsDefault()
        {
            var scene = new GameObject("Sim").AddComponent<XdeScene>();
            // A negative tolerance is invalid, and the check proposes a fix for it.
            scene.gaussSeidelAngularPositionTolerance = -1;

            Assert.Contains("[Correct solvable issues]", Press("Check scene"));
            // Checking alone reports the issue without touching the value.
            Assert.Equal(-1, scene.gaussSeidelAngularPositionTolerance);
            var drawn = Press("Correct solvable issues");
            Assert.Equal(0.0001, scene.gaussSeidelAngularPositionTolerance);
            // The report drawn after correcting is clean.
            Assert.Contains("Found 0 deprecations, 0 errors, 0 warnings, 0 infos", drawn);
        }

        [Fact]
        public void ACircularBeamIsReportedUnderTheXdeEngineAndTheCorrectionSwitchesTheSceneToLmd()
        {
            var scene = new GameObject("Sim").AddComponent<XdeScene>(); // the XDE engine, as a new scene has it
            new GameObject("cable").AddComponent<XdeCircularBeam>();
            const string lmdOnly = "'cable' XdeCircularBeam can only be used with LMD engine!";

            Assert.Contains(Press("Check scene"), l => l.Contains(lmdOnly));
            Press("Correct solvable issues");
            // The fix changes the engine rather than removing the beam, so a fresh check no longer
            // reports the beam.
            Assert.Equal(xde_types.core.collision_solver.LMD, scene.engine);
            Assert.DoesNotContain(Press("Check scene"), l => l.Contains(lmdOnly));
        }

        [Fact]
        public void AnOptionTurnedOffKeepsItsSettingOnRefreshAndItsCheckIsSkipped()
        {
            var parent = new GameObject("Frame");
            // A non-uniform parent scale of (1, 2, 1) gives the child body an uneven lossy scale,
            // which the CHECK_PARENT_SCALE option reports.
            parent.transform.localScale = new Vector3(1, 2, 1);
            new GameObject("Arm").AddComponent<XdeRigidBody>().transform.SetParent(parent.transform);
            const string uneven = "'Arm' Lossy scale of RigidBody's parent is not homogeneous";
            Assert.Contains(Press("Check scene"), l => l.Contains(uneven));

            var window = UnityEditor.EditorWindow.GetWindow<XdeCheckSceneWindow>();
            // A refresh first fills checkedItems, so the option can be found by name.
            Press("Refresh checked items list");
            int i = window.checkedItems.FindIndex(o => o.name == "CHECK_PARENT_SCALE");
            var option = window.checkedItems[i];
            // The option is replaced rather than edited in place, with a copy whose enabled flag
            // is false.
            window.checkedItems[i] = new CheckScene.Option(option.checker, option.index, option.name, false); // the user's untick
            Press("Refresh checked items list");
            // A second refresh keeps the user's setting instead of turning the option back on.
            Assert.False(window.checkedItems.Single(o => o.name == "CHECK_PARENT_SCALE").enabled);

            // With the option off, the check no longer reports the uneven scale.
            Assert.DoesNotContain(Press("Check scene"), l => l.Contains(uneven));
        }
    }
}
