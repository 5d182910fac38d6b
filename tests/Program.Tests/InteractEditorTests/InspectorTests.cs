using System.Linq;
using System.Reflection;
using Interact.Library;
using Interact.Simulation;
using InteractEditor.CustomTools;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEditor.Host;
using UnityEngine;
using Xunit;
using DesktopNavigation = Interact.DesktopNavigation.DesktopNavigation;

namespace Program.Tests.InteractEditorTests
{
    // The INTERACT inspectors (desktop navigation, cable generator, beam mesh renderer, cable attach point,
    // button controller, server path), driven through their drawn buttons, toggles and menus.
    public class InspectorTests : World
    {
        static void Click(string label, Object target)
        {
            EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        static bool Shows(string text) => EditorHost.Drawn.Any(d => d.StartsWith(text));

        [Fact]
        public void ApplyCameraTransformIsOfferedOnlyForAnOffsetCameraAndMovesThePlayerOntoItInOneUndo()
        {
            var player = new GameObject("Player").transform;
            var camera = new GameObject("Camera").AddComponent<Camera>().transform;
            camera.SetParent(player, false);
            var navigation = player.gameObject.AddComponent<DesktopNavigation>();
            EditorHost.SetSerializedField(navigation, "m_rootCamera", "Player");

            EditorHost.DrawInspector(navigation);
            Assert.DoesNotContain("[Apply Camera Transform to Player]", EditorHost.Drawn);

            camera.localPosition = new Vector3(0, 1.5f, -2);
            camera.localRotation = Quaternion.Euler(0, 90, 0);
            Vector3 cameraPosition = camera.position;
            Click("Apply Camera Transform to Player", navigation);

            Assert.True(Vector3.Distance(cameraPosition, player.position) < 1e-4f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), player.rotation) < 1e-2f);
            Assert.Equal(Vector3.zero, camera.localPosition);
            Assert.Equal(Quaternion.identity, camera.localRotation);

            Undo.PerformUndo();
            Assert.Equal(Vector3.zero, player.position);
            Assert.Equal(new Vector3(0, 1.5f, -2), camera.localPosition);
        }

