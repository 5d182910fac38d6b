/*
 * Tests the inspectors of XdeKeyMatcher and OpenVRButtonMatcher, each of whose rows holds a
 * MethodCaller naming a target object, component and method. Matcher builds a key matcher with one
 * row on L around the given caller. A popup choice is made by pressing its label, such as
 * "Component/Method", before the draw.
 */
using RalmeTor.Core.Device;
using RalmeTor.Core.UI;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // The key and OpenVR button matchers' inspectors bind keys and buttons to methods of the scene.
    public class DeviceInspectorTests : World
    {
        static void Click(string label, Object target)
        {
            EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        static XdeKeyMatcher Matcher(MethodCaller caller)
        {
            var matcher = new GameObject("keys").AddComponent<XdeKeyMatcher>();
            matcher.callbacks = new[] { new KeyCallback { keyCode = KeyCode.L, caller = caller } };
            return matcher;
        }

        [Fact]
        public void AKeyRowBoundThroughItsMethodPopupCallsThatMethod()
        {
            var lamp = new GameObject("lamp");
            new GameObject("bulb").transform.SetParent(lamp.transform);
            var matcher = Matcher(new MethodCaller { targetObject = lamp });

            // Choosing Transform/DetachChildren stores the lamp's Transform as the component and
            // the method by name. Calling it then detaches bulb, leaving the lamp with no
            // children.
            Click("Transform/DetachChildren", matcher);

            var caller = matcher.callbacks[0].caller;
            Assert.Same(lamp.transform, caller.targetComponent);
            Assert.Equal("DetachChildren", caller.targetMethod);
            caller.Call();
            Assert.Equal(0, lamp.transform.childCount);
        }

        [Fact]
        public void ARowWhoseMethodIsGoneIsShownAsNoLongerAvailableAndKeepsItsName()
        {
            var lamp = new GameObject("lamp");
            var matcher = Matcher(new MethodCaller { targetObject = lamp, targetComponent = lamp.transform, targetMethod = "SwitchOn", methodIndex = 1 });

            // The caller names a method Transform does not have, so the draw shows a warning.
            EditorHost.DrawInspector(matcher);

            Assert.Contains("The method Transform/SwitchOn is no longer available", EditorHost.Drawn);
            // The index becomes -3 while the stored name SwitchOn is kept unchanged.
            Assert.Equal(-3, matcher.callbacks[0].caller.methodIndex);
            Assert.Equal("SwitchOn", matcher.callbacks[0].caller.targetMethod);
        }

        [Fact]
        public void AnOpenVRButtonRowKeepsTheChosenButtonsCodeNotItsPlaceInTheList()
        {
            var matcher = new GameObject("buttons").AddComponent<OpenVRButtonMatcher>();
            matcher.m_callbacks = new[] { new OpenVRButtonMatcher.OpenVRButtonCallback { cbMatch = new MethodCaller() } };

            // Pressing TRIGGER stores the enum value of TRIGGER as buttonCode, not the position of
            // the entry in the popup.
            Click("TRIGGER", matcher);

            Assert.Equal((int)OpenVRButtonMatcher.OpenVRButton.TRIGGER, matcher.m_callbacks[0].buttonCode);
        }
    }
}
