/*
 * Drives assembly steps from scene triggers in two ways. In one, a button's cap is moved by hand
 * across its trigger point, and the button's release event is wired to a step's Complete. In the
 * other, a host-built scene moves a kinematic part into a trigger mark, whose collision events
 * complete a step that then activates another object. Each test checks the outcome only after
 * enough play-loop frames have run.
 */
using RalmeTor.Assembly;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorAssemblyTests
{
    // In-scene triggers that drive steps.
    public class TriggerTests : World
    {
        [Fact]
        public void ButtonPushedAndReleasedCompletesAStep()
        {
            var frame = new GameObject("Button");
            var cap = new GameObject("Cap").transform;
            cap.SetParent(frame.transform, false);
            var trigger = new GameObject("Trigger").transform;
            trigger.SetParent(frame.transform, false);
            // The trigger sits 0.01 along -z from the cap's rest position, so moving the cap
            // beyond it counts as a push.
            trigger.localPosition = new Vector3(0, 0, -0.01f);
            var button = frame.AddComponent<XdeAsbButton>();
            button.button = cap;
            button.buttonTrigger = trigger;
            // PressedEvent and ReleasedEvent must exist before the AddListener calls below, which
            // would throw on null; the two state events are filled too.
            button.PressedEvent = new UnityEvent();
            button.ReleasedEvent = new UnityEvent();
            button.PressedState = new UnityEvent();
            button.ReleasedState = new UnityEvent();
            var step = new GameObject("Step press").AddComponent<XdeAsbStep>();
            // The step hangs on release, not on press, so the push alone leaves it open.
            button.ReleasedEvent.AddListener(step.Complete);
            int pushes = 0;
            button.PressedEvent.AddListener(() => pushes++);

            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            cap.localPosition = new Vector3(0, 0, -0.02f); // pushed past the trigger
            PlayLoop.Frame();
            // One crossing in one frame gives exactly one press event.
            Assert.Equal(1, pushes);
            cap.localPosition = Vector3.zero;
            for (int i = 0; i < 20; i++) PlayLoop.Frame();
            Assert.False(step.IsCompleted); // held for 0.5 s after coming back out
            // Ten more frames, thirty in all since the cap came back, let the release fire and
            // complete the step.
            for (int i = 0; i < 10; i++) PlayLoop.Frame();
            Assert.True(step.IsCompleted);
        }

        // A part (kinematic body) moved with `set` in play mode into its mark (a trigger): the mark's collision events complete the step.
        [Fact]
        public void APartMovedIntoItsMarkCompletesTheStep()
        {
            GameObject.CreatePrimitive(PrimitiveType.Cube).name = "Part";
            GameObject.CreatePrimitive(PrimitiveType.Cube).name = "Mark";
            new GameObject("Step");
            new GameObject("Done").SetActive(false); // the step's completed event turns it on
            // These are the persistent-call arrays the host fills: the mark's enter event calls
            // the step's Complete with no argument, and the step's completed event calls
            // SetActive(true) on Done.
            const string enter = "Mark/XdeAsbCollisionEvents.OnEnterCollision.m_PersistentCalls.Array", completed = "Step/XdeAsbStep.completedEvent.m_PersistentCalls.Array";
            // The part starts at x = 3, clear of the unit mark cube at the origin, and the first
            // tree is taken after "play 2". The part is then set to x = 0.2, overlapping the mark,
            // and a second tree follows "play 1". Splitting on the tree prompt puts those two
            // trees at indexes 1 and 2.
            string[] trees = Host("set", "Part/Transform.m_LocalPosition", "3,0,0", "select", "Part", "menu", "Component/Physics/Rigidbody", "set", "Part/Rigidbody.m_IsKinematic", "true",
                "set", "Mark/BoxCollider.m_IsTrigger", "true", "select", "Mark", "menu", "Component/XDE/Assembly/Xde Asb Collision Events",
                "select", "Step", "menu", "Component/XDE/Assembly/Xde Asb Step",
                "set", enter + ".size", "1", "set", enter + ".data[0].m_Target", "Step/XdeAsbStep", "set", enter + ".data[0].m_MethodName", "Complete",
                "set", enter + ".data[0].m_Mode", "Void", "set", completed + ".size", "1", "set", completed + ".data[0].m_Target", "Done",
                "set", completed + ".data[0].m_MethodName", "SetActive", "set", completed + ".data[0].m_Mode", "Bool", "set", completed + ".data[0].m_BoolArgument", "true",
                "play", "2", "tree", "set", "Part/Transform.m_LocalPosition", "0.2,0,0", "play", "1", "tree").Split("> tree");
            // Before the move nothing has entered the mark, so Done is still off.
            Assert.Contains("Done (inactive)", trees[1]);
            // After the move Done shows without the inactive marker, so the chain from the mark
            // through the step ran.
            Assert.Contains("Done (0, 0, 0)", trees[2]);
        }
    }
}