        static CableGenerator SplineCable()
        {
            var hose = new GameObject("Hose");
            var container = hose.AddComponent<UnityEngine.Splines.SplineContainer>();
            container.Spline.Add(new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 0)));
            container.Spline.Add(new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(2, 0, 0)));
            var generator = hose.AddComponent<CableGenerator>();
            generator.NodesPerMeter = 5;
            generator.InitCableGenerator(CableGenerationMode.FROM_SPLINE, new Cable(), ScriptableObject.CreateInstance<BeamMaterial>(), new Material(Shader.Find("Standard")), false);
            return generator;
        }

        [Fact]
        public void RegenerateCableBuildsTheMissingBeamFromTheSplineAndThenShowsItsNodes()
        {
            var generator = SplineCable();

            Click("RegenerateCable", generator);
            var beam = generator.Cable.CircularBeam;
            Assert.NotNull(beam);
            Assert.Equal(10, beam.referencePositions.Length);

            EditorHost.DrawInspector(generator);
            Assert.DoesNotContain("[RegenerateCable]", EditorHost.Drawn);
            Assert.Contains("Total length: 2.000 m", EditorHost.Drawn);
            Assert.Contains("Number of nodes: 10", EditorHost.Drawn);
        }

        [Fact]
        public void UncheckingPreformedRebuildsTheCableToStartBentFromAStraightRest()
        {
            var generator = SplineCable();
            generator.GenerateCableFromSpline(generator.gameObject, false);
            Assert.False(generator.Cable.CircularBeam.customStartConfiguration);

            Click("Preformed cable", generator);

            Assert.False(generator.Cable.IsPreformed);
            Assert.True(generator.Cable.CircularBeam.customStartConfiguration);
        }

        // The rule the nodes-per-meter field and the spline edits rest on: a rebuilt cable keeps its end attaches on its ends
        // and moves an inner attach in proportion; an edit of another spline leaves the cable alone.
        [Fact]
        public void ResamplingACableKeepsTheEndAttachesOnTheEndsAndMovesAnInnerOneInProportion()
        {
            var generator = SplineCable();
            generator.GenerateCableFromSpline(generator.gameObject, false);
            var beam = generator.Cable.CircularBeam;
            var middle = new GameObject("middle").AddComponent<XdeCircularBeamAttach>();
            middle.nodeId = 3;
            beam.attachPoints = beam.attachPoints.Append(middle).ToArray();

            generator.UpdateCableFromSpline(new UnityEngine.Splines.Spline());
            Assert.Equal(10, generator.Cable.NumberOfNodes);

            generator.Rephysicalize(10, 0.004);

            Assert.Equal(20, beam.referencePositions.Length);
            Assert.Equal(new[] { 0, 19, 6 }, beam.attachPoints.Select(a => a.nodeId)); // 3 of 9 segments -> round(19 * 3 / 9)
            Assert.Equal(0.004, generator.Cable.Radius, 6);
        }

        [Fact]
        public void BeamMeshRendererShowsTheMinimumBendRadiusOnlyForHomogeneousRendering()
        {
            var renderer = new GameObject("Cable").AddComponent<XdeBeamMeshRenderer>();
            EditorHost.OpenFoldouts = false; // the mesh parameters hold a [ReadOnly] radius, whose drawer the stand-in can't measure

            EditorHost.SetSerializedField(renderer, "m_renderingMode", "1"); // HOMOGENEOUS, the same value as CURVATURE
            EditorHost.DrawInspector(renderer);
            Assert.True(Shows("Minimum Bend Radius"));

            EditorHost.SetSerializedField(renderer, "m_renderingMode", "2");
            EditorHost.DrawInspector(renderer);
            Assert.Equal(XdeBeamMeshRenderer.Rendering.STRAIN, renderer.RenderingMode);
            Assert.False(Shows("Minimum Bend Radius"));
        }

        [Fact]
        public void AttachPointShowsTheCableListingItAndPickCableNodeStartsThePicker()
        {
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            var attach = new GameObject("grip").AddComponent<XdeCircularBeamAttach>();
            beam.attachPoints = new[] { attach };
            Click("Pick cable node", attach); // the picker is left active: restoring the tool runs other tests' stale overlay handlers

            Assert.Contains("cable", EditorHost.Drawn);
            Assert.Equal(typeof(PickNode), ToolManager.activeToolType);
        }

        [Fact]
        public void DeletingAnAttachPointWhileInspectedDropsItFromItsCable()
        {
            var beam = new GameObject("cable").AddComponent<XdeCircularBeam>();
            var kept = new GameObject("kept").AddComponent<XdeCircularBeamAttach>();
            var removed = new GameObject("removed").AddComponent<XdeCircularBeamAttach>();
            beam.attachPoints = new[] { kept, removed };

            Editor inspector = Editor.CreateEditor(removed);
            Object.DestroyImmediate(removed);
            Object.DestroyImmediate(inspector);

            Assert.Equal(new[] { kept }, beam.attachPoints);
        }

        [Fact]
        public void ButtonControllerPlusAndMinusAddAndRemoveCallbacks()
        {
            var button = new GameObject("Button").AddComponent<ButtonController>();
            var callbacks = (System.Collections.IList)typeof(ButtonController).GetField("m_callbacks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button);

            Click("+", button);
            Click("+", button);
            Assert.Equal(2, callbacks.Count);

            Click("-", button);
            Assert.Single(callbacks);
        }

        [Fact]
        public void TheServersPathIsDrawnAsOneFilePathField()
        {
            var server = new GameObject("Server").AddComponent<Interact.Server.XdeServer>();
            EditorHost.DrawInspector(server);
            Assert.Contains(EditorHost.Drawn, d => d.StartsWith("File Path"));
            Assert.DoesNotContain(EditorHost.Drawn, d => d.StartsWith("Server Path"));
        }
    }
}
