/*
 * Tests the rest length that XdeWireInteraction computes from its points, both through the
 * inspector's button with undo and by calling it directly. Each point pairs an attach component
 * with an index into that component's attachPoints.
 */
using RalmeTor.EFlexible;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // The wire interaction's inspector sets the wire's rest length from its attach points.
    public class EFlexibleInspectorTests : World
    {
        /// <summary>
        /// All points use one hook whose attach points are (0,0,0), (3,0,0) and (3,4,0). The spans
        /// measure 3 and 4, so indices 0, 1, 2 give 7.
        /// </summary>
        static XdeWireInteraction Wire(params int[] pointIndices)
        {
            var attach = new GameObject("hook").AddComponent<XdeWireAttach>();
            attach.transform.position = new Vector3(1, 0, 0);
            attach.attachPoints = new[] { Vector3.zero, new Vector3(3, 0, 0), new Vector3(3, 4, 0) };
            var wire = new GameObject("wire").AddComponent<XdeWireInteraction>();
            wire.points = System.Array.ConvertAll(pointIndices, i => new WirePoint { attach = attach, pointIdx = i });
            return wire;
        }

        [Fact]
        public void ComputeMinimalRestLengthSetsTheLengthAlongTheAttachPoints()
        {
            var wire = Wire(0, 1, 2);

            EditorHost.PressButton("Compute minimal rest length");
            EditorHost.DrawInspector(wire);

            Assert.Equal(7f, wire.restLength, 4);
        }

        [Fact]
        public void UndoPutsBackTheRestLengthBeforeTheComputation()
        {
            var wire = Wire(0, 1, 2);
            wire.restLength = 10;

            EditorHost.PressButton("Compute minimal rest length");
            EditorHost.DrawInspector(wire);
            UnityEditor.Undo.PerformUndo();

            // The computation is an undo step, so one undo brings back the 10 set before it.
            Assert.Equal(10f, wire.restLength, 4);
        }

        [Fact]
        public void ASpanWithAnInvalidPointIsLeftOutOfTheRestLength()
        {
            var wire = Wire(0, 1, 7, 2);

            // Index 7 is past the three attach points, so both spans touching it, 1 to 7 and 7 to
            // 2, are skipped. Only 0 to 1, of length 3, counts.
            Assert.Equal(3f, wire.ComputeMinimalRestLength(), 4);
        }
    }
}
