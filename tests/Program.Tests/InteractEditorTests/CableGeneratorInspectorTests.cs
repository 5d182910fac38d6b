// InteractEditor.Simulation's CableGeneratorInspector with several cables selected, as the Inspector edits them together.
using Interact.Simulation;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.InteractEditorTests
{
    public class CableGeneratorInspectorTests : World
    {
        /// <summary>
        /// Builds a generator on a two-knot spline running 2 units along x, at 5 nodes per metre,
        /// with a new cable, beam material and Standard-shader material, then generates the cable
        /// from that spline.
        /// </summary>
        static CableGenerator Cable(string name)
        {
            var hose = new GameObject(name);
            var container = hose.AddComponent<UnityEngine.Splines.SplineContainer>();
            container.Spline.Add(new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 0)));
            container.Spline.Add(new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(2, 0, 0)));
            var generator = hose.AddComponent<CableGenerator>();
            generator.NodesPerMeter = 5;
            generator.InitCableGenerator(CableGenerationMode.FROM_SPLINE, new Interact.Simulation.Cable(), ScriptableObject.CreateInstance<RalmeTor.Core.BeamMaterial>(), new Material(Shader.Find("Standard")), false);
            generator.GenerateCableFromSpline(hose, false);
            return generator;
        }

        [Fact]
        public void ChangingTheMaterialOfTwoSelectedCablesGivesEachBeamTheNewMaterialsValues()
        {
            CableGenerator first = Cable("First"), second = Cable("Second");
            // One editor over both generators, as when the two cables are selected together in the
            // Inspector.
            var inspector = Editor.CreateEditor(new Object[] { first, second });

            // The entered value waits until the following OnInspectorGUI pass, which reads it and
            // applies it.
            EditorHost.EnterValue("Material", "STEEL");
            inspector.OnInspectorGUI();

            // The second target is checked, not just the first, so the edit must reach every
            // selected cable: its beam's first composition density equals the library's STEEL
            // density.
            Assert.Equal(CableLibrary.Library[CableMaterialTypes.STEEL].m_density, second.Cable.CircularBeam.beamMaterial.composition[0].density);
        }
    }
}
