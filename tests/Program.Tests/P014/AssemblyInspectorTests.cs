using RalmeTor.Assembly;
using RalmeTor.Core;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.P014
{
    // F3: the assembly inspectors whose buttons do the work (004's XdeAsbJointAndStepCreatorInspector).
    public class AssemblyInspectorTests : World
    {
        static XdeAsbJointAndStepCreator Creator(Vector3 position)
        {
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = "Lid";
            part.transform.position = position;
            Selection.activeGameObject = part;
            return part.AddComponent<XdeAsbJointAndStepCreator>();
        }

        static void Press(Component target, string label)
        {
            Selection.activeGameObject = target.gameObject; // the inspector shows the selection
            EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        [Fact]
        public void JointAndStepCreatorMakesPartKeypointAndPlacingStep()
        {
            var scenario = new GameObject("[Scenario]").AddComponent<XdeAsbScenario>();
            var creator = Creator(new Vector3(0, 1, 0));
            creator.scenario = scenario;

            Press(creator, "Create assembly part");
            Assert.NotNull(creator.GetComponent<XdeRigidBody>());
            Assert.NotNull(creator.GetComponent<XdeAsbPart>());
            Press(creator, "Save current position as assembled position");
            creator.transform.position = new Vector3(2, 0, 0);
            Press(creator, "Create Joints and Steps");

            var step = scenario.transform.Find("Assemble Lid").GetComponent<XdeAsbPlacing>();
            Assert.Equal(new XdeAsbInterestPoint[] { creator.GetComponent<XdeAsbPart>() }, step.interestPoints);
            Assert.Equal("Assembled Lid", step.keypoints[0].name);
            Assert.Equal(new Vector3(0, 1, 0), step.keypoints[0].transform.position);
        }

        [Fact]
        public void StoragePositionIsSavedAndRestored()
        {
            var creator = Creator(new Vector3(3, 0, 1));
            Press(creator, "Save current position as storage position");
            Assert.True(creator.IsStoragePositionSaved);
            creator.transform.position = Vector3.zero;
            Press(creator, "Move to ");
            Assert.Equal(new Vector3(3, 0, 1), creator.transform.position);
        }
    }
}
