/*
 * Tests the XDE editor menus and the windows they open. Menu items run through ExecuteMenuItem or
 * the host process, and window buttons are pressed before OpenWindow draws the window. Body makes
 * a cube with an XdeRigidBody at a given position, and the joint tests select the child and check
 * which joint components remain. Beam builds a straight cable from (0,0,0) to (1,0,0) with a given
 * node count and one grip attached by node index. The resampling tests use it to check how that
 * index moves when the node count changes.
 */
using System.IO;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Core.Editor;
using RalmeTor.EFlexible;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using XdeEditor.Core;
using XdeEditor.EFlexible;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // The XDE editor menus (graph, joint change/relax, default colliders, pulley wizard, beam resampling).
    // The joint menus run on the selected object, which the hierarchy's context menu passes them as context.
    public class EditorMenuTests : World
    {
        /// <summary>
        /// Returns the XdeRigidBody rather than the GameObject; the cube primitive supplies its
        /// mesh.
        /// </summary>
        static XdeRigidBody Body(string name, Vector3 position)
        {
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = name;
            body.transform.position = position;
            return body.AddComponent<XdeRigidBody>();
        }

        [Fact]
        public void ShowGraphLinksTheChildBodyToItsParentThroughItsJoint()
        {
            var parent = Body("base", Vector3.zero);
            var child = Body("arm", Vector3.up);
            var hinge = child.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = parent;
            hinge.childBody = child;

            Host("menu", "XDE/Show graph"); // on the physics package's folders, which the host gives the project

            var graph = EditorWindow.GetWindow<XdeGraphWindow>();
            // Each body maps to a node. The child's node records the hinge as its base joint, and
            // the parent, with no joint above it, has none.
            Assert.Equal(2, graph.DictBody2Node.Count);
            Assert.Same(hinge, graph.DictBody2Node[child].baseJoint);
            Assert.Null(graph.DictBody2Node[parent].baseJoint);
        }

        [Fact]
        public void ShowGraphHangsTheBodiesUnderTheRootWhenABeamIsAttachedToADisabledBody()
        {
            var body = Body("base", Vector3.zero);
            var hidden = Body("hidden", Vector3.up);
            hidden.gameObject.SetActive(false);
            var beam = new GameObject("beam").AddComponent<XdeCircularBeam>();
            var attach = beam.gameObject.AddComponent<XdeCircularBeamAttach>();
            attach.body = hidden;
            beam.attachPoints = new[] { attach };

            Host("menu", "XDE/Show graph");

            var graph = EditorWindow.GetWindow<XdeGraphWindow>();
            // The disabled body gets no node, and the enabled one is placed directly under the
            // root node.
            Assert.False(graph.DictBody2Node.ContainsKey(hidden));
            Assert.Contains(graph.DictBody2Node[body], graph.RootNode.children);
        }

        [Fact]
        public void TheGraphsRefreshTakesANewBodyAndItsBodyButtonSelectsIt()
        {
            Body("base", Vector3.zero);
            Host("menu", "XDE/Show graph");
            var tool = Body("tool", Vector3.up);

            // Refresh is pressed after the new body is created, so the window drawn next includes
            // it. The body's own button then sets the selection to that XdeRigidBody.
            EditorHost.PressButton("Refresh");
            var graph = (XdeGraphWindow)EditorHost.OpenWindow(typeof(XdeGraphWindow));
            Assert.True(graph.DictBody2Node.ContainsKey(tool));

            EditorHost.PressButton("tool");
            EditorHost.OpenWindow(typeof(XdeGraphWindow));
            Assert.Same(tool, Selection.activeObject);
        }

        [Fact]
        public void RelaxJointTurnsAFixedJointIntoTheFirstSuggestedType()
        {
            var parent = Body("base", Vector3.zero);
            var child = Body("arm", Vector3.up);
            var fixedJoint = child.gameObject.AddComponent<XdeFixedJoint>();
            fixedJoint.parentBody = parent;
            fixedJoint.childBody = child;
            Selection.activeGameObject = child.gameObject;

            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Relax Joint"));
            // Change joint with no pick applies the first suggestion, which for a fixed joint is a
            // ball joint. The fixed joint is removed and its parent body carries over.
            EditorHost.PressButton("Change joint");
            EditorHost.OpenWindow(typeof(XdeJointSwapWindow));

            Assert.Null(child.GetComponent<XdeFixedJoint>());
            Assert.Same(parent, child.GetComponent<XdeBallJoint>().parentBody);
        }

        [Fact]
        public void RelaxJointOffersNoChangeForAJointWithoutSuggestions()
        {
            var child = Body("arm", Vector3.up);
            var cardan = child.gameObject.AddComponent<XdeCardanJoint>();
            Selection.activeGameObject = child.gameObject;

            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Relax Joint"));
            EditorHost.OpenWindow(typeof(XdeJointSwapWindow));

            // XdeCardanJoint has no suggestions, so the window shows the message and no Change
            // joint button, and the joint stays in place.
            Assert.Contains("Can't relax XdeCardanJoint", EditorHost.Drawn);
            Assert.DoesNotContain("[Change joint]", EditorHost.Drawn);
            Assert.Same(cardan, child.GetComponent<XdeJoint>());
        }

        [Fact]
        public void ChangeJointReplacesTheChosenJointOfTheObjectByThePickedType()
        {
            var parent = Body("base", Vector3.zero);
            var child = Body("arm", Vector3.up);
            var fixedJoint = child.gameObject.AddComponent<XdeFixedJoint>();
            var hinge = child.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = parent;
            hinge.childBody = child;
            Selection.activeGameObject = child.gameObject;

            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Change Joint"));
            EditorHost.PressButton("XdeHingeJoint"); // "Modify joint": the object's second joint
            EditorHost.OpenWindow(typeof(XdeJointSwapWindow));
            // The next pass picks the new type and applies it. Only the hinge is replaced; the
            // fixed joint on the same object stays, and the parent carries over.
            EditorHost.PressButton("XdePrismaticJoint");
            EditorHost.PressButton("Change joint");
            EditorHost.OpenWindow(typeof(XdeJointSwapWindow));

            Assert.Null(child.GetComponent<XdeHingeJoint>());
            Assert.Same(fixedJoint, child.GetComponent<XdeFixedJoint>());
            Assert.Same(parent, child.GetComponent<XdePrismaticJoint>().parentBody);
        }

        // The window left open after a pick far down a fixed joint's list, then opened again on a ball joint (two suggestions).
        [Fact]
        public void RelaxJointOpenedAgainOnAnotherObjectStartsAtItsFirstSuggestion()
        {
            var fixedJoint = Body("base", Vector3.zero).gameObject.AddComponent<XdeFixedJoint>();
            var arm = Body("arm", Vector3.up);
            arm.gameObject.AddComponent<XdeBallJoint>();
            Selection.activeGameObject = fixedJoint.gameObject;
            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Relax Joint"));
            // A pick far down the fixed joint's list is left in the window without applying it.
            EditorHost.PressButton("XdeRectangularJoint");
            EditorHost.OpenWindow(typeof(XdeJointSwapWindow));

            Selection.activeGameObject = arm.gameObject;
            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Relax Joint"));
            // Reopening on the arm resets the choice, so Change joint applies the ball joint's
            // first suggestion, a point-on-line joint. The fixed joint is never changed.
            EditorHost.PressButton("Change joint");
            EditorHost.OpenWindow(typeof(XdeJointSwapWindow));

            Assert.Null(arm.GetComponent<XdeBallJoint>());
            Assert.NotNull(arm.GetComponent<XdePointOnLineJoint>());
            Assert.Same(fixedJoint, fixedJoint.GetComponent<XdeJoint>());
        }

        [Fact]
        public void DefaultCollidersGoOnEveryMeshOfTheHierarchyOnce()
        {
            var root = new GameObject("root");
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.SetParent(root.transform);
            var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.transform.SetParent(cube.transform);
            sphere.AddComponent<XdeMeshCollider>();
            Selection.activeGameObject = root;

            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Create Default Colliders"));

            // root has no mesh and gets no collider. cube gets one, and sphere, which already had
            // one, does not get a second.
            Assert.Null(root.GetComponent<XdeMeshCollider>());
            Assert.Single(cube.GetComponents<XdeMeshCollider>());
            Assert.Single(sphere.GetComponents<XdeMeshCollider>());
        }

        [Fact]
        public void DefaultCollidersSkipAnEmptyMesh()
        {
            var empty = new GameObject("empty");
            empty.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "nothing" };
            Selection.activeGameObject = empty;

            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Create Default Colliders"));

            // A MeshFilter whose mesh has no vertices gets no collider.
            Assert.Null(empty.GetComponent<XdeMeshCollider>());
        }

        [Fact]
        public void PulleyWizardPlacesAttachPointsOnACircleAndClearsThem()
        {
            var pulley = new GameObject("pulley");
            pulley.AddComponent<XdeWireAttach>().attachPoints = new Vector3[1];
            Selection.activeGameObject = pulley;
            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Winch/Create Pulley Attach Points"));
            var wizard = EditorWindow.GetWindow<XdeWirePullyHelper>();
            // Diameter 2 gives radius 1, and the 4 points go a quarter turn apart, starting on +X.
            wizard.diameter = 2;
            wizard.nbPoints = 4;

            EditorHost.PressButton("Add Points");
            EditorHost.OpenWindow(typeof(XdeWirePullyHelper));

            var points = pulley.GetComponent<XdeWireAttach>().attachPoints;
            // The 4 new points come after the one already at index 0. Indices 1, 2 and 4 hold
            // (1,0,0), (0,1,0) and (0,-1,0).
            Assert.Equal(5, points.Length);
            Assert.True((points[1] - new Vector3(1, 0, 0)).magnitude < 1e-5f);
            Assert.True((points[2] - new Vector3(0, 1, 0)).magnitude < 1e-5f);
            Assert.True((points[4] - new Vector3(0, -1, 0)).magnitude < 1e-5f);

            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Winch/Create Pulley Attach Points"));
            // Clear Points empties the list, including the point that was there before the wizard
            // added any.
            EditorHost.PressButton("Clear Points");
            EditorHost.OpenWindow(typeof(XdeWirePullyHelper));
            Assert.Empty(pulley.GetComponent<XdeWireAttach>().attachPoints);
        }

        static XdeCircularBeam Beam(int nodes, int attachedNode)
        {
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            beam.straightBeamNbNodes = nodes;
            beam.referenceStartPosition = new GameObject("start").transform;
            beam.referenceEndPosition = new GameObject("end").transform;
            beam.referenceEndPosition.position = new Vector3(1, 0, 0);
            var attach = new GameObject("grip").AddComponent<XdeCircularBeamAttach>();
            attach.mode = xde_types.core.beam_attach_mode.BEAM_ATTACH_BY_INDEX;
            attach.nodeId = attachedNode;
            beam.attachPoints = new[] { attach };
            return beam;
        }

        // The popup's node count typed in, then its Resample button.
        [Fact]
        public void ResampleBeamShowsTheNodeCountAndResamplingChangesIt()
        {
            var beam = Beam(10, 3);
            Selection.activeGameObject = beam.gameObject;

            // The value and the button are queued before the menu item runs. The popup it opens
            // therefore reads 19 and resamples in the same pass, drawing the node count from
            // before the change.
            EditorHost.EnterValue("New number of nodes", "19");
            EditorHost.PressButton("Resample");
            Assert.True(EditorHost.ExecuteMenuItem("CONTEXT/XdeCircularBeam/Resample Beam"));
            Assert.Contains("Current nb Nodes : 10", EditorHost.Drawn);

            Assert.Equal(19, beam.NbNodes);
            // The grip's node moves in proportion. Node 3 of 10 nodes is 3 of 9 segments, a third
            // of the way. A third of the 18 segments of 19 nodes is node 6.
            Assert.Equal(6, beam.attachPoints[0].nodeId);
        }

        [Fact]
        public void ResamplingKeepsAnAttachmentOnTheLastNodeOnTheLastNode()
        {
            var beam = Beam(10, 9);
            // On the last node, 9 of 10, resampling to 20 gives 19, and going back to 10 gives 9
            // again, so the end attachment stays on the end.
            BeamResampling.Resample(beam, 20, 2f);
            Assert.Equal(19, beam.attachPoints[0].nodeId);

            BeamResampling.Resample(beam, 10, 2f);
            Assert.Equal(9, beam.attachPoints[0].nodeId);
        }
    }
}
