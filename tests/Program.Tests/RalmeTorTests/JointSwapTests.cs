/*
 * Swaps a joint component for another joint type through XdeJointSwapper and checks what carries
 * over. The hinge's bodies, configuration frame, axis and centre land on the new cylindrical
 * joint. An unknown type name, or a monitor on the same object, leaves the hinge in place.
 */
using RalmeTor.Core;
using UnityEngine;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // A joint's type is changed; the bodies, frame, axis and centre are kept, unless a monitor depends on the joint.
    public class JointSwapTests : World
    {
        [Fact]
        public void AHingeBecomesACylindricalJointKeepingBodiesFrameAxisAndCentre()
        {
            var parent = SimulationRuleTests.Body("base", Vector3.zero);
            var child = SimulationRuleTests.Body("arm", Vector3.up);
            var hinge = child.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = parent;
            hinge.childBody = child;
            hinge.configurationTransform = parent.transform;
            hinge.axis = Vector3.forward;
            hinge.center = new Vector3(0, 0.5f, 0);

            // The target type is given by its name. Afterwards the old component is gone and the
            // new one sits on the same object.
            XdeJointSwapper.Swap(hinge, "XdeCylindricalJoint");

            Assert.Null(child.GetComponent<XdeHingeJoint>());
            var swapped = child.GetComponent<XdeCylindricalJoint>();
            Assert.Same(parent, swapped.parentBody);
            Assert.Same(child, swapped.childBody);
            Assert.Same(parent.transform, swapped.configurationTransform);
            Assert.Equal(Vector3.forward, swapped.axis);
            Assert.Equal(new Vector3(0, 0.5f, 0), swapped.center);
        }

        [Fact]
        public void AJointWithAMonitorOrAnUnknownTargetTypeIsKept()
        {
            var child = SimulationRuleTests.Body("arm", Vector3.up);
            var hinge = child.gameObject.AddComponent<XdeHingeJoint>();
            // This swap is tried before the monitor is added, so the unknown name alone has to
            // keep the hinge.
            XdeJointSwapper.Swap(hinge, "XdeNoSuchJoint");
            child.gameObject.AddComponent<RalmeTor.Core.Monitoring.XdeUnitJointMonitor>();
            // With the monitor on the object, a known type is refused as well; the asserts below
            // cover both attempts.
            XdeJointSwapper.Swap(hinge, "XdeBallJoint");
            Assert.Same(hinge, child.GetComponent<XdeHingeJoint>());
            Assert.Null(child.GetComponent<XdeBallJoint>());
        }
    }
}
