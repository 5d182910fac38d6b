using RalmeTor.Assembly;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.P014
{
    // F5: in-scene triggers that drive steps.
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
            trigger.localPosition = new Vector3(0, 0, -0.01f);
            var button = frame.AddComponent<XdeAsbButton>();
            button.button = cap;
            button.buttonTrigger = trigger;
            button.PressedEvent = new UnityEvent();
            button.ReleasedEvent = new UnityEvent();
            button.PressedState = new UnityEvent();
            button.ReleasedState = new UnityEvent();
            var step = new GameObject("Step press").AddComponent<XdeAsbStep>();
            button.PressedEvent.AddListener(step.Complete);
            int pushes = 0;
            button.ReleasedEvent.AddListener(() => pushes++);

            PlayLoop.EnterPlayMode();
            PlayLoop.Frame();
            cap.localPosition = new Vector3(0, 0, -0.02f); // pushed past the trigger
            PlayLoop.Frame();
            Assert.Equal(1, pushes);
            cap.localPosition = Vector3.zero;
            for (int i = 0; i < 20; i++) PlayLoop.Frame();
            Assert.False(step.IsCompleted); // held for 0.5 s after coming back out
            for (int i = 0; i < 10; i++) PlayLoop.Frame();
            Assert.True(step.IsCompleted);
        }
    }
}
